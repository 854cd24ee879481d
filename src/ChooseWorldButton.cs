/*
 * Receives UI press events but does nothing when the button goes down.
 */
using UnityEngine;

public class ChooseWorldButton : MonoBehaviour 
{
	void OnPress( bool isDown )
	{
		if (isDown)
		{
		}
	}
}
