/*
 * Flies a bot in loose arcs around the local player, or destroys it at quality level 3 or lower.
 * Configure waits for the world and player, then picks a random target point near the player.
 * Update eases velocity toward a decaying target velocity, probes the cube below the hover height
 * to push off ground, and after 15 s of flight at low speed lands for 5 s before picking a new
 * target.
 */
using UnityEngine;

public class GenericBotMeander : MonoBehaviour
{
	public long mnOffsetX;
	public long mnOffsetY;
	public long mnOffsetZ;
	public Vector3 mUnityPosition;	
	public Vector3 mVel;
	public Vector3 mTargetVel;
	public float mrHoverHeight = 2.5f;
	private float mrCruiseHoverHeight;
	
	private Vector3 mTargetCentre;
	
	private GameObject mTarget;
	
	private bool mbConfigured;
	
	private Vector3 mIdealForwards;
	
	private int mnUpdates;
	
	private float mrFlightTimer;
	public bool mbOnGround;
	public string Info = "";
	
	bool mbIntersectingGround;
	
	bool mbLanding;
	float mrLandtimer;
	
	float lrNameScale = 4;
	
	// Use this for initialization
	void Start () 
	{
		mbConfigured = false;
		mrCruiseHoverHeight = mrHoverHeight;
	}
	
	void Configure ()
	{	
		if (mbConfigured)
		{
			return;
		}
		
		if (WorldScript.instance == null)
		{	
			return;
		}
		
		if (WorldScript.instance.mPlayerFrustrum == null)
		{
			return;
		}
		
		if (WorldScript.instance.localPlayerInstance == null) 
		{
			return;
		}
		
		WorldFrustrum mFrust = WorldScript.instance.mPlayerFrustrum;
		mnOffsetX = mFrust.mOriginX;
		mnOffsetY = mFrust.mOriginY;
		mnOffsetZ = mFrust.mOriginZ;
		
		mUnityPosition = transform.position;	
		
		mTarget = WorldScript.instance.localPlayerInstance.gameObject;
		if (mTarget == null)
		{
			Debug.Log("Couldn't find player?!");
			return;
		}
		
		SetRandomHeading();
		
		mbConfigured = true;
	}
	
	void SetRandomHeading()
	{
		mTargetCentre = mTarget.transform.position;
		// Int Range excludes its maximum: the point lies -10 to 9.9 units off the player on x and
		// z and 0.1 to 9.9 above it, and the whole offset becomes the target velocity.
		mTargetCentre.x += (UnityEngine.Random.Range(-100,100)/10.0f);
		mTargetCentre.z += (UnityEngine.Random.Range(-100,100)/10.0f);
		mTargetCentre.y += (UnityEngine.Random.Range(1,100)/10.0f);
		mTargetVel = mTargetCentre - mUnityPosition;
		
		mIdealForwards = mTargetVel;
		mIdealForwards.Normalize();
		
		mrFlightTimer = 0;
	}
	
	void Update()
	{
		if (!mbConfigured)
		{
			Configure();
			return;
		}		
		
		if (QualitySettings.GetQualityLevel() <= 3)
		{
			UnityEngine.Object.Destroy(this.gameObject); 
			return;
		}
		
		mnUpdates ++;
		
		// Taken before velocity changes, so this frame moves by last frame's velocity.
		Vector3 lShift = mVel * Time.deltaTime;
		
		mTargetVel *= 0.99f;
		
		// Target velocity loses 1% per frame and sinks by 1 per second until its y reaches -0.75.
		if (mTargetVel.y > -0.75f)
		{
			mTargetVel.y -= Time.deltaTime;
		}
		
		Vector3 lDirVel = mVel;
		lDirVel.y /= 2;
				
		mrFlightTimer += Time.deltaTime;
		if (mrFlightTimer > 15)
		{
			if (mVel.sqrMagnitude < 1)
			{
				mbLanding = true;
			}
		}
		
		if (mbLanding)
		{			
			if (!mbIntersectingGround)
			{
				mVel.y -= Time.deltaTime *1.0f;
			}
			else
			{
				mVel.y *= 0.5f;
			}
			mVel.x *= 0.9f;
			mVel.z *= 0.9f;
			mrHoverHeight = 0;
			
			// mrLandtimer grows only on frames where the probe finds ground, so this needs 5 s of
			// ground contact.
			if (mrLandtimer > 5)
			{
				{
					mrLandtimer = 0;
					mrHoverHeight = mrCruiseHoverHeight;
					SetRandomHeading();
					mbLanding = false;					
				}
			}
		}
		else
		{				
			if (lDirVel != Vector3.zero)
			{
				transform.forward = lDirVel;
			}
		}
		
		Vector3 lDiff = mTargetVel - mVel;		
		mVel += lDiff * Time.deltaTime * 0.1f;
		
		mUnityPosition += lShift;

		long lnWorldX = mnOffsetX + (long)mUnityPosition.x;
		// Probes below the hover height: y 10.2 with hover 2.5 checks cube 7 plus origin; landing
		// sets hover to 0, so the probe sits just under the bot.
		long lnWorldY = mnOffsetY + (long)(mUnityPosition.y - 0.5f - mrHoverHeight);
		long lnWorldZ = mnOffsetZ + (long)mUnityPosition.z;
		ushort lCube = WorldScript.instance.GetCube(lnWorldX, lnWorldY, lnWorldZ);
		
		bool lbIntersect = false;
		if (lCube == 1) { lbIntersect = true; }
		if (lCube == 62) { lbIntersect = true; }
		
		// Values 0, 1 and 62 count as no ground; any other cube stops falling and pushes both
		// velocities up, or during landing adds to the land timer.
		if (lCube == 0)
		{
			
			mbIntersectingGround = false;
		}
		else if (lbIntersect)
		{
			mbIntersectingGround = false;
		}
		else
		{
			if (mbLanding)
			{
				mrLandtimer += Time.deltaTime;
				mbIntersectingGround = true;
			}
			else
			{
				if (mVel.y < 0)
				{
					mVel.y = 0;
				}
				
				mVel.y += Time.deltaTime * 1.0f;
				mTargetVel.y += Time.deltaTime * 1.0f;
				
				mbIntersectingGround =true;
			}
		}
		
		transform.position = mUnityPosition;
	}
	
	public void xOnGUI()
	{		
		// Info is rebuilt even without a camera; the label is 8 px wide per character.
		Info = string.Empty;
		
		if (mbLanding)
		{
			Info += "Landing ";
		}
		if (mbIntersectingGround)
		{
			Info += "Intersect ";
		}
		if (mrLandtimer > 0)
		{
			Info += mrLandtimer.ToString("F2");
		}
		
		if (Camera.current == null) { return; }
		
		
		
		Vector3 lPos = this.gameObject.transform.position;
		
		Vector3 lBoxPos = Camera.current.WorldToScreenPoint(lPos);
		if (lBoxPos.z < 0) { return; }
		lBoxPos.y = Camera.current.GetScreenHeight() - lBoxPos.y;							
		
		string lName = Info;
		float lrDist = lName.Length;
		
		lrDist *= lrNameScale;
		
		GUI.Box(new Rect(lBoxPos.x - lrDist, lBoxPos.y - 24, lrDist * 2, 24), lName);		
	}
}
