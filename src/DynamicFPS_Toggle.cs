/*
 * Each press-down flips the persistent automatic frame-rate balancing setting.
 */
using UnityEngine;

public class DynamicFPS_Toggle : MonoBehaviour 
{
	void Start () 
	{
	
	}
	
	void Update () 
	{
	
	}
	
	void OnPress( bool isDown )
	{
		if (isDown)
		{
			PersistentSettings.AutoBalanceFrameRate = !PersistentSettings.AutoBalanceFrameRate;
		}
	}
}
