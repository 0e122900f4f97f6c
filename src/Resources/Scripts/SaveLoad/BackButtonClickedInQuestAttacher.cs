/*
 * Attaches a click handler to this object's Button that runs a static back action, which other
 * code can also call directly. In the quest scene the action asks for confirmation and can end the
 * quest as paused. The settings animator is then switched on.
 */
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.Utils;
using Resources.Scripts.GameObjects.Enums;
using Resources.Scripts.Server.Analytics;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Resources.Scripts.SaveLoad
{
	[RequireComponent(typeof(Button))]
	public class BackButtonClickedInQuestAttacher : MonoBehaviour
	{
		private void Start()
		{
			try
			{
				GetComponent<Button>().onClick.AddListener(backButtonClicked);
			}
			catch (Exception e)
			{
				SimpleLogger.Error("Failed attach MIGHT click sound to object " + gameObject.name, e);
			}
		}

		private void backButtonClicked()
		{
            buttonBackClickedAction();
        }

        /// <summary>
        /// The confirmation dialog is shown only while the quest scene is open. The settings
        /// animator is set to showing in every case, and failures are logged rather than thrown.
        /// </summary>
        public static void buttonBackClickedAction()
        {
            if (SceneControl.pausingScene == TScenes.QuestScene)
            {
                MessageControl.showDialog("В меню", "Вы уверены что хотите вернуться в меню и продолжить этот квест позже?\n<color=#00000085>(Прогресс квеста сохранится. Для продолжения чернила не потребуются)</color>", () =>
                {
                    // The dialog callback ends the current quest with PAUSED as its end state.
                    MQR.instance.endQuest(Assets.Resources.Scripts.GameObjects.Enums.QuestEndState.PAUSED);
                }, DialogBoxImageEnum.EMPTY, TextAlignmentOptions.Center);
            }
            try
            {
                // GameObject.Find returns null when no active object has this name, and the
                // resulting exception is caught below.
                GameObject.Find("CanvasSettings").GetComponent<Animator>().SetBool("isShowing", true);
            }
            catch (Exception)
            {
                SimpleLogger.Error("Problem during updating animator state to true for quest settings");
            }
        }
    }
}
