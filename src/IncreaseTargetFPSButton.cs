/*
 * Each press-down raises the target frame rate by 5, capped at 120; for example, 118 becomes 120.
 */
using UnityEngine;

public class IncreaseTargetFPSButton : MonoBehaviour 
{
	void OnPress( bool isDown )
	{
		if (isDown)
		{
			PersistentSettings.TargetFrameRate += 5;
			if (PersistentSettings.TargetFrameRate > 120)
			{
				PersistentSettings.TargetFrameRate = 120;
			}
		}
	}
}
