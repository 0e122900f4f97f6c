/*
 * Opens an external page when a link in the attached TextMeshPro text is clicked, mapping link ids
 * id_1, id_2 and id_3 to fixed pages. It works only while SceneControl.pausingScene is
 * ScenarioScene.
 */
using Assets.Resources.Scripts.Controls;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Добавляет переходы по ссылкам в текстовых компонентах с супертекстом, к которым приплюсован.
/// В супертекстовые ссылки добавлять через link="id_X" , где X - номер аккаунта.
/// </summary>
public class TextMeshLinkHandler : MonoBehaviour, IPointerClickHandler {

	private TextMeshProUGUI textMeshPro;
	private Camera camera;

	void Awake() {
		// Outside that scene the fields stay unset, and the same check in OnPointerClick keeps
		// them from being used.
		if (SceneControl.pausingScene != TScenes.ScenarioScene) {
			return;
		}
		textMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
		camera = GameObject.Find("Main Camera").GetComponent<Camera>();
	}

	public void OnPointerClick(PointerEventData eventData) {
		if (SceneControl.pausingScene != TScenes.ScenarioScene) {
			return;
		}
		int linkIndex = TMP_TextUtilities.FindIntersectingLink(textMeshPro, Input.mousePosition, camera);
		// -1 means the click hit no link; unknown ids fall through the switch and do nothing.
		if (linkIndex != -1) {
			TMP_LinkInfo linkInfo = textMeshPro.textInfo.linkInfo[linkIndex];
			switch (linkInfo.GetLinkID()) {
				case "id_1": {
						Application.OpenURL("https://vk.example/gamestudio");
						break;
					}
				case "id_2": {
						Application.OpenURL("https://facebook.example/gamestudio/");
						break;
					}
				case "id_3": {
						Application.OpenURL("https://instagram.example/gamestudio/");
						break;
					}
			}
		}
	}
}
