/*
 * Shows a one-time New Year bonus button. Once saved prefs are loaded, it removes the button if
 * the bonus was already taken. Otherwise a click opens a greeting box, and its callback awards the
 * bonus, saves the taken flag and removes the button.
 */
using System.Collections;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.SaveLoad;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Resources.Scripts.GameObjects.InterfaceShortScripts {

	[RequireComponent(typeof(Button))]
	public class NewYearBonusAttacher : MonoBehaviour {

		void Start () {
			StartCoroutine(attachWhenPrefsLoaded());
		}

		private IEnumerator attachWhenPrefsLoaded () {
			while (!SaveLoader.prefsLoaded) yield return null;
			var button = GetComponent<Button>();
			bool receivedBonus = PrefsControl.getPlayerPrefBool(PrefsEnum.GOT_NEWYEAR_BONUS);
			if (receivedBonus) {
				Destroy(this.transform.gameObject);
			} else {
				button.onClick.AddListener(showOurCongratilations);
			}
		}

		private void showOurCongratilations() {
			MessageControl.showMessageBox("Дорогие друзья","Мы поздравляем Вас с новым - 2018 годом! \nЖелаем от всей души, чтобы искрящееся настроение сопутствовало Вам круглый год, чтобы прекрасные люди и добрые друзья всегда были рядом, а Ваши глаза излучали энергию, радость и страсть, как у нашего brinorioа :) Ну и, пожалуйста, не забывайте читать!\nС наилучшими пожеланиями, Команда Brinorio.", () => {
				AwardControl.awardPlayer("С новым годом! :)", 80);
				PrefsControl.savePlayerPref(PrefsEnum.GOT_NEWYEAR_BONUS, true);
				Destroy(this.transform.gameObject);
			}, TextAlignmentOptions.Center);
		}
	}
}
