/*
 * Prepares and shows a web-view ad through a WebviewInitScript found on the "ScriptsContainter"
 * scene object, and reports the results as apperate_ad_shown analytics events. Start marks the ad
 * ready, finds the viewer once into a static field, subscribes handlers that clear the ready flag
 * on "not found" or error, and asks the viewer to preload. tryToShowApperateAdd saves the current
 * day of the month, attaches success, click and close analytics handlers once per viewer object,
 * then shows the ad. Both methods log exceptions instead of throwing, so a show made before any
 * viewer was found ends in a logged error.
 */
using System;
using System.Collections.Generic;
using Assets.Resources.Scripts.Utils;
using UnityEngine;

namespace Resources.Scripts.Controls.Advertising.ApperateAd
{
    public class ApperateAdControl : MonoBehaviour
    {
        /// <summary>
        /// Static, so every instance of this component shares one viewer.
        /// </summary>
        private static WebviewInitScript apperateAdViewer;
        /// <summary>
        /// Set to true in Start and set to false only by the viewer's not-found or error events.
        /// </summary>
        private static bool isApperateAdReady;
        /// <summary>
        /// Compared by reference with apperateAdViewer, so a different viewer object gets its own
        /// set of show handlers.
        /// </summary>
        private static WebviewInitScript viewerWithShowHandlers;

        public static bool IsApperateAdReady()
        {
            return isApperateAdReady;
        }

        private void Start()
        {
            try
            {
                // Set before the lookup, so the flag stays true even if the lookup below throws.
                isApperateAdReady = true;

                if (apperateAdViewer == null)
                {
                    // If the object is missing, Find returns null and GetComponent throws, which
                    // the catch below logs. The explicit check covers an object that exists but
                    // lacks the component.
                    apperateAdViewer = GameObject.Find("ScriptsContainter").GetComponent<WebviewInitScript>();
                    if (apperateAdViewer == null)
                    {
                        throw new Exception("ApperateWebView components not found on scene");
                    }
                }

                // These handlers are added each time Start runs, and none are removed.
                apperateAdViewer.advertNotFoundEvent += () =>
                    {
                        isApperateAdReady = false;

                        AnalyticsClient.sendEvent(EventEnum.apperate_ad_shown, new Dictionary<string, string>
                            {
                                {"message", "not_found"}
                            }, sendToAppodeal: false);
                    };

                apperateAdViewer.errorEvent += () =>
                    {
                        isApperateAdReady = false;

                        AnalyticsClient.sendEvent(EventEnum.apperate_ad_shown, new Dictionary<string, string>
                        {
                            {"message", "init_error"}
                        }, sendToAppodeal: false);
                    };

                apperateAdViewer.prepareAdvert();
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during preparing apperate add", e);
            }
        }

        public static void tryToShowApperateAdd()
        {
            try
            {
                // Saves only the day of the month (1–31), not the full date. On the 5th it stores
                // 5.
                Assets.Resources.Scripts.SaveLoad.PrefsControl.savePlayerPref(PrefsEnum.LAST_TIME_APPERATE_AD_SHOWN, DateTime.Today.Day);

                // The handlers go on the static viewer once, not on every show.
                if (viewerWithShowHandlers != apperateAdViewer)
                {
                    viewerWithShowHandlers = apperateAdViewer;

                    apperateAdViewer.successShowedEvent += () =>
                    {
                        AnalyticsClient.sendEvent(EventEnum.apperate_ad_shown, new Dictionary<string, string>
                        {
                            {"message", "success"}
                        }, sendToAppodeal: false);
                    };

                    apperateAdViewer.goToMarketEvent += () =>
                    {
                        AnalyticsClient.sendEvent(EventEnum.apperate_ad_shown, new Dictionary<string, string>
                        {
                            {"message", "clicked"}
                        }, sendToAppodeal: false);
                    };

                    apperateAdViewer.closeEvent += () =>
                    {
                        AnalyticsClient.sendEvent(EventEnum.apperate_ad_shown, new Dictionary<string, string>
                        {
                            {"message", "closed"}
                        }, sendToAppodeal: false);
                    };
                }

                // showAdvert raises successShowedEvent itself, so the "success" event is sent on
                // every call even if no web view exists.
                apperateAdViewer.showAdvert();
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during showing apperate add", e);
            }
        }
    }
}
