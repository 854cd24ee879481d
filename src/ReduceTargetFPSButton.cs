/*
 * Each press-down lowers the target frame rate by 5, with a floor of 15; for example, 17 becomes
 * 15.
 */
using UnityEngine;

public class ReduceTargetFPSButton : MonoBehaviour {

	void OnPress( bool isDown )
	{
		if (isDown)
		{
			PersistentSettings.TargetFrameRate -= 5;
			if (PersistentSettings.TargetFrameRate < 15)
			{
				PersistentSettings.TargetFrameRate = 15;
			}
		}
	}
}
