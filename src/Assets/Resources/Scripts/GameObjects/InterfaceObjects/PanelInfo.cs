/*
 * Drives the scenario info panel. Start caches child UI components in static fields, and static
 * methods then let other code fill the description, set up the main button and hide the panel
 * without a reference to the instance. updateScenarioInfo sets the text, chooses a play button or
 * a paid-access button from the scenario's cost and a saved purchase flag, and resets the
 * scrollbar. Buying checks money, records the purchase, deducts the cost and switches the button
 * to play mode.
 */
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Sources;
using Assets.Resources.Scripts.Utils;
using Resources.Scripts.GameObjects.Enums;
using Resources.Scripts.Server.Analytics;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Resources.Scripts.GameObjects.InterfaceObjects
{
	public class PanelInfo : MonoBehaviour
	{

		/// <summary>
		/// Static so the static methods can reach them; they stay null until Start has run, and the
		/// null checks below cover calls made before that.
		/// </summary>
		private static Text textInfo = null;
		private static Text textButton = null;
		private static Image imageMoney = null;
		private static Animator animator = null;
		private static Button button = null;
		private static Image buttonImage = null;
		/// <summary>
		/// Button fill colours: one for free or owned scenarios, one for scenarios that still have
		/// to be bought.
		/// </summary>
		private static readonly Color FREE_BUTTON_COLOR = HelpingUtil.hexToColor("80FF70FF");
		private static readonly Color PAY_BUTTON_COLOR = HelpingUtil.hexToColor("F7FF69FF");

		private static Scrollbar scrollbar = null;

		private void Start()
		{
			try
			{

				// Paths are relative to this object. A missing child makes Find return null and
				// the .gameObject access throw, so the remaining lookups are skipped and only the
				// exception is logged.
				textInfo = transform.Find("PanelInfo/Panel/TextInfo").gameObject.GetComponent<Text>();
				textButton = transform.Find("ButtonOpenScenario/Text").gameObject.GetComponent<Text>();
				imageMoney = transform.Find("ButtonOpenScenario/Image").gameObject.GetComponent<Image>();
				button = transform.Find("ButtonOpenScenario").gameObject.GetComponent<Button>();
				buttonImage = transform.Find("ButtonOpenScenario").gameObject.GetComponent<Image>();
				scrollbar = transform.Find("PanelInfo/Scrollbar").gameObject.GetComponent<Scrollbar>();
				animator = gameObject.GetComponent<Animator>();
				ErrorUtil.isNotNull(textInfo, "Scenario description text object not found");
				ErrorUtil.isNotNull(buttonImage, "Scenario button image object not found");
				ErrorUtil.isNotNull(textButton, "Scenario info button text object not found");
				ErrorUtil.isNotNull(imageMoney, "Scenario info image money obect not found");
				ErrorUtil.isNotNull(button, "Scenario info button obect not found");
				ErrorUtil.isNotNull(animator, "Scenario info animator obect not found");
			}
			catch (Exception e)
			{
				SimpleLogger.Error(e);
			}
		}

		public static void hideScenarioInfo()
		{
			if(animator != null)
			{
				animator.SetBool("show", false);
			}
		}

		public static void updateScenarioInfo(String scenarioName, UnityAction clickButtonEvent)
		{
			updateInfoText(scenarioName);
			updateButton(scenarioName);
			if(scrollbar != null)
			{
				// Sets the scrollbar to 1 for each new description, so the previous scroll offset
				// is not kept.
				scrollbar.value = 1;
			}
		}

		private const string START_PLAY_TEXT = "Играть";
		/// <summary>
		/// string.Format puts the cost into the {0} placeholder.
		/// </summary>
		private const string BUY_TEXT = "Получить пропуск за {0}";

		private static void makeButtonFreeAccess()
		{
			if(textButton != null)
			{
				textButton.text = START_PLAY_TEXT;
			}
			if(imageMoney != null)
			{
				imageMoney.enabled = false;
			}
			if(button != null)
			{
				buttonImage.color = FREE_BUTTON_COLOR;
				// Clearing listeners first leaves one handler per click, even though this runs on
				// every scenario update.
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(() =>
				{
					hideScenarioInfo();
					GameControl.showQuestsOfCurrentScenario();
				});
			}
		}

		private static void makeButtonPayAccess(String scenarioName, int cost)
		{
			if(textButton != null)
			{
				textButton.text = string.Format(BUY_TEXT, cost);
			}
			if(imageMoney != null)
			{
				imageMoney.enabled = true;
			}
			if(button != null)
			{
				buttonImage.color = PAY_BUTTON_COLOR;
				button.onClick.RemoveAllListeners();
			}
			button.onClick.AddListener(() =>
			{
                // The word ending is chosen by getCorrectPostfix from the cost and three candidate
                // endings.
                string message = "Вы хотите получить доступ к этой истории за " + cost + " эссенци" + HelpingUtil.getCorrectPostfix(cost, "ю", "и", "й") + "?";
                MessageControl.showDialog("Открыть историю", message, () =>
                {
                    // The balance is checked when the dialog callback runs, not when the button is
                    // set up. Equal money passes: with 100 and a cost of 100 the purchase goes
                    // through.
                    if (GameControl.getValue(ValueTypeEnum.MONEY) < cost)
                    {
                        MessageControl.showToastMessage("Недостаточно эссенции");
                    }
                    else
                    {
                        AnalyticsClient.sendEvent(EventEnum.scenario_bought, new Dictionary<string, string>{ { "name", scenarioName }, { "cost", cost.ToString() } });
                        // updateButton reads this flag, stored under the scenario name, to treat
                        // the scenario as owned from now on.
                        PrefsControl.savePlayerPref(scenarioName, true);
                        GameControl.addMoney(-cost);
                        MessageControl.showToastMessage("Пропуск получен!");
                        ScenarioLockPanel.hide();
                        // Rewires the same button to play mode at once, without waiting for
                        // another updateScenarioInfo call.
                        makeButtonFreeAccess();
                    }
                }, DialogBoxImageEnum.MONEY, TextAlignmentOptions.Center);
			});
		}

		private static void updateButton(string scenarioName)
		{
			try
			{
				int cost = GameStaticData.getCostOfScenario(scenarioName);
				// A cost of 0 means free, whatever purchase flag is stored.
				if(cost == 0)
				{
					makeButtonFreeAccess();
				}
				else
				{
					bool alreadyBought = PrefsControl.getPlayerPrefBool(scenarioName);
					if(alreadyBought)
					{
						makeButtonFreeAccess();
					}
					else
					{
						makeButtonPayAccess(scenarioName, cost);
					}
				}
			}
			catch (Exception e)
			{
				SimpleLogger.Error(e);
			}
		}

		private static void updateInfoText(String scenarioName)
		{
			try
			{
				if(textInfo == null)
				{
					return;
				}
				string description = GameStaticData.getScearionDescription(scenarioName);
				textInfo.text = description;
			}
			catch (Exception e)
			{
				SimpleLogger.Error(e);
			}
		}
	}
}
