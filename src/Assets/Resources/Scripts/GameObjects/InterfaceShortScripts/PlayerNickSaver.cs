/*
 * Saves the player's nickname on button click. It reads the linked object's text, falls back to a
 * default nick when that is missing or empty, stores the result in prefs and refreshes the shown
 * nick.
 */
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Resources.Scripts.GameObjects.InterfaceShortScripts {
	
	[RequireComponent(typeof(Button))]
	public class PlayerNickSaver : MonoBehaviour {
		
		public static string DEFAUL_PLAYER_NICK = "Zenbevo";

		public GameObject gameObj;

		private const string PLAYER_NICK_HOLDER = "TextPlayerName";

		void Start () {
			var button = GetComponent<Button>();
			button.onClick.AddListener(saveNickName);
		}

		public void saveNickName() {
			string text = null;
			if (gameObj == null) {
				SimpleLogger.Error("Not found object with for obtaining player nick: " + PLAYER_NICK_HOLDER);
			}else {
				text = gameObj.GetComponent<Text>().text;
			}
			if (string.IsNullOrEmpty(text)) {
				text = DEFAUL_PLAYER_NICK;
			}else {
				// Strips double quotes and angle brackets, so a nick typed as <b>"Al" is stored as
				// bAl.
				text = text.Replace("\"", string.Empty).Replace("<", string.Empty).Replace(">", string.Empty);
			}
			PrefsControl.savePlayerPref(PrefsEnum.NICK, text);
			InterfaceControl.setPlayerNick();
		}
	}
}
