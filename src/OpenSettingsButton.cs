using UnityEngine;

public class OpenSettingsButton : MonoBehaviour 
{
	/// <summary>
	/// Acts on press-down, unlike the close buttons, which act on release.
	/// </summary>
	void OnPress( bool isDown )
	{
		if (isDown)
		{
			UIManager.instance.OpenSettingsPanel();
		}
	}
}
