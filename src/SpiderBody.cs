/*
 * Drives a legged walker's body from its child SpiderFoot components. Once the local player
 * exists, each frame it averages the first eight feet's heights to set a target ride height, reins
 * in feet that stray, and eases the body toward that height. It moves the body along the head's
 * forward axis while speed lasts, and drops body and feet together when no foot is grounded or
 * planted. Every 60 frames it refreshes the player distance and tells the grounded foot with the
 * largest error to step.
 */
using UnityEngine;

public class SpiderBody : MonoBehaviour
{
	public Vector3 mPos;
	public float mrRideHeight;
	public GameObject SpiderBotHead;
	public SpiderAudio mAudio;
	SpiderFoot[] maFeet;

	public float mrSpeed;

	bool mbFalling;
	float mrFallingVel;

	int mnUpdates;
	bool mbPlayerSpawned;
	
	float mrPeakError;
	float mrDistToPlayer;
	void Start()
	{
		maFeet = (SpiderFoot[])gameObject.GetComponentsInChildren<SpiderFoot>();
		mAudio = gameObject.GetComponentInChildren<SpiderAudio>();
		Debug.Log("Spider has " + maFeet.Length + " feet!");

		for(int i = 0; i < maFeet.Length; i ++)
		{
	
		maFeet[i].mBody = this;
		}
		SpiderBotHead = transform.Search("SpiderBotHead").gameObject;
		mPos = transform.position;
	}


    void Update()
    {
		// The first frame that finds both the world and the local player only sets the flag; the
		// simulation starts on the next frame.
		if(!mbPlayerSpawned)
		{
			if(WorldScript.instance == null)
			{
				return;
			}
			if(WorldScript.instance.localPlayerInstance == null)
			{
				return;
			}
			mbPlayerSpawned = true;
			return;
		}

		mnUpdates ++;
		float lrAverageHeight = 0;
		// Exactly eight feet are read, so at least eight SpiderFoot children are required.
		for(int i = 0; i < 8; i++)
		{
			lrAverageHeight += maFeet[i].mPos.y;
		}
		lrAverageHeight /= 8;

		lrAverageHeight += mrRideHeight;

		lrAverageHeight += mrSpeed;

		for(int i = 0; i < 8; i++)
		{
		float lrHeightDiff = (maFeet[i].mPos.y - mPos.y);

			if(lrHeightDiff < -8)
				maFeet[i].mPos.y += 1;
			if(lrHeightDiff > 8)
				maFeet[i].mPos.y -= 1;

			if(maFeet[i].mrCurrentError > 16)
			{
				maFeet[i].mPos = maFeet[i].mCurrentIdealPos;
			}
		}

		// Eases toward the target at 0.5 units per second instead of snapping to it.
		if(mPos.y < lrAverageHeight)
			mPos.y += Time.deltaTime * 0.5f;
		if(mPos.y > lrAverageHeight)
			mPos.y -= Time.deltaTime * 0.5f;

		if(Input.GetKey(KeyCode.N))
			mrSpeed = 1;

		// Speed stays 1 while the player is over 32 units away; otherwise it decays by 0.9 each
		// frame. After N sets it to 1, it is already 0.9 that frame, and movement lasts 21 frames,
		// ending when 0.9^22 ≈ 0.098 falls below 0.1. The distance is 0 until the first 60-frame
		// refresh.
		if(mrDistToPlayer > 32)
			mrSpeed = 1;
		else
			mrSpeed *= 0.9f;

		if(mrSpeed > 0.1f)
			mPos += SpiderBotHead.transform.forward * Time.deltaTime * mrSpeed;

		mbFalling = true;
		for(int i = 0; i < 8; i++)
			if((maFeet[i].mbGrounded) || maFeet[i].mbPlanted)
				mbFalling = false;

		if(mbFalling)
		{
			// Fall speed grows by one unit per second for every second without support.
			mrFallingVel += Time.deltaTime;
			mPos.y -= mrFallingVel * Time.deltaTime;

			for(int i = 0; i < 8; i ++)
			{
				maFeet[i].mPos.y -= mrFallingVel * Time.deltaTime;
			}
		}
		else
			mrFallingVel = 0.0f;
	
		transform.position = mPos;
			
		
		if(mnUpdates % 60 == 0)
		{
			mrPeakError = 0;
			mrDistToPlayer = (transform.position - WorldScript.instance.localPlayerInstance.mPosition).magnitude;
			int lnBestIndex = GetHighestError();
			if(lnBestIndex != -1)
			{
				maFeet[lnBestIndex].MoveToIdealPos();
			}
		}
    }




	/// <summary>
	/// Returns the index of the grounded foot whose error exceeds 2 by the most, or -1 if none
	/// does. mrPeakError takes that error only when such a foot is found.
	/// </summary>
	int GetHighestError()
	{
		int lnBestIndex = -1;
		float lrBestError = 2.0f;
		for(int i = 0; i < 8; i++)
		{
			if(maFeet[i].mbGrounded)
			if(maFeet[i].mrCurrentError > lrBestError)
			{
				lrBestError = maFeet[i].mrCurrentError;
				lnBestIndex = i;
			}
		}

		if(lrBestError > 2.0f)
		{
			mrPeakError = lrBestError;
		}
		return lnBestIndex;
	}
}
