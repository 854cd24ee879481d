/*
 * Plays a random dirt footstep clip each time the transform travels mrFootDistance while the owner
 * is grounded with gravity on, measuring travel from the change in position between frames and
 * keeping mSource at the transform's pose.
 */
using UnityEngine;

public class PlayerAudio : MonoBehaviour
{
	public AudioSource mSource = null;

	public AudioClip[] maDirtFootsteps;
	
	public float mrFootDistance = 0.5f;
	float mrDistanceUntilNextStep;
	
	Vector3 mOldPos;

	public LocalPlayerScript Owner;


	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		Vector3 pos = transform.position;

		Vector3 delta = mOldPos - pos;
		float length = delta.magnitude;
		
		if (length > 1) // If moved further than 1 in a frame
		{
			length = 1;
		}
		
		if (Owner.mbGrounded && Owner.mbGravity)
		{
			mrDistanceUntilNextStep -= length;
			
			if (mrDistanceUntilNextStep < 0)
			{
				mrDistanceUntilNextStep += mrFootDistance;
				
				this.PlayFootSFX();
			}
		}
		else
		{
			// Held below zero while airborne, so the first grounded frame plays a step at once:
			// -0.1 minus any travel is negative.
			mrDistanceUntilNextStep = -0.1f;
		}
		
		mOldPos = pos;

		mSource.transform.position = pos;
		mSource.transform.rotation = gameObject.transform.rotation;
	}

	void PlayFootSFX()
	{
		int lIndex = UnityEngine.Random.Range(0, maDirtFootsteps.Length);
		
		AudioSource lSource = mSource;

		lSource.PlayOneShot(maDirtFootsteps[lIndex]);
	}
}
