/*
 * If rightOutOfBorder is set, Start shifts both offsets right by the object's own width while
 * keeping its size; a width of 200 gives offsets of (200, 0).
 */
using UnityEngine;

namespace Resources.Scripts.GameObjects.InterfaceShortScripts
{
	[RequireComponent(typeof(RectTransform))]
	public class AllighObjectToAnchors : MonoBehaviour
	{
		public bool rightOutOfBorder;
		
		private void Start()
		{
			RectTransform selfTrans = GetComponent<RectTransform>();
			if(rightOutOfBorder)
			{
				float width = selfTrans.rect.width;
				selfTrans.offsetMin = new Vector2(width, 0);
				selfTrans.offsetMax = new Vector2(width, 0);
			}
		}
	}
}
