/*
 * Each frame adds a sine offset to each axis of the world position: Scale times sin(elapsed time ×
 * Rate).
 */
using UnityEngine;

public class SinConstant : MonoBehaviour {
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
		Vector3	lWorldPos		= transform.position;
		// The offset adds to the current position, not to a stored start point, so the object
		// moves by the running sum of these values.
		lWorldPos.x				+= Mathf.Sin(mrTime * RateX)*ScaleX;
		lWorldPos.y				+= Mathf.Sin(mrTime * RateY)*ScaleY;
		lWorldPos.z				+= Mathf.Sin(mrTime * RateZ)*ScaleZ;
		transform.position		= lWorldPos;
	}
}
