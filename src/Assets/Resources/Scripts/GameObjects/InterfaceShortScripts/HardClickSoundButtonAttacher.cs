using Assets.Resources.Scripts.Controls;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Resources.Scripts.GameObjects.InterfaceShortScripts {

	/// <summary>
	/// Скрипт аттачит звук жесткого щелка к кнопке, кладется в префаб, на кнопку которому нужно привязать.
	/// Старайтесь не использовать этот звук повторно, лучше использовать префаб <c>Prefabs/ButtonObjects/PRELAB_NAME</c> для кнопок.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class HardClickSoundButtonAttacher : MonoBehaviour {

		void Awake () {
			try {
				// Needs a MusicControl already in the scene at Awake; otherwise the button stays
				// silent and the failure is logged.
				GetComponent<Button>().onClick.AddListener(FindObjectOfType<MusicControl>().playHardClick);
			}catch(System.Exception e){
				Debug.Log("Failed attach HARD click sound to object " + gameObject.name + "\nBecause of error: " + e.Message);
			}
		}
	}
}
