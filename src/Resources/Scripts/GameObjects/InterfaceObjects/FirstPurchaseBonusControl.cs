/*
 * Shows a full-screen offer panel over the main canvas and decides when it is due.
 * isTimeToShowFirstPurchaseOffer checks a stored purchasing flag, a once-per-day record and item
 * counts. showOffer replaces any earlier panel, blocks input to the canvas underneath, wires the
 * two buttons and records today as shown. Both buttons send an analytics event and remove the
 * panel, which makes the canvas interactive again; the yes button also opens the shop scene with
 * the bonus flag set.
 */
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.Shop;
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Utils;
using Resources.Scripts.GameObjects.Enums;
using Resources.Scripts.Server.Analytics;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Resources.Scripts.GameObjects.InterfaceObjects
{
	public class FirstPurchaseBonusControl : MonoBehaviour
	{

		/// <summary>
		/// The panel currently on screen; dispose destroys it and restores input on its parent.
		/// </summary>
		private static GameObject instance = null;

		public static void showOffer()
		{
			// Removing an earlier panel first keeps a single offer on screen and re-enables the
			// canvas before it is locked again.
			dispose();
			GameObject parentObject = SceneControl.getMainSceneCanvas();
			parentObject.GetComponent<CanvasGroup>().interactable = false;
			instance = Instantiate(UnityEngine.Resources.Load("Prefabs/FirstPurchaseOffer"), Vector3.zero, Quaternion.identity) as GameObject;
			instance.transform.SetParent(parentObject.transform);
			RectTransform rectTransform = instance.GetComponent<RectTransform>();
			rectTransform.anchoredPosition3D = Vector3.zero;
			rectTransform.localScale = Vector3.one;
			// Anchors from 0 to 1 stretch the panel over the whole parent.
			rectTransform.anchorMin = Vector2.zero;
			rectTransform.anchorMax = Vector2.one;
			rectTransform.offsetMin = Vector2.zero;
			rectTransform.offsetMax = Vector2.one;
			setYesButton();
			setNoButton();
			// The offer's day is stored as a count of whole days, so only the same date counts as
			// already shown.
			PrefsControl.savePlayerPref(PrefsEnum.LAST_TIME_APPERATE_AD_SHOWN, DateTime.Today.Day);
			PrefsControl.savePlayerPref(PrefsEnum.LAST_TIME_FIRST_PURCHASE_OFFER_SHOWN, (int)(DateTime.Today.Ticks / TimeSpan.TicksPerDay));
		}

		/// <summary>
		/// Compares whole-day numbers, so a value saved on 5 March does not match 5 April.
		/// </summary>
		private static bool alreadyShownToday()
		{
			int lastTimePurchaseOfferGotShown = PrefsControl.getPlayerPrefInt(PrefsEnum.LAST_TIME_FIRST_PURCHASE_OFFER_SHOWN);
			// Ticks divided by TicksPerDay gives whole days since the start of the DateTime range,
			// which fits in an int, so every call on the same day yields the same number.
			int today = (int)(DateTime.Today.Ticks / TimeSpan.TicksPerDay);
			SimpleLogger.Log(Assets.Resources.Scripts.Utils.LogType.TRACE_DEBUG, "Last first purchase offer shown " + lastTimePurchaseOfferGotShown + ", today is " + today);
			return today == lastTimePurchaseOfferGotShown;
		}

		public static bool isTimeToShowFirstPurchaseOffer(bool questPassed)
		{
			if(PrefsControl.getPlayerPrefBool(PrefsEnum.PURCHASING_PLAYER))
			{
				return false;
			}
			if(alreadyShownToday())
			{
				return false;
			}
			// Example: with no purchase flag and no offer yet today, a score of 1200 and 0 ink
			// give true even when no quest was passed; a score of 500, 0 ink, one bookmark and no
			// passed quest give false.
			bool offerByScores = (questPassed || GameControl.getValue(ValueTypeEnum.SCORE) >= 1000) && GameControl.getValue(ValueTypeEnum.INK) == 0;
			bool offerByUsageOfItems = (GameControl.getValue(ValueTypeEnum.BOOKMARKS) == 0 && GameControl.getValue(ValueTypeEnum.EYES) == 0);
			return offerByScores || offerByUsageOfItems;
		}

		private static void dispose()
		{
			if(instance != null)
			{
				// The parent is the canvas that showOffer locked, so this undoes that lock.
				instance.transform.parent.GetComponent<CanvasGroup>().interactable = true;
				Destroy(instance);
			}
		}

		private static void setYesButton()
		{
			try
			{
                // The Button is looked up on the Text child of the yes button. If the path is
                // missing, the exception is logged and the button gets no handler.
                Button button = instance.transform.Find("Panel/PanelButtons/ButtonYes/Text").gameObject.GetComponent<Button>();
                button.onClick.AddListener(() =>
                {
                    ShopControl.firstPurchaseBonusEnabled = true;
                    ShopControl.startPageIdx = 3;
			        SceneControl.pauseGameWithScene(TScenes.ShopScene);
			        AnalyticsClient.sendEvent(EventEnum.first_purchase_bonus, new Dictionary<string, string>{ { "action", "x2" }, { "result", true.ToString() } });
			        dispose();
                });    
            }
            catch (Exception e)
			{
				SimpleLogger.Error("Error during inialization button yes. ", e);
			}
		}

		private static void setNoButton()
		{
			try
			{
                Button button = instance.transform.Find("Panel/PanelButtons/ButtonNo/Text").gameObject.GetComponent<Button>();
                button.onClick.AddListener(() =>
                {
			        AnalyticsClient.sendEvent(EventEnum.first_purchase_bonus, new Dictionary<string, string>{ { "action", "x2" }, { "result", false.ToString() } });
			        dispose();
                });    
            }
			catch (Exception e)
			{
				SimpleLogger.Error("Error during inialization button no. ", e);
			}
		}
	}
}
