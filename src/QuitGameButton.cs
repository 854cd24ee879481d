/*
 * Logs a message and quits the application when the button is pressed down.
 */
using UnityEngine;

public class QuitGameButton : MonoBehaviour 
{
	void OnPress( bool isDown )
	{
		if (isDown)
		{
			Debug.Log ("User requesting quit. Goodbye!");
			Application.Quit();
		}
	}
}
