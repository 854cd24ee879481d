/*
 * While the button is held after a press made while hovering, it moves 1.0 power each frame from
 * the suit to the hub selected in the parent panel. It does so only while both the suit's power
 * and the hub's remaining capacity exceed that amount.
 */
using UnityEngine;

public class CPH_AddPowerButton : MonoBehaviour 
{
	bool mbHover = false;
	
	bool mbTakingPower = false;
	
	private void OnHover(bool isOver)
	{
		mbHover = isOver;
	}
	
	void Update()
	{
		if (mbTakingPower)
		{
			CentralPowerHub lParent = gameObject.transform.parent.GetComponent<CentralPowerHubPanelScript>().mSelectedHub;
			
			float lrGiveAmount = 1.0f;
			if (SurvivalPowerPanel.mrSuitPower > lrGiveAmount)
			{
				if (lParent.mrRemainingCapacity > lrGiveAmount)
				{
					lParent.mrCurrentPower += lrGiveAmount;
					SurvivalPowerPanel.mrSuitPower -= lrGiveAmount;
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
