/*
 * While the HUD is hidden for a screenshot, fades this panel out by one alpha unit per second, and
 * fades it back in otherwise.
 */
using UnityEngine;

public class FadePanelOnScreenshot : MonoBehaviour
{
	private UIPanel mPanel;

	void Update () 
	{
		if (mPanel == null)
		{
			mPanel = gameObject.GetComponent<UIPanel>();
		}
	
		if (HUDManager.mbHideHUDForScreenshot)
		{
			mPanel.alpha-=Time.deltaTime;
		}
		else
		{
			mPanel.alpha+=Time.deltaTime;
		}
	
	}
}
