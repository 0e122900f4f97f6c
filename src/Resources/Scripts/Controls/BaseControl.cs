/*
 * An abstract MonoBehaviour base; its static dispose destroys the one static GameObject field.
 */
using Resources.Scripts.Utils;
using UnityEngine;

namespace Resources.Scripts.Controls
{
	public abstract class BaseControl : MonoBehaviour
	{
		private static GameObject instance;


		public static void dispose()
		{
			Destroy(instance);
		}
	}
}
