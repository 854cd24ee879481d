/*
 * Mirrors this checkbox into the shared block-filter array at the tag's index, and flags the
 * blocks dirty only when the value changes.
 */
using UnityEngine;

public class UpdateBlockFilterCheck : MonoBehaviour {
	
	public TerrainData.eTags ControlledField;
	
	// Use this for initialization
	void Start () {
		string labelname = gameObject.name;
		// A checkbox named "XCheckbox" looks up the label object "XChoice_Label", which shows the
		// tag name.
		labelname = labelname.Replace ("Checkbox","Choice");
		labelname+="_Label";
		GameObject label = GameObject.Find(labelname);
		label.GetComponent<UILabel>().text = ControlledField.ToString();

	}
	
	// Update is called once per frame
	void Update () {
		if (BlockSelectPanel.instance.maCheckBoxes[(int)ControlledField] != gameObject.GetComponent<UICheckbox>().isChecked)
		{
			BlockSelectPanel.instance.maCheckBoxes[(int)ControlledField] = gameObject.GetComponent<UICheckbox>().isChecked;
			BlockSelectPanel.instance.mbBlocksDirty = true;
		}
	}
}
