/*
 * Gives static access to ads. The scene instance finds a UnityAdControl in Start and keeps it in a
 * static field. Rewarded ads are held back by a 20-minute cooldown measured from the saved
 * last-shown time. Quest-start video ads wait until a saved counter reaches 5. Image ads are shown
 * whenever the control was found. Each public call logs exceptions instead of rethrowing them.
 */
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Utils;
using Assets.Resources.Scripts.Controls;
using System;
using UnityEngine;

namespace Resources.Scripts.Controls
{
	public class AdsControl : MonoBehaviour
	{
		private static UnityAdControl adsControl;

		private void Start()
		{
			adsControl = FindObjectOfType<UnityAdControl>();

			if (adsControl == null)
			{
				SimpleLogger.Error("Unity ads control not found!");
			}
		}

		public static bool rewardedAdIsAllowed(bool showInfoMessage = true)
		{
			var adTime = PrefsControl.getPlayerPrefString(PrefsEnum.LAST_REWARDED_AD_SHOWN_TIME);

			// The stored string "false" is treated as "never shown", so the ad is allowed.
			if (adTime == "false")
			{
				return true;
			}

			// Parses the text that UnityAdControl saves with DateTime.Now.ToString(), using the
			// current culture.
			var lastTime = Convert.ToDateTime(adTime);
			var span = DateTime.Now - lastTime;
			var secondsSinceLastAd = Mathf.FloorToInt(HelpingUtil.doubleToFloat(span.TotalSeconds));
			// 1200 seconds is 20 minutes.
			const int maxSec = 1200;

			if (secondsSinceLastAd >= maxSec)
			{
				return true;
			}

			if (showInfoMessage)
			{
				// For example, with 300 seconds elapsed, 900 remain and the toast shows "15 мин 00
				// сек".
				var t = TimeSpan.FromSeconds(maxSec - secondsSinceLastAd);

				var text = string.Format("{0:D2} мин {1:D2} сек", t.Minutes, t.Seconds);

				MessageControl.showToastMessage("Рекламу можно будет посмотреть через:\n" + text);
			}
				
			return false;
		}


		public static void showRewardedAds(UnityEngine.Events.UnityAction failed, UnityEngine.Events.UnityAction succeeded, bool forceShow = false)
		{
			try
			{
				// forceShow skips both the cooldown and its toast.
				if (!forceShow && !rewardedAdIsAllowed())
					return;

				if (adsControl != null)
				{
					adsControl.showRewardedAd(succeeded, failed);
				}
			}
			catch (Exception e)
			{
				SimpleLogger.Error("Error during showing rewarded ad", e);
			}
		}
		private static bool timeToAd()
		{
			var counter = PrefsControl.getPlayerPrefInt(PrefsEnum.ADS_COUNTER);

			// Counts up and saves on each call. Starting from 0, calls one to five return false
			// and the sixth is the first to return true. Nothing in this method resets the
			// counter.
			if (counter < 5)
			{
				counter ++;

				PrefsControl.savePlayerPref(PrefsEnum.ADS_COUNTER, counter);

				return false;
			}
			return true;
		}

		public static void showStartQuestAd(string questName, string author)
		{
			try
			{
				if (!timeToAd())
					return;

				if (adsControl != null)
				{
					adsControl.showVideoAd(questName, author);
				}
			}
			catch (Exception e)
			{
				SimpleLogger.Error("Error during quest ad", e);
			}
		}
		public static void showImageAd(string questName, string author)
		{
			try
			{
				if (adsControl != null)
				{
					adsControl.showImageAd(questName, author);
				}
			}
			catch (Exception e)
			{
				SimpleLogger.Error("Error during showing image ad", e);
			}
		}
	}
}
