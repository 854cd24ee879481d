/*
 * Shows the Y mouse sensitivity in the named label whenever this object is enabled. Each
 * press-down raises the sensitivity by one and refreshes the label.
 */
using UnityEngine;

public class IncreaseMouseY : MonoBehaviour 
{
	void OnEnable()
	{
		GameObject.Find("Label_YSensitivity_#").GetComponent<UILabel>().text = PersistentSettings.MouseYSensitivity.ToString();
	}
		
	void OnPress( bool isDown )
	{
		if (isDown)
		{
			PersistentSettings.MouseYSensitivity++;
			
			GameObject.Find("Label_YSensitivity_#").GetComponent<UILabel>().text = PersistentSettings.MouseYSensitivity.ToString();
		}
	}
}
