/*
 * Closes the settings panel and then saves the persistent settings, either when the button is
 * released or when Escape is pressed.
 */
using UnityEngine;

public class CloseSettingsButton : MonoBehaviour {

	void OnPress( bool isDown )
	{
		if (!isDown)
		{
			UIManager.instance.CloseSettingsPanel();
			PersistentSettings.SaveSettings();
		}
	}
	
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			UIManager.instance.CloseSettingsPanel();
			PersistentSettings.SaveSettings();
		}
	}
}
