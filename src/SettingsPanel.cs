/*
 * Contains only empty Update and OnEnable hooks, so it has no behavior of its own.
 */
using UnityEngine;

public class SettingsPanel : MonoBehaviour 
{
	
	void Update () 
	{
		
	}
	
	void OnEnable()
	{
	}
}
