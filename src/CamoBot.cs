/*
 * Runs a ground bot that appears near the local player, hides when the player comes close and
 * walks again once they leave. Update places it once, then each frame turns its float position
 * mUnityPos into world coordinates, moves it up or down by the passability of the cubes at and
 * below it and copies it to the transform. Every 12 updates UpdateHide may switch between Hiding
 * and Opening; Opening leads on to LookingForCamo, where it walks and steers loosely toward the
 * player.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CamoBot : MonoBehaviour 
{		
	public List<AudioClip> maSFX;
	
	float mrStateTimer;
	
	private ushort mCamoType = 24;
	
	private eState meState;
	
	public Vector3 mHeightMod = new Vector3(0, 0.5f, 0);
	private long mnX;
	private long mnY;
	private long mnZ;
	
	private Vector3 mUnityPos;
	
	private float mrSpinRate;
	private float mrTrackPlayerXMod;
	private float mrTrackPlayerZMod;	

	private float BehindHideDist = 32.0f;
	private float HideDistance = 48.0f;
	private float FarFeelingSafeDistance = 72.0f;

	private int mnUpdates;
	private bool mbVisible;
	private bool mbInitialised;
	
	private void Spawn(long x, long y, long z)
	{
		mnX = x;
		mnY = y;
		mnZ = z;
	}
	
	private void Start()
	{		
		gameObject.animation["CamoBotOff"].speed = 4;
		gameObject.animation.CrossFade("CamoBotOff");
		SetNewState(eState.Hiding);
		mnUpdates = UnityEngine.Random.Range(0,1000);
		// Int Range excludes its maximum: spin rate is 0.125 to 0.475, the tracking offsets -15 to
		// 14 and each distance shifts by -5 to 4.
		mrSpinRate = UnityEngine.Random.Range(5,20) / 40.0f;
		mrTrackPlayerXMod = UnityEngine.Random.Range(-15,15);
		mrTrackPlayerZMod = UnityEngine.Random.Range(-15,15);
		
		BehindHideDist = BehindHideDist + UnityEngine.Random.Range(-5,5);
		HideDistance = HideDistance + UnityEngine.Random.Range(-5,5);
		FarFeelingSafeDistance = FarFeelingSafeDistance + UnityEngine.Random.Range(-5,5);
	}
	
	private void Update()
	{	
		if (!mbInitialised)
		{						
			if (WorldScript.instance == null) { return; }
			if (WorldScript.instance.localPlayerInstance == null) { return; }
			// Placement waits for a nonzero player forward, since the start point is 4 units along
			// it plus up, with -8 to 7 added on x and z.
			if(WorldScript.instance.localPlayerInstance.mForwards == Vector3.zero) { return; }
			
			Vector3 lStartPos = WorldScript.instance.localPlayerInstance.mPosition + WorldScript.instance.localPlayerInstance.mForwards * 4 + WorldScript.instance.localPlayerInstance.transform.up;
			lStartPos.x += UnityEngine.Random.Range(-8,8);
			lStartPos.z += UnityEngine.Random.Range(-8,8);
			transform.position = lStartPos;			
			
			WorldScript.instance.mPlayerFrustrum.GetCoordsFromUnity(lStartPos, out mnX, out mnY, out mnZ);
			mUnityPos = lStartPos;
			mbInitialised = true;						
			return;
		}
		
		
		mrStateTimer += Time.deltaTime;					
		
		Vector3 lUnityPos = mUnityPos;
		
		WorldScript.instance.mPlayerFrustrum.GetCoordsFromUnity(lUnityPos, out mnX, out mnY, out mnZ);
		int lnRelativeY = (int)(mnY - WorldScript.instance.mPlayerFrustrum.mOriginY);
		
		ushort lCube = WorldScript.instance.GetCube(mnX,mnY,mnZ);
		ushort lCubeBeneath = WorldScript.instance.GetCube(mnX,mnY-1,mnZ);				
		
		bool lbCubeIsPassable = CubeHelper.mabIsCubePassable[lCube];		
		bool lbGroundCubeIsPassable = CubeHelper.mabIsCubePassable[lCubeBeneath];		
		
		float lrVel = 0.0f;
		// A cube value of 0 here or below puts the bot back near the player, just as the first
		// placement does.
		if ((lCube == 0) || (lCubeBeneath == 0))
		{
			Vector3 lStartPos = WorldScript.instance.localPlayerInstance.mPosition + WorldScript.instance.localPlayerInstance.mForwards * 4 + WorldScript.instance.localPlayerInstance.transform.up;
			lStartPos.x += UnityEngine.Random.Range(-8,8);
			lStartPos.z += UnityEngine.Random.Range(-8,8);
			transform.position = lStartPos;	
			mUnityPos = lStartPos;
		}
		
		// Per-frame vertical step: passable over passable falls 0.1, solid over solid rises 0.1,
		// solid over passable rises 0.05, passable over solid holds.
		if (lbCubeIsPassable && lbGroundCubeIsPassable) { lrVel -= 0.1f; }
		if ((!lbCubeIsPassable) && (!lbGroundCubeIsPassable)) { lrVel += 0.05f; }		
		if ((!lbCubeIsPassable)) { lrVel += 0.05f; }		
		
		
		if ( (lbCubeIsPassable) && (!lbGroundCubeIsPassable))
		{						
			// On solid ground the fractional y decays at 10 per second; while hiding, x and z ease
			// toward a value ending in .5, so 3.3 drifts to 2.5 and 3.6 to 3.5.
			float lrResidual = mUnityPos.y - (int)mUnityPos.y;
			
			if (lrResidual > 0.01f)
			{
				mUnityPos.y -= (lrResidual * Time.deltaTime * 10);
			}
			
			if (meState == eState.Hiding)
			{
				lrResidual = (mUnityPos.x+0.5f) - (int)(mUnityPos.x+ 0.5f);
				mUnityPos.x -= (lrResidual * Time.deltaTime * 10);
				
				lrResidual = (mUnityPos.z+0.5f) - (int)(mUnityPos.z+ 0.5f);
				mUnityPos.z -= (lrResidual * Time.deltaTime * 10);
			}
		}
		
		mUnityPos.y += lrVel;
		transform.position = mUnityPos + mHeightMod;		
		
		mnUpdates ++;
		
		Vector3 lRelQuat = WorldScript.instance.localPlayerInstance.mPosition - this.transform.position;						
		// Player forward dotted with the vector to the player is positive when the bot is behind
		// the player; between HideDistance and FarFeelingSafeDistance nothing is decided.
		if ((mnUpdates % 12) == 0)
		{
			float lrDot = Vector3.Dot(WorldScript.instance.localPlayerInstance.mForwards, lRelQuat);
			float lrDistToPlayer = lRelQuat.magnitude;		
			
			if (lrDistToPlayer < HideDistance || lrDistToPlayer > FarFeelingSafeDistance)
			{
				UpdateHide(lrDistToPlayer, lrDot);
			}
		}						
		
		if (meState == eState.Hiding)
		{
			if (mrStateTimer < 5)
			{
				Vector3 mForw = transform.forward;
				mForw.z *= 0.75f;
				transform.forward = mForw;
			}
		}
		
		if (meState == eState.Opening)
		{
			if (mrStateTimer >= 2)
			{
				{
					if (lCubeBeneath != mCamoType)
					{
						SetNewState(eState.LookingForCamo);
					}
					else
					{
						SetNewState(eState.LookingForCamo);
					}
				}
			}		
		}
		
		if (meState == eState.LookingForCamo)
		{
			
			// Speed ramps with time in the state up to 3 units per second; the walk animation
			// speed follows it only while ramping.
			float lrMoveSpeed = mrStateTimer;
			if (lrMoveSpeed > 3.0f)
			{
				lrMoveSpeed = 3;
			}
			else
			{
				gameObject.animation["CamoBotWalk"].speed = lrMoveSpeed / 3;
			}
			
			Vector3 mForw = transform.forward;
			Vector3 lHorzForward = mForw;
			lHorzForward.y = 0;
			
			mUnityPos += lHorzForward * lrMoveSpeed * Time.deltaTime;
			
			float lrYdiff = (lrVel * 10 - mForw.y)/(5.0f *5.0f);
			mForw.y += lrYdiff;
			transform.forward = mForw;		
			
			// Beyond 16 units the facing is pulled toward the player's position plus this bot's
			// fixed offset, at mrSpinRate per second.
			if (lRelQuat.sqrMagnitude > (16 * 16))
			{
				Vector3 lMixInPlayerTrav = (WorldScript.instance.localPlayerInstance.mPosition + new Vector3(mrTrackPlayerXMod,0,mrTrackPlayerZMod)) - transform.position;
				transform.forward += (lMixInPlayerTrav - transform.forward) * Time.deltaTime * mrSpinRate;
			}
			
		}
	}
	
	private void UpdateHide(float lrDistToPlayer, float lrDot)
	{
		// The hide radius is BehindHideDist when the bot is behind the player and HideDistance
		// when in front; a dot of exactly 0 does not hide.
		bool lbHide = false;
		
		if (lrDot > 0)
		{
			if (lrDistToPlayer < BehindHideDist)
			{
				lbHide = true;
			}
		}
		else if (lrDot < 0)
		{
			if (lrDistToPlayer < HideDistance)
			{
				lbHide = true;
			}		
		}
		
		if (lbHide)
		{							
			// mbVisible is set on hiding and cleared on opening, so each switch fires once; as it
			// starts false, nothing opens until the bot has first hidden here, after at least 0.2
			// s in its state.
			if (!mbVisible && (mrStateTimer > 0.2f))
			{
				//Hide
				Vector3 lForw = transform.forward;			
				lForw.y = 0;
				transform.forward = lForw;
				SetNewState(eState.Hiding);
				mbVisible = true;
				
			}
			else
			{
			}
		}
		else
		{
			if (mbVisible)
			{
				SetNewState(eState.Opening);
				mbVisible = false;
			}
			else
			{
				
			}
		}
	}	
	
	/// <summary>
	/// Resets the state timer even when the state is unchanged; only a real change logs,
	/// cross-fades the animation and plays maSFX entry 0 or 7, so the list needs eight clips.
	/// </summary>
	private void SetNewState(eState leNewState)
	{
		mrStateTimer = 0;
		if (meState != leNewState)
		{
			Debug.Log("Camo setting state from [" +meState.ToString() + "]["+leNewState.ToString()+"]");
			
			meState = leNewState;
			
			if (meState == eState.Opening)
			{
				gameObject.animation.CrossFade("CamoBotOn", 0.1f, PlayMode.StopAll);								
				gameObject.audio.PlayOneShot(maSFX[0]);				
			}
			
			if (meState == eState.Hiding)
			{
				gameObject.animation.CrossFade("CamoBotOff", 0.1f, PlayMode.StopAll);
				gameObject.audio.PlayOneShot(maSFX[7]);
			}
			
			if (meState == eState.LookingForCamo)
			{
				gameObject.animation.CrossFade("CamoBotWalk", 1.0f, PlayMode.StopAll);
			}		
		}		
	}
	
	public enum eState
	{
		Hiding,
		Opening,
		LookingForCamo,
		Attacking,
		Running
	};
}
