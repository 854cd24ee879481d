/*
 * Each frame rotates the object by Scale times sin(elapsed time × Rate) on each axis, so the spin
 * speeds up, slows and reverses.
 */
using UnityEngine;

public class SinRotConstant : MonoBehaviour {
	public float	RateX		= 0.0f;
	public float	ScaleX		= 0.0f;
	public float	RateY		= 0.0f;
	public float	ScaleY		= 0.0f;
	public float	RateZ		= 0.0f;
	public float	ScaleZ		= 0.0f;

	private float	mrTime;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		mrTime					+= Time.deltaTime;
		// This starts from zero because Rotate takes a change in angle, not an absolute
		// orientation.
		Vector3	lWorldPos		= Vector3.zero;
		lWorldPos.x				+= Mathf.Sin(mrTime * RateX)*ScaleX;
		lWorldPos.y				+= Mathf.Sin(mrTime * RateY)*ScaleY;
		lWorldPos.z				+= Mathf.Sin(mrTime * RateZ)*ScaleZ;
		transform.Rotate(lWorldPos);
	}
}
