using UnityEngine;

/// <summary>
/// Multiplies intensity by 0.95 each frame; from 1.0 it drops below 0.1 after 45 frames.
/// </summary>
public class LightFadeIntensity : MonoBehaviour {	
	// Use this for initialization
	void Start () {
		// Starts at zero, so the first Update disables the light until Reset is called.
		light.intensity	= 0.0f;
	}
	
	// Update is called once per frame
	void Update () {
		light.intensity	*= 0.95f;
		if(light.intensity	< 0.1f) {
			light.enabled	= false;
		}
	}
	
	// Reset Light
	public void Reset(float lrIntensity) {
		light.intensity	= lrIntensity;
		light.enabled	= true;
	}
}
