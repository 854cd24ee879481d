/*
 * Fades the panel in from zero at five alpha units per second after each enable; hiding the HUD
 * for a screenshot forces the alpha to zero.
 */
using UnityEngine;

public class PanelFader : MonoBehaviour 
{
	
	private float Alpha = 0.0f;
	void Update () 
	{
		Alpha += Time.deltaTime * 5;
		
		if (HUDManager.mbHideHUDForScreenshot)
		{
			Alpha = 0;
		}
		
		gameObject.GetComponent<UIPanel>().alpha = Alpha;
		
	}
	
	void OnEnable()
	{
		Alpha = 0.0f;
	}
}
