/*
 * Pressing closes the power hub panel by deactivating its GameObject.
 */
using UnityEngine;

public class CPH_ExitButton : MonoBehaviour 
{
	private void OnPress(bool isDown)
	{
		if (isDown)
		{
			CentralPowerHubPanelScript.instance.gameObject.SetActive(false);
		}
	}
}
