using System;
using System.Collections.Generic;
using System.Globalization;

namespace Resources.Scripts.Server.Analytics {
    public class GameSession: UnityEngine.MonoBehaviour {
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
            AnalyticsClient.sendEvent(EventEnum.game_session, new Dictionary<string, string> {
                { "start", startSessionTime.ToString(CultureInfo.InvariantCulture) },
                { "end", DateTime.Now.ToString(CultureInfo.InvariantCulture) }
            });
        }
    }
}
