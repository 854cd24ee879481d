using UnityEngine;

public class RotateScript : MonoBehaviour {
	public float	lrRotX;
	public float	lrRotY;
	public float	lrRotZ;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Rates are degrees per second, scaled by frame time.
		transform.Rotate(lrRotX*Time.deltaTime, lrRotY*Time.deltaTime, lrRotZ*Time.deltaTime);
	}
}
