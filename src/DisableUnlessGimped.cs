using UnityEngine;

public class DisableUnlessGimped : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		// Always destroys its object at start; no condition is checked.
		Object.DestroyObject(this.gameObject);
	}
}
