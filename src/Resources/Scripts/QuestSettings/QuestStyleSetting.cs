/*
 * Switches the quest screen between three colour styles and keeps the choice in the in-save prefs
 * under QUEST_STYLE. Start finds the screen's objects by name, reads the saved style and steps it
 * back by one. The first changeStyleClicked call then moves forward to the saved style and applies
 * it. Each click advances the shared static index through 0, 1, 2 and back to 0. It runs the
 * matching setup method, which recolours the panels and stores its own index, and then calls MQR's
 * updatePanelGraphics.
 */
using System;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.Utils;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using Assets.Resources.Scripts.SaveLoad;
using EasyMobile;
using Resources.Scripts.Server.Analytics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Assets.Resources.Scripts.Utils.HelpingUtil;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Resources.Scripts.QuestSettings
{
    public class QuestStyleSetting : MonoBehaviour
    {
        /// <summary>
        /// The field is static, so the index is shared by every instance and keeps its value across
        /// scene loads within one run.
        /// </summary>
        private static int currentStyle = 0;

        private GameObject textPanel;
        private GameObject descriptionText;
        private GameObject panelItems;
        private GameObject buttonsParent;
        private GameObject scrollBar;
        
        private GameObject buttonImage;
        private GameObject leftArrow;
        private GameObject rightArrow;

        private MQR mqr;

        private void Start()
        {
            try
            {
                // FindObjectOfType returns the first active MQR in the scene, and
                // changeStyleClicked calls it after every style change.
                this.mqr = FindObjectOfType<MQR>();
                ErrorUtil.isNotNull(this.mqr, "MQR object not found");

                // GameObject.Find matches only active objects, so these objects must be active
                // when Start runs.
                this.textPanel = GameObject.Find("TextWindow");
                ErrorUtil.isNotNull(this.textPanel, "Text window not found");
                this.descriptionText = GameObject.Find("Description Text");
                ErrorUtil.isNotNull(this.descriptionText, "Description Text not found");
                this.panelItems = GameObject.Find("PanelItems");
                ErrorUtil.isNotNull(this.panelItems, "PanelItems not found");
                this.buttonsParent = GameObject.Find("ButtonsParent");
                ErrorUtil.isNotNull(this.buttonsParent, "ButtonsParent not found");
                this.scrollBar = GameObject.Find("ScrollbarButtons");
                ErrorUtil.isNotNull(this.scrollBar, "ScrollbarButtons not found");
                this.buttonImage = GameObject.Find("ChangeStyleBut");
                ErrorUtil.isNotNull(this.buttonImage, "ChangeStyleBut not found");
                this.leftArrow = GameObject.Find("PrevPage");
                ErrorUtil.isNotNull(this.leftArrow, "PrevPage not found");
                this.rightArrow = GameObject.Find("NextPage");
                ErrorUtil.isNotNull(this.rightArrow, "NextPage not found");

                QuestStyleSetting.currentStyle = PrefsControl.getPlayerPrefInt(PrefsEnum.QUEST_STYLE);
                // Saved 1 becomes 0, and the click below moves it back to 1 (night). A missing
                // pref reads as 0, becomes -1 and wraps to 2, and the click then wraps it to 0
                // (sprited).
                if (--QuestStyleSetting.currentStyle < 0)
                    QuestStyleSetting.currentStyle = 2;
                this.changeStyleClicked();
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during initialize quest style objects.", e);
            }
        }

        public void changeStyleClicked()
        {
            try
            {
                // This keeps the index between 0 and 2, so exactly one case runs. For example, an
                // out-of-range saved 7 becomes 6 in Start, then 7 here, then 0.
                if (++QuestStyleSetting.currentStyle > 2)
                    QuestStyleSetting.currentStyle = 0;
                switch (QuestStyleSetting.currentStyle)
                {
                    case 0:
                        this.setupSpritedConfig();
                        break;
                    case 1:
                        this.setupNightSimpleConfig();
                        break;
                    case 2:
                        this.setupDaySimpleConfig();
                        break;
                }

                // This runs after the colours change, on every click and on the first apply from
                // Start.
                this.mqr.updatePanelGraphics();
            }
            catch (Exception e)
            {
                SimpleLogger.Error("can't change quest style. ", e);
            }
        }

        /// <summary>
        /// Style 0: the text card gets a sprite from a Resources folder, and the white tint leaves
        /// the sprite's own colours unchanged.
        /// </summary>
        private void setupSpritedConfig()
        {
            var imgCardBkgr = this.textPanel.GetComponent<Image>();
            imgCardBkgr.color = Color.white;
            imgCardBkgr.sprite = UnityEngine.Resources.Load<Sprite>("Images/Interface/QuestScreen/main_text_bkgr");
            this.descriptionText.GetComponent<TextMeshProUGUI>().color = Color.black;
            this.panelItems.GetComponent<Image>().color = hexToColor("E9CEA5FF");
            this.buttonsParent.GetComponent<Image>().color = hexToColor("C18C57FF");
            this.scrollBar.GetComponent<Image>().color = hexToColor("E4BB82FF");
            // The handle is reached by its child path under the scrollbar. If Sliding Area or
            // Handle is renamed, Find returns null and the style change ends in the catch block.
            this.scrollBar.transform.Find("Sliding Area/Handle").GetComponent<Image>().color = hexToColor("8B4F2FFF");
            // The button image in each style names the style the next click switches to: night
            // here, then sun for night, then normal for day.
            this.buttonImage.GetComponent<Image>().sprite =
                UnityEngine.Resources.Load<Sprite>("Images/Interface/QuestScreen/night_style_img");
            this.leftArrow.GetComponent<Image>().color = hexToColor("BF8339FF");
            this.rightArrow.GetComponent<Image>().color = hexToColor("BF8339FF");
            // Each setup stores its own index, so the saved pref follows every change without
            // extra code in changeStyleClicked.
            PrefsControl.savePlayerPref(PrefsEnum.QUEST_STYLE, 0);
        }

        /// <summary>
        /// Style 1: a plain black card without a sprite, with white text.
        /// </summary>
        private void setupNightSimpleConfig()
        {
            var imgCardBkgr = this.textPanel.GetComponent<Image>();
            imgCardBkgr.color = Color.black;
            // With no sprite, the Image draws a flat rectangle in its colour.
            imgCardBkgr.sprite = null;
            this.descriptionText.GetComponent<TextMeshProUGUI>().color = Color.white;
            this.panelItems.GetComponent<Image>().color = hexToColor("1A1A1AFF");
            this.buttonsParent.GetComponent<Image>().color = hexToColor("313131FF");
            this.scrollBar.GetComponent<Image>().color = hexToColor("3C3938FF");
            this.scrollBar.transform.Find("Sliding Area/Handle").GetComponent<Image>().color = hexToColor("B4B4B4FF");
            this.buttonImage.GetComponent<Image>().sprite =
                UnityEngine.Resources.Load<Sprite>("Images/Interface/QuestScreen/sun_style_img");
            this.leftArrow.GetComponent<Image>().color = hexToColor("7A7A7AFF");
            this.rightArrow.GetComponent<Image>().color = hexToColor("7A7A7AFF");
            PrefsControl.savePlayerPref(PrefsEnum.QUEST_STYLE, 1);
        }

        /// <summary>
        /// Style 2: a plain tinted card without a sprite, with black text.
        /// </summary>
        private void setupDaySimpleConfig()
        {
            var imgCardBkgr = this.textPanel.GetComponent<Image>();
            imgCardBkgr.color = hexToColor("FEFFF0FF");
            imgCardBkgr.sprite = null;
            this.descriptionText.GetComponent<TextMeshProUGUI>().color = Color.black;
            this.panelItems.GetComponent<Image>().color = hexToColor("BFB7BBFF");
            this.buttonsParent.GetComponent<Image>().color = hexToColor("BCBFB7FF");
            this.scrollBar.GetComponent<Image>().color = hexToColor("B4B4B4FF");
            this.scrollBar.transform.Find("Sliding Area/Handle").GetComponent<Image>().color = hexToColor("707070FF");
            this.buttonImage.GetComponent<Image>().sprite =
                UnityEngine.Resources.Load<Sprite>("Images/Interface/QuestScreen/normal_style_img");
            this.leftArrow.GetComponent<Image>().color = hexToColor("1E1E1EA0");
            this.rightArrow.GetComponent<Image>().color = hexToColor("1E1E1EA0");
            PrefsControl.savePlayerPref(PrefsEnum.QUEST_STYLE, 2);
        }
    }
}
