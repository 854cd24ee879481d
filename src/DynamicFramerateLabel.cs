/*
 * Each frame, writes On or Off to this object's label to match the automatic frame-rate balancing
 * setting.
 */
using UnityEngine;

public class DynamicFramerateLabel : MonoBehaviour 
{
	void Start () 
	{
	
	}
	
	
	void Update () 
	{
		if (PersistentSettings.AutoBalanceFrameRate)
		{
			gameObject.GetComponent<UILabel>().text = "On";
		}
		else
		{
			gameObject.GetComponent<UILabel>().text = "Off";
		}
	}
}
