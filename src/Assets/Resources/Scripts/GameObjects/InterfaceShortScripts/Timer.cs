using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.Sources;
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Resources.Scripts.GameObjects.InterfaceShortScripts {
	
	/// <summary>
	/// Прикладыватеься, возможно к кнопке тайм-аут, в которой после обработки начинается счетчик, пока снова не станет доступной для нажатий.
	/// </summary>
	public class Timer : MonoBehaviour {

		/// <summary>
		/// Static fields mean every Timer shares one text and countdown; the last started Timer
		/// owns the text.
		/// </summary>
		private static Text text;					//прикладывает MonoBehavior Text , к которому прикладывается Timer
		private static float secondsLeft;			//сколько времени осталось  

		private static bool limitReached;

		/// <summary>
		///  Для инит из Регистра
		/// </summary>
		/// <returns>Кол-во секунд оставшихся до инка</returns>
		public static int getSecondsLeftInt() {
			try {
				// Rounds up, so 0.2 seconds left reports as 1.
				return Mathf.CeilToInt(secondsLeft);
			}catch(System.Exception e) {
				SimpleLogger.Error("Error during parsing seconds", e);
				return Sources.Settings.inkReloadTimeSeconds;
			}
		}

		/// <summary>
		/// Восстанавливает статистику при лоаде
		/// </summary>
		/// <param name="value">Сколько до следующего инка</param>
		public static void setSecondsLeft(float value) {
			// While the limit is reached the stored countdown keeps its reset value.
			if (!limitReached) {
				secondsLeft = value;
			}
		}

		/// <summary>
		/// Останавливает или снова запускает отсчет, можно вызывать много раз.
		/// </summary>
		/// <param name="flag">true - лимит достигнут и отсчет останавливается, false - отсчет снова идет</param>
		public static void inksReachedLimit(bool flag) {
			try {
				limitReached = flag;
				if (flag) {
					// Reaching the limit resets the countdown to a full reload, so counting
					// resumes from there later.
					secondsLeft = Sources.Settings.inkReloadTimeSeconds;
					//и больше не обновляем
					text.text = string.Empty;
				}
			} catch(Exception e) {
				SimpleLogger.CriticalError("ink limit reached", e);
			}
		}

		void Start() {
			text = GetComponent<Text>();
		}

		void FixedUpdate () {
			if (limitReached) {
				return;
			}
			// The GOLD_INK flag stops the countdown for good once prefs are loaded.
			if (SaveLoader.prefsLoaded && PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_INK)) {
				limitReached = true;
			}
			secondsLeft -= Time.fixedDeltaTime;
			this.updateTime(secondsLeft);
			if (secondsLeft <= 0) {
				// Adds one ink each time the countdown reaches zero, then restarts it at the full
				// reload time.
				GameControl.addInk(1, false);
				secondsLeft = Sources.Settings.inkReloadTimeSeconds;
			}
		}

		private void updateTime(float seconds) {
			// At zero or below the text keeps its last value instead of showing 00:00:00.
			if (seconds > 0) {
				var timeSpan = TimeSpan.FromSeconds(seconds);
				// Hours are printed without days, so 90061 seconds shows as 01:01:01.
				text.text = String.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
			}
		}
	}
}
