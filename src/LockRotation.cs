using UnityEngine;

/// <summary>
/// This resets world rotation every frame, so the object ignores any parent's spin.
/// </summary>
public class LockRotation : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Total override!
		this.transform.rotation = Quaternion.identity;
	}
}
