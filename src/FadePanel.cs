/*
 * Fades this panel out by half an alpha unit per second, keeping Alpha between 0 and 1; for
 * example, an Alpha of 1 reaches 0 in two seconds.
 */
using UnityEngine;

public class FadePanel : MonoBehaviour 
{
	public float Alpha;
	
	void Update () 
	{
		Alpha -= Time.deltaTime * 0.5f;
		if (Alpha > 1.0f) 
		{
			Alpha = 1.0f;
		}
		if (Alpha < 0.0f) 
		{
			Alpha = 0.0f;
		}
		
		GetComponent<UIPanel>().alpha = Alpha;
	}
}
