/*
 * Shows the X mouse sensitivity in the named label whenever this object is enabled. Each
 * press-down raises the sensitivity by one and refreshes the label.
 */
using UnityEngine;

public class IncreaseMouseX : MonoBehaviour 
{
	void OnEnable()
	{
		GameObject.Find("Label_XSensitivity_#").GetComponent<UILabel>().text = PersistentSettings.MouseXSensitivity.ToString();
	}
		
	void OnPress( bool isDown )
	{
		if (isDown)
		{
			PersistentSettings.MouseXSensitivity++;
			
			GameObject.Find("Label_XSensitivity_#").GetComponent<UILabel>().text = PersistentSettings.MouseXSensitivity.ToString();
		}
	}
}
