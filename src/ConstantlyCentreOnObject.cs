using UnityEngine;

// Script that moves an object an appropriate small distance to its intended location every frame.

public class ConstantlyCentreOnObject : MonoBehaviour {

	public GameObject target;
	public float strength = 1.0f;

	// Update is called once per frame
	void Update () {
		// Each second this covers the gap divided by strength, so a larger strength follows more
		// slowly.
		Vector3 diff = target.transform.position - transform.position;
		diff /= strength;
		diff *= Time.deltaTime;
		transform.position+=diff;
	}
}
