/*
 * One leg of the walker; it moves its own position and the transform that follows it. On its first
 * update after the world and player frustum exist, it records its horizontal direction and
 * distance from the body, which define its rest point. In the planted state it samples two stacked
 * cubes to sink through open space, rise out of solid blocks, or register a landing, then measures
 * how far it is from its ideal point. SpiderBody reads that error and calls MoveToIdealPos, which
 * starts a one-second swing toward the ideal point before the foot counts as planted again.
 */
using UnityEngine;
using System;

public class SpiderFoot : MonoBehaviour
{
	float mrBaseMod = 0.5f;
	float MinRelHeight =  -8;
	float RestHeight = -5;
	public bool mbPlanted, mbGrounded;
	public Vector3 mPos;
	long mPosX, mPosY, mPosZ;
	public SpiderBody mBody;
	Vector2 mVecToBody;
	float mrRelativeHeight;
	float mrRestDist;
	public eState meState;
	bool mbInitialised;
	Vector2 mRestPos;
	string mDebugStr = string.Empty;
	string mFootType, mUnderType;
	public float mrCurrentError;
	Vector3 mLandPos;
	float mrStateTimer;
	public Vector3 mCurrentIdealPos;
	public enum eState
	{
		ePlanted,
		eLookingForNewPlant,
		eMovingFoot
	}
	void Awake()
	{
		mPos = transform.position;
	}
	
	
	void Update()
	{
		if(WorldScript.instance == null)
			return;

		if(WorldScript.instance.mPlayerFrustrum == null)
			{
				return;
			}
	
		
		if(!mbInitialised)
		{

			float lX = this.transform.position.x - mBody.transform.position.x;
			float lZ = this.transform.position.z - mBody.transform.position.z;

			// Uses the horizontal offset only; an offset of (3, 4) gives a rest distance of 5 and
			// a unit direction of (0.6, 0.8).
			mVecToBody = new Vector2(lX, lZ);
			mrRestDist = mVecToBody.magnitude;

			mVecToBody.Normalize();

			Debug.Log("Foot's vector to Body centre is " + mVecToBody.ToString("F2"));
			mbInitialised = true;

			
		}

		//----------------------
		// update

		mrStateTimer += Time.deltaTime;

		mrRelativeHeight = mPos.y - mBody.mPos.y;

		if(meState == eState.ePlanted)
		{
		// Samples the cube half a unit above the foot's position and, below, the cube one lower
		// than that.
		WorldScript.instance.mPlayerFrustrum.GetCoordsFromUnity (mPos + new Vector3(0,mrBaseMod,0), out mPosX, out mPosY, out mPosZ);
		
			// Negative cube coordinates end the update early, leaving both the state and the
			// transform unchanged this frame.
			if(mPosX < 0)
			{
				Debug.Log(mPosX);
				Debug.Log("Spider is in bonkers position?");
				return;
			}
			if(mPosY < 0)
			{
				Debug.Log(mPosY);
				
				Debug.Log("Spider is in bonkers position?");
				return;
			}
			if(mPosZ < 0)
			{
				Debug.Log(mPosZ);
				
				Debug.Log("Spider is in bonkers position?");
				return;
			}

			ushort lusThisCube = WorldScript.instance.GetCube(mPosX,mPosY, mPosZ);
			
			ushort lusThisCubeUnder = WorldScript.instance.GetCube(mPosX,mPosY - 1,mPosZ);

			// Over an air cube the foot jumps straight to its rest point 5 units below the body,
			// and returns before the error is computed.
			if(lusThisCube == (ushort) eCubeTypes.Air)
			{
				float lX = mBody.mPos.x + (mVecToBody.x * mrRestDist);
				float lZ = mBody.mPos.z + (mVecToBody.y * mrRestDist);
				float lY = mBody.mPos.y + RestHeight;
				Vector3 lV = new Vector3(lX, lY, lZ);
				mPos = lV;
				return;
			}

			if(TerrainData.mEntries[lusThisCube] != null)
				mFootType = TerrainData.mEntries[lusThisCube].Name;


			if(TerrainData.mEntries[lusThisCubeUnder] != null)
				mUnderType = TerrainData.mEntries[lusThisCubeUnder].Name;


			bool lbThisOccupies = CubeHelper.IsTypeConsideredPassable(lusThisCube);
			bool lbThisUnderOccupies = CubeHelper.IsTypeConsideredPassable(lusThisCubeUnder);

			// Open space above open space means the foot sinks at 2 units per second and is not
			// grounded.
			if((lbThisOccupies == true) && (lbThisUnderOccupies == true))
			{
				mPos.y -= Time.deltaTime * 2;
				mbGrounded = false;
				mDebugStr = "In Air";
			}

			// Solid above solid means the foot is buried, so it rises at 5 units per second.
			if((lbThisOccupies == false) && (lbThisUnderOccupies == false))
			{
				mPos.y += Time.deltaTime * 5;
				mbGrounded = false;
				mDebugStr = "Embedded";
			}

			// Open above solid is a landing, and the footstep sound plays only on the frame the
			// foot becomes grounded. Solid above open matches no branch and leaves the flags as
			// they were.
			if((lbThisOccupies == true) && (lbThisUnderOccupies == false))
			{
				if(!mbGrounded)
				{
					mBody.mAudio.FootFall(mPos);
				}
				mbGrounded = true;
				mbPlanted = true;
				mDebugStr = "Planted";
			}
		
		
			// A foot more than 8 units below the body is pulled up at 5 units per second.
			if(mrRelativeHeight < MinRelHeight)
			{
				
				mPos.y += Time.deltaTime * 5;
				
			}
			CalcIdealPos();

			// The error is the horizontal Manhattan distance to the ideal point: ideal x 10, z 4
			// against a foot at x 7, z 6 gives 3 + 2 = 5.
			float lrError = 0;
			lrError += Mathf.Abs(mCurrentIdealPos.x - mPos.x);
			lrError += Mathf.Abs(mCurrentIdealPos.z - mPos.z);

			mrCurrentError = lrError;
	
		}

		if(meState == eState.eMovingFoot)
		{
			Debug.DrawLine(mPos, mLandPos, Color.red);
			Vector3 lError = mLandPos - mPos;

			// Each frame closes 1.5 times deltaTime of the remaining gap while also lifting 5
			// units per second. After one second the foot returns to planted whether or not it has
			// arrived.
			mPos += lError * Time.deltaTime * 1.5f;
			mPos.y += Time.deltaTime * 5;

			if(mrStateTimer > 1.0f)
			{
				meState = eState.ePlanted;
				mrStateTimer = 0.0f;
			}
		}

	


		transform.position = mPos;
	}

