/*
 * Keeps at most one rating window alive through a static field: each request destroys the previous
 * window, instantiates the prefab, sets the message and wires five star buttons and a close
 * button, each of which destroys the window before calling back.
 */
using System;
using Assets.Resources.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Resources.Scripts.GameObjects.RateUsWindow
{
	/// <summary>
	/// Asks the player to rate a quest from 1 to 5 stars. A star passes its rating on; the close
	/// button passes -1.
	/// </summary>
	public class ChooseRatingWindow : MonoBehaviour
	{
		private static GameObject instance;

		public static void requestPlayerToRate(GameObject parent, string message, Action<int> onRated, Action<int> onClosed)
		{
			dispose();
			instance = ObjectCreateUtil.simplePrefabInstantiate("Prefabs/ChooseRatingWindow", parent, true);
			instance.transform.Find("Panel/Text").GetComponent<Text>().text = message;
			for (var rating = 1; rating <= 5; rating++)
			{
				// A copy made on each pass, so star 3 calls back with 3 rather than the loop
				// variable's final value, 6.
				var chosenRating = rating;
				instance.transform.Find("Panel/PanelButtons/ButtonStar" + rating).GetComponent<Button>().onClick.AddListener(() =>
				{
					dispose();
					onRated(chosenRating);
				});
			}
			instance.transform.Find("Panel/PanelTitle/Image").GetComponent<Button>().onClick.AddListener(() =>
			{
				dispose();
				onClosed(-1);
			});
		}

		private static void dispose()
		{
			if (instance != null)
			{
				Destroy(instance);
				instance = null;
			}
		}
	}
}
