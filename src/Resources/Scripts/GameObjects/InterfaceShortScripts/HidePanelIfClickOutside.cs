using UnityEngine;
using UnityEngine.UI;

namespace Resources.Scripts.GameObjects.InterfaceShortScripts {

	public class HidePanelIfClickOutside : MonoBehaviour {

		//пробрасывается через эдитор
		public Animator animator;

		void Update() {
			hideIfClickedOutside();
		}

		/// <summary>
		/// Прячет тултип если курсор находится вне его просмотра
		/// </summary>
		private void hideIfClickedOutside() {
			// Hides only while the button is held, the panel is showing, and the pointer lies
			// outside this panel's rect as seen by the main camera.
			if (Input.GetMouseButton(0) &&
				animator.GetBool("isShowing") &&
				!RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), Input.mousePosition, Camera.main)) {
				animator.SetBool("isShowing", false);
			}
		}
	}
}
