/*
 * Contains only empty Start and Update hooks, so it has no behavior.
 */
using UnityEngine;

public class SettingsMenu : MonoBehaviour 
{
	void Start () 
	{
	
	}
	
	void Update () 
	{
	
	}
}
