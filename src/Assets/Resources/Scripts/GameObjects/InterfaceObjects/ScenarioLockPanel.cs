/*
 * Caches this panel and its cost text in static fields on Start, so static show and hide calls can
 * toggle it; before Start runs, both calls do nothing.
 */
using System;
using Assets.Resources.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Resources.Scripts.GameObjects.InterfaceObjects
{
	public class ScenarioLockPanel : MonoBehaviour
	{

		private static Text textCost;
		private static GameObject thisObject;

		private void Start()
		{
			try
			{
				thisObject = gameObject;
				textCost = transform.Find("Panel/Text").gameObject.GetComponent<Text>();
			}
			catch (Exception e)
			{
				SimpleLogger.Error(e);
			}
		}

		public static void show(int cost)
		{
			if(textCost != null)
			{
				textCost.text = cost.ToString();
			}
			if(thisObject != null)
			{
				thisObject.SetActive(true);
			}
		}

		public static void hide()
		{
			if(thisObject != null)
			{
				thisObject.SetActive(false);
			}
		}
	}
}
