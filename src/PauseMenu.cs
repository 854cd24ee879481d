/*
 * Contains only empty Start and Update hooks, so it has no behavior.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour 
{
	void Start () 
	{
	
	}
	
	void Update () 
	{
	
	}
}
