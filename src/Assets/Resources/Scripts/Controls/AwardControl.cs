/*
 * Gives the player in-game money and shows a reward popup made from a prefab under the main scene
 * canvas. A reward can be paid at once, through the callback handed to a message box, once per
 * saved preference flag, or queued in a static list and paid later as one sum. Only one popup
 * exists at a time, because each new one destroys the one before it and clicking it destroys it.
 */
using Assets.Resources.Scripts.Utils;
using Assets.Resources.Scripts.SaveLoad;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Resources.Scripts.Controls
{
	public class AwardControl : MonoBehaviour
	{
		/// <summary>
		/// The current reward popup. Each award replaces it, and dispose destroys whatever it holds
		/// when called.
		/// </summary>
		private static GameObject instance;

		/// <summary>
		/// Amounts queued by stackPlayerAward. They wait here until giveStackedAward pays out their
		/// total.
		/// </summary>
		private static readonly List<int> playerAwardsStack = new List<int>();


		public static void awardPlayerWithMessage(string title, string messageDescription, string awardDescription, int moneyNumber)
		{
			MessageControl.showMessageBox(title, messageDescription, () => awardPlayer(awardDescription, moneyNumber), TextAlignmentOptions.Center);
		}
		
		public static void stackPlayerAward(int moneyNumber)
		{
			playerAwardsStack.Add(moneyNumber);
		}
		
		public static void giveStackedAward()
		{
			SimpleLogger.Log(Utils.LogType.TRACE_DEBUG, "Giving stacked player award");

			var sum = playerAwardsStack.Sum(x => x);

			// A zero total returns early and leaves the list untouched. An empty list sums to 0.
			if (sum == 0)
				return;

			SimpleLogger.Log(Utils.LogType.TRACE_DEBUG, "Award is " + sum);


			playerAwardsStack.Clear();

			awardPlayer("Приятной игры!", sum);	
		}

		public static void awardPlayer(string description, int moneyNumber)
		{
			var parent = SceneControl.getMainSceneCanvas();

			// The money is added before the parent check, so the player is paid even when no popup
			// can be shown.
			GameControl.addMoney(moneyNumber, true);

			if (parent == null)
			{
				SimpleLogger.Error("Parent can't be null");
				return;
			}

			// This must run first, because setText and setButton both read the instance it
			// creates.
			instantiate(parent);
			setText(description, moneyNumber);
			setButton();
		}
		public static void awardPlayerOnce(string description, int moneyNumber, PrefsEnum propertyName)
		{
			// The flag is saved only after paying. While the flag reads false, every call pays
			// again.
			if (!PrefsControl.getPlayerPrefBool(propertyName))
			{
				awardPlayer(description, moneyNumber);
				PrefsControl.savePlayerPref(propertyName, true);
			}
		}

		private static void dispose()
		{
			Destroy(instance);
		}

		private static void instantiate(GameObject parent)
		{
			// Destroys the previous popup, so two never overlap.
			dispose();

			instance = ObjectCreateUtil.simplePrefabInstantiate("Prefabs/Award", parent, true);

			Debug.Log("Instance created");
		}

		private static void setText(string description, int number)
		{
			// Depends on the prefab having a Panel/TextDescription child. If Find returns null,
			// reading .gameObject throws.
			var awardDescriptionText = instance.transform.Find("Panel/TextDescription").gameObject.GetComponent<Text>();

			awardDescriptionText.text = description;
			
			var awardNumberText = instance.transform.Find("Panel/TextNumber").gameObject.GetComponent<Text>();

			// For example, 100 is shown as "x 100".
			awardNumberText.text = "x " + number;
		}

		private static void setButton()
		{
			var button = instance.GetComponent<Button>();
			// The listener calls dispose, which destroys whatever popup instance holds at click
			// time.
			button.onClick.AddListener(dispose);
		}
	}
}
