using UnityEngine;

public class RotateConstantlyScript : MonoBehaviour {
	public float XRot;
	public float YRot;
	public float ZRot;

	private int mnUpdates;

	private bool mbHasRenderer;
	
	// Use this for initialization
	void Start () {
		if(gameObject.renderer == null) {
			mbHasRenderer = false;
		}
		else {
			mbHasRenderer = true;
		}
	}	
	
	// Fixed update for recurring motions to lessen framerate dependency
	void FixedUpdate () {
		mnUpdates++;
		if(mbHasRenderer) {
			if(renderer.isVisible) {
				transform.Rotate(XRot, YRot, ZRot);
			}
		}
		else {
			transform.Rotate(XRot, YRot, ZRot);
		}
	}
}
