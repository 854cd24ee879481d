/*
 * Each frame adds GrowRate times frame time to Size and applies it as a uniform scale. It destroys
 * the object once Size passes Max, going above it when Grow is set and below it otherwise; nothing
 * changes while mbWaitingForTrigger is set.
 */
using UnityEngine;

public class GrowConstantly : MonoBehaviour {

	public bool mbWaitingForTrigger = false;

	public float Size = 8;
	public float GrowRate = 1;
	public float Max = 64;
	public bool Grow = true;

	// Update is called once per frame
	void Update () {

		if (mbWaitingForTrigger) {
			return;
		}

		Size += GrowRate*Time.deltaTime;
		if (Grow && Size > Max) {
			Destroy (gameObject);
			return;
		}
		if (!Grow && Size < Max) {
			Destroy (gameObject);
			return;
		}

		gameObject.transform.localScale = new Vector3(Size,Size,Size);

	}
}
