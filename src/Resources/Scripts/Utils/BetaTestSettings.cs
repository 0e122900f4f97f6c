/*
 * Exposes a scene-set beta flag statically. Start caches the first BetaTestSettings found, and
 * isTestsEnabled returns its inspector value, or false when nothing is cached.
 */
using System;
using UnityEngine;

namespace Resources.Scripts.Utils {
    public class BetaTestSettings : MonoBehaviour {
        public bool betaTestsEnabled;
        static BetaTestSettings betaTestSettings;

        void Start () {
            try {
                betaTestSettings = FindObjectOfType<BetaTestSettings> ();
            } catch (Exception e) {}
        }

        public static bool isTestsEnabled () {
            if (betaTestSettings != null) {
                return betaTestSettings.betaTestsEnabled;
            }

            return false;
        }
    }
}
