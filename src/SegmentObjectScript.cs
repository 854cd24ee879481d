/*
 * Slides a segment's mesh into place when the local player comes within draw distance, and sinks
 * it out of view when the player leaves. Update waits until the world and local player exist.
 * Every 60th frame it measures horizontal distance to the player, and each frame it eases the
 * vertical offset YMod toward zero or grows it until the renderer is hidden. With frame-rate
 * auto-balancing off, the mesh snaps to its rest position and shows.
 */
using System;
using UnityEngine;

//Single script for each segment
public class SegmentObjectScript : MonoBehaviour 
{
	void Awake()
	{
		meshRenderer=gameObject.AddComponent<MeshRenderer>();
		meshFilter=gameObject.AddComponent<MeshFilter>();
		gameObject.isStatic=true;
		inUse = false;
		// A random start spreads the 60-frame distance checks across segments, so they do not all
		// run on the same frame.
		mnUpdates = UnityEngine.Random.Range(0, 999);
		mLocalPos = transform.position;
		mType = ContentType.Terrain;
		YMod = 256f;
		gameObject.renderer.enabled = false;
		if(PersistentSettings.AutoBalanceFrameRate == false)
		{
			YMod = 0.1f;
		}
	}

	public enum ContentType
	{
		Terrain,
		Custom,
		Transparent,
	}

	public SegmentRendererLayerType layerType;
	public bool inUse;
	[HideInInspector]
	public Renderer meshRenderer;
	[HideInInspector]
	public MeshFilter meshFilter;
	[HideInInspector]
	public MeshCollider meshCollider;
	[HideInInspector]
	public int mnVerts;
	[HideInInspector]
	public int mnTris;
	public ContentType mType;

	private Vector3 mLocalPos;
	
	private int mnUpdates;
	private float YMod;
	private float mrFallRate;
	private bool mbInRange;
	private float mrDist;

	void Update() 
	{
		if(!mbWorldPrepared)
		{
			if(WorldScript.instance == null)
				return;
			if(WorldScript.instance.localPlayerInstance == null)
				return;
			mbWorldPrepared = true;
		}
		mnUpdates++;
		if(PersistentSettings.AutoBalanceFrameRate == false)
		{
			if(YMod != 0f)
			{
				YMod = 0;
				transform.position = mLocalPos - new Vector3(0, YMod, 0);
				gameObject.renderer.enabled = true;
			}
			return;
		}
		if(YMod != 0 && gameObject.renderer.enabled == true)
			transform.position = mLocalPos - new Vector3(0, YMod, 0);
		if(mbInRange)
		{
			if(YMod != 0)
			{
				// Geometric decay: from 256, one frame leaves about 231.7, and near segments,
				// screenshot mode and custom content shrink it faster.
				YMod *= 0.905f;
				if(mrDist < 16f)
				{
					YMod *= 0.5f;
				}
				if(CamDetail.mbPrepareForScreenshot)
				{
					YMod *= 0.125f;
				}
				if(mType == ContentType.Custom)
				{
					YMod *= 0.75f;
				}
				if(YMod < 0.1f && YMod > -0.1f && YMod != 0)
				{
					YMod = 0;
					transform.position = mLocalPos;
				}
			}
		}
		else
		{
			// Out of range, the fall speed grows every frame; below 5 FPS it jumps to 64, so the
			// offset passes the hide threshold almost at once.
			if(CamDetail.FPS < 5)
			{
				mrFallRate = 64;
			}
			if(CamDetail.mbFrameRateLow)
				mrFallRate += 0.1f;
			mrFallRate += Time.deltaTime;
			YMod += mrFallRate;
			if(YMod > 64)
			{
				gameObject.renderer.enabled = false;
			}
		}
		if(mnUpdates % 60 == 0 || CamDetail.mbPrepareForScreenshot)
		{	
			// Measured from a point 8 units in on x and z from the segment origin, with height
			// split off into extraY.
			Vector3 questDir = WorldScript.instance.localPlayerInstance.transform.position - (mLocalPos+new Vector3(8f,0,8f));
			float extraY = questDir.y;
			questDir.y = 0;
			float dist = questDir.magnitude;
			if(mType == ContentType.Custom)
			{
				float rngFix = 64;
				if(CamDetail.SegmentDrawDistance < rngFix)
					rngFix = CamDetail.SegmentDrawDistance;
				if(dist > rngFix)
					dist = 9999;
			}
			if(dist < CamDetail.SegmentDrawDistance)
			{
				if(!mbInRange)
				{
					// If the player is above, the mesh starts 256 below its rest position; if not,
					// it starts 256 above, so it slides in from the side away from the player.
					if(extraY > 0)
					{
						YMod = 256;
					}
					else
					{
						YMod = -256;
					}
					transform.position = mLocalPos - new Vector3(0,YMod,0);
					gameObject.renderer.enabled = true;
				}
				mbInRange=true;
				mrDist = dist;
			}
			else
			{
				if(mbInRange)
					mrFallRate = 0;
				mbInRange=false;
			}
		}
	}

	private bool mbWorldPrepared = false;
}
