using UnityEngine;

public class FadeLightOut : MonoBehaviour {

	public float lrRate = 0.5f;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// Range falls by lrRate per second. For example, 0.5 removes 5 units over 10 seconds.
		light.range -=(Time.deltaTime*lrRate);
	}
}
