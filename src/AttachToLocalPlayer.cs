/*
 * Each frame after the game has started, this moves the object to the local player's position,
 * pushed mrForwardMod units along the player's forward direction plus the fixed PosMod offset. It
 * also copies the player's rotation when mbMatchRotation is set.
 */
using UnityEngine;

public class AttachToLocalPlayer : MonoBehaviour {

	public float mrForwardMod = 2f;
	public Vector3 PosMod = Vector3.zero;
	public bool mbMatchRotation = true;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (!WorldScript.instance.HasGameStarted ())
			return;

		transform.position = WorldScript.instance.localPlayerInstance.transform.position;
		transform.position += WorldScript.instance.localPlayerInstance.transform.forward * mrForwardMod;
		transform.position += PosMod;

		if (mbMatchRotation) {
			transform.rotation = WorldScript.instance.localPlayerInstance.transform.rotation;
		}
	}
}
