using UnityEngine;

public class CraftingPanelBluePrintHighlightSlot : MonoBehaviour {
	
	/// <summary>
	/// -1 is the default slot and must be set per button in the scene.
	/// </summary>
	public int HighlightSlot = -1;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	
	/// <summary>
	/// Selects this button's blueprint slot on press down.
	/// </summary>
	private void OnPress(bool isDown)
	{
		if (isDown == true)
		{
			CraftingPanelLabel.instance.SetBlueprintSlot(HighlightSlot);
		}
	}
}
