/*
 * Turns a log message into an error analytics event that carries the condition and a stack trace.
 */
using UnityEngine;

namespace Resources.Scripts.GameObjects.InterfaceShortScripts {
	
	public class GlobalLoggerControl : MonoBehaviour {
		
		#region UNITY_METHODS
		
		void OnEnable() {
		}
		
		void LogCallback(string condition, string stackTrace, LogType type) {
			// With an empty stackTrace argument, the current call stack is captured instead, or a
			// fixed note is used if capturing throws.
			if (string.IsNullOrEmpty(stackTrace)) {
				try {
					stackTrace = new System.Diagnostics.StackTrace().ToString();
				} catch (System.Exception) {
					stackTrace = "Failed to get stackTrace";
				}
			}
			Debug.Log("Condition: " + condition + "\nStackTrace: " + stackTrace);
			AnalyticsClient.sendEvent(EventEnum.error, new System.Collections.Generic.Dictionary<string, string> { { "error_mesage", "Condition: " + condition + "\nStackTrace: " + stackTrace } }, true);
		}
		
		void OnDisable() {
		}
		
		#endregion
	}
}
