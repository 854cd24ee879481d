/*
 * Gives the audio a random pitch between Min and Max, then removes this component.
 */
using UnityEngine;

public class RandomisePitch : MonoBehaviour {
	public float Min	= 0.9f;
	public float Max	= 1.1f;

	// Use this for initialization
	void Start () {
		gameObject.audio.pitch	= Random.Range(Min, Max);
		Destroy(this);
	}
}
