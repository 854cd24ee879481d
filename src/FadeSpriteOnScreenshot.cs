/*
 * Fades this sprite out while the HUD is hidden for a screenshot and back in otherwise, at one
 * alpha unit per second. The sprite is looked up on the first Update and cached.
 */
using UnityEngine;

public class FadeSpriteOnScreenshot : MonoBehaviour 
{
	private UISprite mSprite;
	
	void Update () 
	{
		if (mSprite == null)
		{
			mSprite = gameObject.GetComponent<UISprite>();
		}
	
		if (HUDManager.mbHideHUDForScreenshot)
		{
			if (mSprite.alpha > 0.0f)
			{
				mSprite.alpha-=Time.deltaTime;
			}
		}
		else
		{
			if (mSprite.alpha < 1.0f)
			{
				mSprite.alpha+=Time.deltaTime;
			}
		}
	}
}
