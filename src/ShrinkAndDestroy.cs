/*
 * Unless waiting for a trigger, shrinks the object evenly by ShrinkRate per second and destroys it
 * once Size falls below Min.
 */
using UnityEngine;

public class ShrinkAndDestroy : MonoBehaviour {
	public float	Size		= 8.0f;
	public float	ShrinkRate	= 1.0f;
	public float	Min			= 0.1f;
	public bool		mbWaitingForTrigger;

	// Update is called once per frame
	void Update () {
		if(mbWaitingForTrigger) {
			return;
		}
		Size	-= ShrinkRate * Time.deltaTime;
		if(Size < Min) {
			Destroy(gameObject);
		}
		else {
			gameObject.transform.localScale	= new Vector3(Size, Size, Size);
		}
	}
}
