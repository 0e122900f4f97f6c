/*
 * Measures app sessions from gaining focus until losing it or quitting, and reports each one as a
 * game_session analytics event with start and end times in invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Resources.Scripts.Server.Analytics {
    public class GameSession: UnityEngine.MonoBehaviour {
        /// <summary>
        /// DateTime.MinValue, the field's default, means that no session is open.
        /// </summary>
        public static DateTime startSessionTime;
        
        private void OnApplicationFocus(bool hasFocus) {
            if (hasFocus) {
                startSessionTime = DateTime.Now;
            } else {
                sendSessionEvent();
            }
        }

        private void OnApplicationQuit() {
            sendSessionEvent();
        }
        
        private static void sendSessionEvent() {
            // A session is sent once: a quit after the focus loss that ended it sends nothing more.
            if (startSessionTime == DateTime.MinValue) {
                return;
            }
            AnalyticsClient.sendEvent(EventEnum.game_session, new Dictionary<string, string> {
                { "start", startSessionTime.ToString(CultureInfo.InvariantCulture) },
                { "end", DateTime.Now.ToString(CultureInfo.InvariantCulture) }
            });
            startSessionTime = DateTime.MinValue;
        }
    }
}
