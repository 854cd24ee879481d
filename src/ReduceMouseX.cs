/*
 * Each press-down lowers the X mouse sensitivity by one, never letting it go below 1, and updates
 * the named label.
 */
using UnityEngine;

public class ReduceMouseX : MonoBehaviour {

	void OnPress( bool isDown )
	{
		if (isDown)
		{
			PersistentSettings.MouseXSensitivity--;
			if (PersistentSettings.MouseXSensitivity <= 0)
			{
				PersistentSettings.MouseXSensitivity = 1;
			}
		
			GameObject.Find("Label_XSensitivity_#").GetComponent<UILabel>().text = PersistentSettings.MouseXSensitivity.ToString();
		}
	}
}
