/*
 * Inspector toggles choosing which save, backup, prefs and event data to clear and which quest or
 * learning steps to mark passed; Start does no work itself.
 */
using UnityEngine;

namespace Resources.Scripts.Utils {
    public class ClearDataForTest : MonoBehaviour {
        public bool selectAll;
        public bool clearSaveFile;
        public bool clearBackupFile;
        public bool clearPlayerPrefs;
        public bool clearEventsFile;
        public bool passStartQuest;
        public bool passLearning;
        public bool passShopLearning;
        public static bool passLearningFlag = false;
        public static bool passShopLearningFlag = false;

        void Start () {
        }
    }
}
