using UnityEngine;


//Works along with CraftingPanelLabel.cs to script the Crafting panel thing.

public class CraftPanel_DoCraft : MonoBehaviour 
{
	/// <summary>
	/// Crafting happens on press down, not on release.
	/// </summary>
	private void OnPress(bool isDown)
	{
		if (isDown == true)
		{
			CraftingPanelLabel.instance.DoCraft();
		}
	}
}
