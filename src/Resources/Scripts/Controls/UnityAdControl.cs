/*
 * Wraps Unity Ads. Start initialises the SDK with the game id, turning on test mode when beta
 * tests are enabled. Each show method sends an ad_shown analytics event with quest, author,
 * placement and a type code, stores the caller's callbacks in fields, and shows the placement with
 * HandleShowResult as the result callback. HandleShowResult runs the stored callback that matches
 * the result. Only one set of callbacks is held, so a second show before the first result arrives
 * replaces them.
 */
using Resources.Scripts.Utils;
using Assets.Resources.Scripts.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;

namespace Resources.Scripts.Controls
{
	public class UnityAdControl : MonoBehaviour
	{
		private const string GAME_ID = "YOUR_UNITY_ADS_GAME_ID";

		/// <summary>
		/// These three fields are overwritten by every showAd call and read only in
		/// HandleShowResult.
		/// </summary>
		private UnityAction finished;
		private UnityAction skipped;
		private UnityAction failed;

		private const string REWARDED_AD = "rewardedVideo";
		private const string VIDEO_AD = "longAd";
		private const string IMAGE_AD = "interstitialAd";

		private void Start()
		{
			var testMode = BetaTestSettings.isTestsEnabled();
			Advertisement.Initialize(GAME_ID, testMode);
		}

		public void showVideoAd(string quest, string author, UnityAction finished = null, UnityAction failed = null, UnityAction skipped = null)
		{
			// The type codes are "1" for video, "2" for image and "3" for rewarded placements.
			sendAdEvent(quest, author, VIDEO_AD, "1");
			showAd(VIDEO_AD, finished, skipped, failed);
		}

		public void showImageAd(string quest, string author, UnityAction finished = null, UnityAction failed = null, UnityAction skipped = null)
		{
			sendAdEvent(quest, author, IMAGE_AD, "2");

			showAd(IMAGE_AD, finished, skipped, failed);
		}

		public void showRewardedAd(UnityAction finished = null, UnityAction failed = null, UnityAction skipped = null)
		{
			// If finished is null, += yields a delegate holding just this save step, so the time
			// is saved even without a caller callback. It is saved only on a Finished result,
			// never on Skipped or Failed.
			finished += () =>
			{
				// The culture-formatted text that AdsControl parses back with Convert.ToDateTime
				// for its cooldown.
				Assets.Resources.Scripts.SaveLoad.PrefsControl.savePlayerPref(PrefsEnum.LAST_REWARDED_AD_SHOWN_TIME, DateTime.Now.ToString());
			};

			// Rewarded ads are not tied to a quest, so quest and author are empty.
			sendAdEvent(string.Empty, string.Empty, REWARDED_AD, "3");

			showAd(REWARDED_AD, finished, skipped, failed);
		}

		private void showAd(string placementId, UnityAction finished, UnityAction skipped, UnityAction failed)
		{
			// The callbacks are stored before Show, so the result callback finds them in place.
			setCallbacks(finished, skipped, failed);

			var options = new ShowOptions { resultCallback = HandleShowResult };
			Advertisement.Show(placementId, options);
		}

		private void setCallbacks(UnityAction finished, UnityAction skipped, UnityAction failed)
		{
			this.finished = finished;
			this.skipped = skipped;
			this.failed = failed;
		}

		private static void sendAdEvent(string questName, string author, string placement, string type)
		{
			AnalyticsClient.sendEvent(EventEnum.ad_shown, new Dictionary<string, string>
			{
				{ "questName", questName },
				{ "author", author},
				{ "placement", placement },
				{ "type", type },
			}, forceSending: false);
		}

		private void HandleShowResult(ShowResult finishState)
		{
			switch (finishState)
			{
				case ShowResult.Finished:
					SimpleLogger.Log("The ad was successfully shown.");

					if (finished != null)
						finished();
					break;
				case ShowResult.Skipped:
					SimpleLogger.Log("The ad was skipped before reaching the end.");

					if (skipped != null)
						skipped();
					break;
				case ShowResult.Failed:
					SimpleLogger.Log("The ad failed to be shown.");

					if (failed != null)
						failed();
					break;
			}
		}
	}
}
