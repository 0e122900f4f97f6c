/*
 * Keeps the screen awake while any key or mouse button is held, and hands the sleep timeout back
 * to the system setting after UNSLEEP_TIME seconds without input.
 */
using Assets.Resources.Scripts.Utils;
using UnityEngine;

namespace Assets.Resources.Scripts.GameObjects.InterfaceShortScripts {
	
	public class SleepSettingControl : MonoBehaviour {
		
		//сколько экран ждет после последнего нажатия перед возвратом системной настройки засыпания
		public float UNSLEEP_TIME = 420f;
		
		private float timeLeft;
		private bool sleepAsSettingsMode;

		void Start () {
			timeLeft = UNSLEEP_TIME;
			sleepAsSettingsMode = true;
		}
		
		void Update () {
			if (Input.anyKey) {
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
				timeLeft = UNSLEEP_TIME;
				sleepAsSettingsMode = false;
				SimpleLogger.Log(Utils.LogType.TRACE_DEBUG, "never sleep mode");
			} else {
				// The countdown runs only after a press; with the default 420, the system setting
				// returns seven minutes after the last frame with input.
				if (!sleepAsSettingsMode) {
					timeLeft -= Time.deltaTime;
					if (timeLeft <= 0) {
						timeLeft = UNSLEEP_TIME;
						Screen.sleepTimeout = SleepTimeout.SystemSetting;
						sleepAsSettingsMode = true;
						SimpleLogger.Log(Utils.LogType.TRACE_DEBUG, "settings sleep mode");
					}
				}
			}
		}
	}
}
