/*
 * On press, feeds one fuel item from the player's inventory to the selected hub, but only when the
 * hub has no burn time left. Types are tried in the fixed order listed and the first one held is
 * used. For example, with none of type 87 but some of type 5, one of type 5 is burned.
 */
using UnityEngine;

public class CPH_BurnResourceButton : MonoBehaviour 
{
	private void OnPress(bool isDown)
	{
		if (isDown)
		{
			if (CentralPowerHubPanelScript.instance.mSelectedHub != null)
			{
				if (CentralPowerHubPanelScript.instance.mSelectedHub.mrTimeLeftToConsumeMaterial <= 0)
				{
					if (AttemptToBurn(87))
					{
						return;
					}
					if (AttemptToBurn(5))
					{
						return;
					}
					if (AttemptToBurn(46))
					{
						return;
					}
					if (AttemptToBurn(14))
					{
						return;
					}
					if (AttemptToBurn(80))
					{
						return;
					}
					if (AttemptToBurn(21))
					{
						return;
					}
					if (AttemptToBurn(4))
					{
						return;
					}
						if (AttemptToBurn(24))
					{
						return;
					}
				}
			}
		}
	}
	
	private bool AttemptToBurn(ushort lType)
	{
		if (WorldScript.instance.localPlayerInstance.mInventory.AttemptToRemove(lType, 1))
		{
			CentralPowerHubPanelScript.instance.mSelectedHub.AddResourceToConsume(lType);
			return true;
		}
		return false;
	}
}
