using UnityEngine;

public class DisableAllChildren : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Deactivates direct children only, once at start. Grandchildren keep their own active
		// flag.
		foreach (Transform child in transform)
				{
				    child.gameObject.SetActive(false);
				}
	}
}
