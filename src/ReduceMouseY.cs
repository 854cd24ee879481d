/*
 * Each press-down lowers the Y mouse sensitivity by one, never letting it go below 1, and updates
 * the named label.
 */
using UnityEngine;

public class ReduceMouseY : MonoBehaviour {

	void OnPress( bool isDown )
	{
		if (isDown)
		{
			PersistentSettings.MouseYSensitivity--;
			if (PersistentSettings.MouseYSensitivity <= 0)
			{
				PersistentSettings.MouseYSensitivity = 1;
			}
		
			GameObject.Find("Label_YSensitivity_#").GetComponent<UILabel>().text = PersistentSettings.MouseYSensitivity.ToString();
		}
	}
}
