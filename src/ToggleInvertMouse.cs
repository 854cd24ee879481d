/*
 * Each press-down flips the invert-mouse setting and writes On or Off to the named label to match.
 */
using UnityEngine;

public class ToggleInvertMouse : MonoBehaviour {

	void OnPress( bool isDown )
	{
		if (isDown)
		{
			PersistentSettings.InvertMouse = !PersistentSettings.InvertMouse;
			if (PersistentSettings.InvertMouse)
			{
				GameObject.Find("Label_Invert_On/Off").GetComponent<UILabel>().text = "On";
			}
			else
			{
				GameObject.Find("Label_Invert_On/Off").GetComponent<UILabel>().text = "Off";
			}
		}
	}
}
