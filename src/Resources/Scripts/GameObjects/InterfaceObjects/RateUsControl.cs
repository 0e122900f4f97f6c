/*
 * Decides when to ask for a store rating and shows the rating panel under a parent found by name.
 * isTimeToOfferRateUs returns true once the score reaches 450, unless the player has already rated
 * or declined. showOffer blocks input to the parent, stretches the panel over it and wires three
 * buttons. One closes the panel for now, one stores the declined flag, and one opens the store
 * page, stores the flag and awards the player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Utils;
using Resources.Scripts.GameObjects.Enums;
using Resources.Scripts.Server.Analytics;

namespace Resources.Scripts.GameObjects.InterfaceObjects
{
	public class RateUsControl : MonoBehaviour
	{

		private const String RATE_URL = "https://play.google.com/store/apps/details?id=com.example.QuestoManiac";

		private static GameObject instance = null;

		/// <summary>
		/// Example: a score of 449 gives false and 450 gives true, unless the already-rated flag is
		/// set.
		/// </summary>
		public static bool isTimeToOfferRateUs()
		{
			if(PrefsControl.getPlayerPrefBool(PrefsEnum.PLAYER_ALREADY_RATE))
			{
				return false;
			}
			if(GameControl.getValue(ValueTypeEnum.SCORE) >= 450)
			{
				return true;
			}
			return false;
		}

		public static void showOffer(String parentName)
		{
			// GameObject.Find only returns active objects, so an inactive parent is reported as
			// missing here.
			GameObject parentObject = GameObject.Find(parentName);
			if(parentObject == null)
			{
				SimpleLogger.Error("Can't find parent object for rate us offer: " + parentName);
				return;
			}
			parentObject.GetComponent<CanvasGroup>().interactable = false;
			// No earlier panel is removed first, so instance points at the newest one.
			instance = Instantiate(UnityEngine.Resources.Load("Prefabs/RateUs"), Vector3.zero, Quaternion.identity) as GameObject;
			instance.transform.SetParent(parentObject.transform);
			RectTransform rectTransform = instance.GetComponent<RectTransform>();
			rectTransform.anchoredPosition3D = Vector3.zero;
			rectTransform.localScale = Vector3.one;
			rectTransform.anchorMin = Vector2.zero;
			rectTransform.anchorMax = Vector2.one;
			rectTransform.offsetMin = Vector2.zero;
			rectTransform.offsetMax = Vector2.one;
			setRateLaterButton();
			setRateNeverButton();
			setRateButton();
		}

		private static void dispose()
		{
			if(instance != null)
			{
				instance.transform.parent.GetComponent<CanvasGroup>().interactable = true;
				Destroy(instance);
			}
		}

		private static void setRateLaterButton()
		{
			try
			{
                // Tapping this image closes the panel without saving any flag, so the offer can
                // come back on the next check.
                Button button = instance.transform.Find("Panel/PanelTitle/Image").gameObject.GetComponent<Button>();
                button.onClick.AddListener(dispose);    
            }
            catch (Exception e)
			{
				SimpleLogger.Error("Error during inialization button. ", e);
			}
		}

		private static void setRateNeverButton()
		{
			try
			{
                Button button = instance.transform.Find("Panel/PanelButtons/ButtonNo/Text").gameObject.GetComponent<Button>();
                button.onClick.AddListener(() =>
                {
					// Declining saves the same flag as a real rating, so isTimeToOfferRateUs
					// returns false from then on.
					PrefsControl.savePlayerPref(PrefsEnum.PLAYER_ALREADY_RATE, true);
			        AnalyticsClient.sendEvent(EventEnum.rate_us, new Dictionary<string, string>{ { "action", "never" } });
			        dispose();
                });    
            }
			catch (Exception e)
			{
				SimpleLogger.Error("Error during inialization button. ", e);
			}
		}

		private static void setRateButton()
		{
			try
			{
                Button button = instance.transform.Find("Panel/PanelButtons/ButtonYes/Text").gameObject.GetComponent<Button>();
                button.onClick.AddListener(() =>
                {
					Application.OpenURL(RATE_URL);
					PrefsControl.savePlayerPref(PrefsEnum.PLAYER_ALREADY_RATE, true);
					dispose();
					// The award of 30 and its thank-you message come after the panel is removed
					// and the flag is saved.
					AwardControl.awardPlayer("Спасибо за Ваш отзыв, он очень важен для нас!", 30);
			        AnalyticsClient.sendEvent(EventEnum.rate_us, new Dictionary<string, string>{ { "action", "rated" } });
                });    
            }
			catch (Exception e)
			{
				SimpleLogger.Error("Error during inialization button. ", e);
			}
		}
	}
}
