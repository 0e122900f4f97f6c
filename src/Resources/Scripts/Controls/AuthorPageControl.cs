/*
 * A MonoBehaviour whose only member is a private static GameObject field.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Resources.Scripts.Controls
{
	public class AuthorPageControl : MonoBehaviour
	{
		private static GameObject instance;
	}
}
