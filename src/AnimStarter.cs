/*
 * Unity event handlers that each flip one bool parameter on the Animator passed in, so one button
 * both opens and closes a panel. Each handler logs any exception instead of throwing it. The
 * scenario picker handler also starts or stops particle emission.
 */
using Assets.Resources.Scripts.Utils;
using Resources.Scripts.GameObjects.InterfaceShortScripts.Particles;
using System;
using UnityEngine;

public class AnimStarter : MonoBehaviour
{

	public AnimStarter()
	{
	}

	public void settingsClick(Animator animator)
	{
		try
		{
			bool isOpen = animator.GetBool("isOpen");
			animator.SetBool("isOpen", !isOpen);
		}
		catch (Exception e)
		{
			SimpleLogger.Error("Settings click error.", e);
		}
	}

	public void showScenarioInfo(Animator animator)
	{
		try
		{
			bool show = animator.GetBool("show");
			animator.SetBool("show", !show);
		}
		catch (Exception e)
		{
			SimpleLogger.Error("Show scenario info error.", e);
		}
	}

	public void questSettingsClick(Animator animator)
	{
		try
		{
			bool isShowing = animator.GetBool("isShowing");
			animator.SetBool("isShowing", !isShowing);
		}
		catch (Exception e)
		{
			SimpleLogger.Error("Show quest settings error.", e);
		}
	}

	public void openScenarioPickerClick(Animator animator)
	{
		try
		{
			bool isOpen = animator.GetBool("isOpen");
			animator.SetBool("isOpen", !isOpen);
			// Branches on the value read before the flip: when isOpen was true the picker is now
			// closing, and emission starts.
			if(isOpen)
			{
                ParticleControl.startEmitting();
			}
			else
			{
                ParticleControl.stopEmitting();
            }
		}
		catch (Exception e)
		{
			SimpleLogger.Error("Scenario picker opening/closing error.", e);
		}
	}

}
