/*
 * At start, deactivates every object in this hierarchy, itself included, whose Transform has a
 * renderer, and logs how many transforms were found.
 */
using UnityEngine;

public class TurnOffAllChildren : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		var ChildTransforms = this.GetComponentsInChildren<Transform>();
		Debug.Log("This object has " + ChildTransforms.Length.ToString() + " children.");
		foreach (var lTransform in ChildTransforms)
		{
			if (lTransform.renderer != null)
			{
				lTransform.gameObject.SetActive(false);
			}
		}
	}
}
