/*
 * Moves a launched object by hand. Prepare must run first; it records the position and the world
 * origin and sends the object forward. Update then applies gravity in free cells and bounces off
 * other cells until the object settles.
 */
using UnityEngine;

public class PhysicsObjectScript : MonoBehaviour {

	public float mrGravity = -5.0f;
	public float mrFloorOffset = 0.25f;

	private bool mbDoneDust = false;

	private Vector3 mUnityPosition;
	private Vector3 mVel;
	private bool mbOnGround = false;
	private float mrSleepTime;

	/// <summary>
	/// World cube coordinates of the Unity origin; these are added to floored Unity positions to
	/// address cubes.
	/// </summary>
	public long mnOffsetX,mnOffsetY,mnOffsetZ;

	// Use this for initialization
	public void Prepare() {
		mUnityPosition = transform.position;

		mbOnGround = false;

		WorldFrustrum f = WorldScript.instance.mPlayerFrustrum;

		mnOffsetX = f.mOriginX;
		mnOffsetY = f.mOriginY;
		mnOffsetZ = f.mOriginZ;

		mVel = transform.forward * 20.0f;
	}

	// Update is called once per frame
	void Update () {
		Vector3 delta = mVel * Time.deltaTime;
		Vector3 old = mUnityPosition;
		// Probes one unit ahead of the motion. For example, at (2.3, 5.1, 0) moving down it tests
		// y = floor(4.1 - 0.25) = 3, plus the origin.
		Vector3 predictedPosition = mUnityPosition + delta.normalized;

		mUnityPosition += delta;

		long lnx = mnOffsetX + (long)Mathf.Floor(predictedPosition.x);
		long lny = mnOffsetY + (long)Mathf.Floor(predictedPosition.y - mrFloorOffset);
		long lnz = mnOffsetZ + (long)Mathf.Floor(predictedPosition.z);

		ushort cube = WorldScript.instance.GetCube(lnx,lny,lnz);

		bool lbInAir = false;

		if(cube == 1) {
			lbInAir = true;
		}

		if(cube == 62) {
			lbInAir = true;
		}

		if(cube == 0) {
			mVel.y += mrGravity * Time.deltaTime;
			mrSleepTime = 1.0f; // reset sleep
		}
		else if(lbInAir) {
			mVel.y += mrGravity * Time.deltaTime;
			mrSleepTime = 1.0f; // reset sleep
		}
		else {
			// On a blocked cell, y velocity is reversed, all speed drops to a quarter and the move
			// is undone. After a second of unbroken contact the object stops.
			mVel.y = -mVel.y;
			mVel *= 0.25f;
			mUnityPosition = old;

			mrSleepTime -= Time.deltaTime;
			if(mrSleepTime < 0.0f) {
				mbOnGround = true;
				mVel = Vector3.zero;
			}
		}

		if(renderer.isVisible) {
			// Uses last frame's height, so y = 1 gives 135 degrees about z.
			transform.rotation = Quaternion.AngleAxis((0.5f + transform.position.y)*90.0f, Vector3.forward);
		}
		transform.position = mUnityPosition;
	}
}
