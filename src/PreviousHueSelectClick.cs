/*
 * On release, passes this object's name to the paint panel so it can pick the matching recent
 * color.
 */
using UnityEngine;

public class PreviousHueSelectClick : MonoBehaviour 
{
	void OnPress( bool isDown )
	{
		if (!isDown)
		{
			PaintPanel.instance.ClickedHue(gameObject.name);
		}
	}
}
