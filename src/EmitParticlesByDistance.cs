/*
 * Every 120th frame sets the particle emission rate from the distance to the main camera:
 * MaxEmitRate within CloseEmitDist, zero beyond MaxEmitDist, and MinEmitRate in between.
 */
using UnityEngine;

public class EmitParticlesByDistance : MonoBehaviour {

	public float MaxEmitDist = 256;
	public float CloseEmitDist = 32;

	public float MaxEmitRate = 10;
	public float MinEmitRate = 1;

	private float mrEmitRate;

	// Use this for initialization
	void Start () {
	}
	
	private int mnUpdates = 0;

	// Update is called once per frame
	void Update () {
		mnUpdates++;

		// The comparisons use squared distances and squared limits; for example, at 40 units the
		// value is 1600, which lies between 1024 and 65536, so MinEmitRate applies.
		if (mnUpdates % 120 == 0) {
			Vector3 lDiff = transform.position - Camera.main.transform.position;
			float lrMag = lDiff.sqrMagnitude;

			mrEmitRate = MinEmitRate;

			if (lrMag > MaxEmitDist*MaxEmitDist) {
				mrEmitRate = 0;
			}

			if (lrMag < CloseEmitDist*CloseEmitDist) {
				mrEmitRate = MaxEmitRate;
			}
			
			particleSystem.emissionRate = mrEmitRate;
		}
	}
}
