/*
 * Receives UI press events but takes no action on them; its other Unity hooks are empty.
 */
using UnityEngine;

public class ButtonClickCapture : MonoBehaviour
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
		}
	}
}
