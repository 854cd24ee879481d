using UnityEngine;

/// <summary>
/// Both callbacks are empty, so this behaviour does nothing.
/// </summary>
public class CameraBob : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
