/*
 * Sets the quest description's font size from the in-save TEXT_SIZE pref. Buttons grow or shrink
 * it in steps of TEXT_CHANGE_VELOCITY between MIN_TEXT_SIZE and MAX_TEXT_SIZE, and each new size
 * is saved back.
 */
using System;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.Utils;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using Assets.Resources.Scripts.SaveLoad;
using Resources.Scripts.Server.Analytics;
using TMPro;
using UnityEngine;
using static Assets.Resources.Scripts.Utils.HelpingUtil;
using Random = UnityEngine.Random;

namespace Resources.Scripts.QuestSettings
{
    public class QuestTextSizeSetting : MonoBehaviour
    {
        public static float MAX_TEXT_SIZE = 60;
        public static float MIN_TEXT_SIZE = 30;

        private const float TEXT_CHANGE_VELOCITY = 2;

        private GameObject mainText;

        private void Start()
        {
            // This is the same object that QuestStyleSetting recolours.
            this.mainText = GameObject.Find("Description Text");
            this.setPrefsTextSize();
        }

        private void setPrefsTextSize()
        {
            try
            {
                // A missing pref reads as 0, so a first run gets 45. Values above MAX_TEXT_SIZE
                // are applied unchanged.
                var textSize = PrefsControl.getPlayerPrefInt(PrefsEnum.TEXT_SIZE);
                if (textSize < MIN_TEXT_SIZE) //проверка на ошибки типа 0 или -1
                {
                    textSize = 45;
                    PrefsControl.savePlayerPref(PrefsEnum.TEXT_SIZE, textSize);
                }

                this.mainText.GetComponent<TextMeshProUGUI>().fontSize = textSize;
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during setting text size.", e);
            }
        }

        public void fontSizeIncreased()
        {
            try
            {
                var currentFontSize = this.mainText.GetComponent<TextMeshProUGUI>().fontSize;
                if (currentFontSize < MAX_TEXT_SIZE)
                {
                    // For example, 59 + 2 = 61 is capped to 60; at 60 the check above skips both
                    // the change and the save.
                    currentFontSize = Math.Min(currentFontSize + TEXT_CHANGE_VELOCITY, MAX_TEXT_SIZE);
                    this.mainText.GetComponent<TextMeshProUGUI>().fontSize = currentFontSize;
                    // Convert.ToInt32 rounds to the nearest whole number, and whole sizes changed
                    // in steps of 2 stay whole.
                    PrefsControl.savePlayerPref(PrefsEnum.TEXT_SIZE, Convert.ToInt32(currentFontSize));
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during increasing text.", e);
            }
        }

        public void fontSizeDecreased()
        {
            try
            {
                var currentFontSize = this.mainText.GetComponent<TextMeshProUGUI>().fontSize;
                if (currentFontSize > MIN_TEXT_SIZE)
                {
                    // This mirrors the increase: for example, 31 - 2 = 29 is raised to 30.
                    currentFontSize = Math.Max(currentFontSize - TEXT_CHANGE_VELOCITY, MIN_TEXT_SIZE);
                    this.mainText.GetComponent<TextMeshProUGUI>().fontSize = currentFontSize;
                    PrefsControl.savePlayerPref(PrefsEnum.TEXT_SIZE, Convert.ToInt32(currentFontSize));
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during decrease text.", e);
            }
        }
    }
}
