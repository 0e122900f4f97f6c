/*
 * Keeps at most one loading overlay on the main scene canvas, held in a static field. Each show
 * destroys the current overlay first, then instantiates a prefab. Hide destroys the overlay and
 * clears the field. The blur variant also fills in its title and description text children, which
 * takes effect only if show succeeded.
 */
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Resources.Scripts.GameObjects.InterfaceShortScripts {
	
	/// <summary>
	/// Скрытый класс создающий загрузочный экран наверх, при показе выбирается единственный
	/// </summary>
	public static class LoadingScreen {
	
		/// <summary>
		/// The overlay now on screen, or null when none is shown or the last show failed.
		/// </summary>
		static GameObject instance;

		#region PUBLIC_METHODS
	
		public static void showWithPicture() {
			show("Prefabs/LoadingScreen");
		}

		public static void showWithBlur(string titleText = "Загрузка", string descrText = "(скорость загрузки может зависеть от скорости интернета)") {
			show("Prefabs/LoadingTransparentScreen");
			setTitleText(titleText);
			setDescrText(descrText);
		}


		//Чисто для красоты - для установки текста загрузки для пустого экрана
		private static void trySetText(string objectName, string text) {
			try {
				if (instance == null) {
					return;
				}
				// Finds the child by name; a missing child or Text component throws and is only
				// logged.
				instance.transform.Find(objectName).GetComponent<Text>().text = text;
			} catch(System.Exception e) {
				SimpleLogger.Error("Error during setting text " + text + "object " + objectName, e);
			}
		}

		public static void setTitleText(string text) {
			trySetText("titleText", text);
		}

		public static void setDescrText(string text) {
			trySetText("descrText", text);
		}

		public static void hide() {
			if (instance != null) {
				GameObject.Destroy(instance);
				instance = null;
			}
		}

		#endregion

		//обязательно вызывать hide если нужно гарантированно оставить только 1 загрузочный экран
		private static void show(string prefabPath) {
			try {
				hide();
				var canvas = SceneControl.getMainSceneCanvas();
				// With no main canvas nothing is shown, and instance stays null because hide
				// already cleared it.
				if (canvas == null) {
					return;
				}
				instance = ObjectCreateUtil.simplePrefabInstantiate(prefabPath, canvas, true);
			} catch(System.Exception e) {
				SimpleLogger.Error("Error loading screen showing. ", e);
			}
		}
	}
}
