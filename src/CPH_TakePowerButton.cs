/*
 * While the button is held after a press made while hovering, it moves 2.0 power each frame from
 * the selected hub to the suit. It does so only while the hub holds more than that and the suit
 * has more free capacity than that.
 */
using UnityEngine;

public class CPH_TakePowerButton : MonoBehaviour 
{
	bool mbHover = false;
	
	bool mbTakingPower = false;
	
	private void OnHover(bool isOver)
	{
		mbHover = isOver;
	}
	
	private void Update()
	{
		if (mbTakingPower)
		{
			CentralPowerHub lParent = gameObject.transform.parent.GetComponent<CentralPowerHubPanelScript>().mSelectedHub;
			
			float lrTakeAmount = 2.0f;
			if (lParent.mrCurrentPower > lrTakeAmount)
			{
				if (SurvivalPowerPanel.mrSuitFreeCapacity > lrTakeAmount)
				{
					lParent.mrCurrentPower -= lrTakeAmount;
					SurvivalPowerPanel.mrSuitPower += lrTakeAmount;
				}
			}
		}
	}
	
	private void OnPress(bool isDown)
	{
		if (isDown && mbHover)
		{
			mbTakingPower = true;
		} else
		{
			mbTakingPower = false;
		}
	}
}
