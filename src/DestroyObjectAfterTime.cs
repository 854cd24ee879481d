/*
 * Counts mrLife down by frame time and destroys the game object at zero; the countdown pauses
 * while mbWaitingForTrigger is set.
 */
using UnityEngine;

public class DestroyObjectAfterTime : MonoBehaviour {

	public bool mbWaitingForTrigger = false;

	public float mrLife = 60;
	void Update () {
		if (mbWaitingForTrigger) {
			return;
		}

		mrLife -= Time.deltaTime;
		if(mrLife <= 0)
		{
			Destroy(gameObject);
			return;
		}
	}
}