	/// <summary>
	/// Captures the current ideal point as the landing target and needs a scene object named
	/// "DebugParticles" with a particle system. Zeroing the error keeps SpiderBody from picking
	/// this foot again until the planted state measures it anew.
	/// </summary>
	public void MoveToIdealPos()
	{
		mLandPos = mCurrentIdealPos;
		meState = eState.eMovingFoot;

		GameObject.Find("DebugParticles").particleSystem.transform.position = mLandPos;
		GameObject.Find("DebugParticles").particleSystem.Emit(1);

		mrStateTimer = 0;
		mrCurrentError = 0;
		mbPlanted = false;
	}

	void CalcIdealPos()
	{
		float lX = mBody.mPos.x + (mVecToBody.x * mrRestDist);
		float lZ = mBody.mPos.z + (mVecToBody.y * mrRestDist);
		float lY = mBody.mPos.y + RestHeight;
		
		Vector3 lV = new Vector3(lX, lY, lZ);

		// Leads the rest point along the head's forward axis by six times the body speed, so at
		// speed 1 the foot aims 6 units ahead.
		lV += mBody.SpiderBotHead.transform.forward * (mBody.mrSpeed * 6);

		mCurrentIdealPos = lV;

		Debug.DrawLine(mPos, mCurrentIdealPos, Color.green);
		Debug.DrawLine(mCurrentIdealPos, mCurrentIdealPos + new Vector3(0,4,0), Color.cyan);
	}

	void xOnGUI()
	{
		float widthMod = 4f;
		if (Camera.main == null)
			{
				return;}
		Vector3 worldPos = transform.position;
		Vector3 camPos = Camera.main.WorldToScreenPoint(worldPos);
		if (camPos.z < 0)
			{
				return;}
		camPos.y = Camera.current.GetScreenHeight() - camPos.y;

		string debugEntry = mDebugStr;

		float widthOffset = debugEntry.Length;
		widthOffset *= widthMod;
		
		GUI.Box(new Rect(camPos.x - widthOffset,camPos.y - 24,widthOffset * 2,24),debugEntry);
		GUI.Box(new Rect(camPos.x - widthOffset,camPos.y,widthOffset * 2,24),mFootType);
		GUI.Box(new Rect(camPos.x - widthOffset,camPos.y + 24,widthOffset * 2,24),mUnderType);
	}
}
