using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Meteor that flies in a straight line toward mGroundZero and, on touching a solid block, carves a
/// sphere of empty space out of the world.
/// </summary>
public class MeteorScript : MonoBehaviour {
	public Vector3 mGroundZero;

	public long mnOffsetX;
	public long mnOffsetY;
	public long mnOffsetZ;

	public Vector3 mUnityPosition;
	public Vector3 mVel;
	public bool mbOnGround;
	public Vector3 mVTT;

	static ParticleSystem MeteorImpactDustParticles;
	public AudioClip ImpactSFX;

	static Light MeteorImpactLight;

	bool mbDestroyed;
	bool mbConfigured;

	int mImpactScale = 16;

	void Start()
	{
		//Cache
		MeteorImpactDustParticles = GameObject.Find("MeteorImpactDust").particleSystem;

		if(MeteorImpactLight == null)
		{
			MeteorImpactLight = GameObject.Find("MeteorImpactLight").light;
			if(QualitySettings.GetQualityLevel() <= 4)
			{
				MeteorImpactLight.shadows = LightShadows.None;
			}
		}


	}

	void Update()
	{
		// A zero ground-zero means no target has been set yet, so the meteor stays idle.
		if(mGroundZero == Vector3.zero)
		{
			return;
		}
		if(mbDestroyed)
		{
			return;
		}
		if(!mbConfigured)
		{
			// Configuration needs the world and player frustrum, which may not exist yet, so this
			// retries every frame and movement starts the frame after it succeeds.
			Configure();
			return;
		}

		// Compounds every frame, so speed grows with frame rate rather than time; at 60 fps speed
		// roughly doubles in about 1.2 seconds.
		mVel *=  1.01f; //Accelerate!?

		mUnityPosition += mVel * Time.deltaTime;
		transform.position = mUnityPosition;
		
		// Unity position is relative to the frustrum origin, so the origin is added back to get
		// world block coordinates.
		long lnX = mnOffsetX + (long)mUnityPosition.x;
		long lnY = mnOffsetY + (long)(mUnityPosition.y-0.5f); //Push up a little, since we use the centre here for impact, and we'd otherwise pass through the 2nd layer
		long lnZ = mnOffsetZ + (long)mUnityPosition.z;
		
		ushort lType = WorldScript.instance.GetCube(lnX,lnY,lnZ);
		
		//IsCube is done because the grass is quite random.
		bool lbIsNotCube = false;
		// Only space, bedrock and invalid let the meteor keep flying; any other type counts as a
		// hit.
		if(lType==TerrainDataEntry.SPACE) lbIsNotCube = true;
		if(lType==TerrainDataEntry.BEDROCK) lbIsNotCube = true;
		if(lType==TerrainDataEntry.INVALID) lbIsNotCube = true;
		

		if(lbIsNotCube == false)
		{
			Debug.Log("Meteor hit : "+lType);
			Explode();

			// The object is kept for 15 seconds so the impact sound can finish; mbDestroyed stops
			// further updates meanwhile.
			Destroy(gameObject,15f);
			mbDestroyed = true;
			// The impact light is shared by all meteors, so a later impact moves it away from an
			// earlier one.
			MeteorImpactLight.intensity = 8f;
			MeteorImpactLight.transform.position = mUnityPosition;
			MeteorImpactLight.enabled = true;
									
			MeshRenderer[] lRenderers = GetComponentsInChildren<MeshRenderer>();			
			foreach(MeshRenderer lRenderer in lRenderers)
			{
				lRenderer.enabled = false;
			}

			GetComponent<AudioSource>().Stop();
			GetComponent<AudioSource>().loop = false;
			GetComponent<AudioSource>().clip = ImpactSFX;
			GetComponent<AudioSource>().Play();
		}
	}


	//Need to do this late because the world is not guaranteed to be there when we start,
	//so we need to wait until the world is live
	void Configure()
	{
		if(mbConfigured)
		{
			return;
		}
		if(WorldScript.instance == null)
		{
			return;
		}
		if(WorldScript.instance.mPlayerFrustrum == null)
		{
			return;
		}

		GetComponent<AudioSource>().Play();

		WorldFrustrum lFrustrum = WorldScript.instance.mPlayerFrustrum;
		// The frustrum origin is captured once here; if the frustrum shifts later, block
		// coordinates computed from it will no longer match.
		mnOffsetX = lFrustrum.mOriginX;
		mnOffsetY = lFrustrum.mOriginY;
		mnOffsetZ = lFrustrum.mOriginZ;

		mUnityPosition = transform.position;

		// Direction is normalised, so the starting speed is one unit per second before
		// acceleration.
		mVTT = mGroundZero - mUnityPosition;
		mVTT.Normalize();
		mVel = mVTT;

		transform.LookAt(mGroundZero);

		mbConfigured = true;
	}
	
	/// <summary>
	/// Clears every block within radius mImpactScale of the impact point, marking touched segments
	/// as processing until the sphere is done.
	/// </summary>
	void Explode()
	{
		Achievements.instance.ExplodedMeteor();
		int lUnreachable = 0;

		long lnX = mnOffsetX;
		long lnY = mnOffsetY;
		long lnZ = mnOffsetZ;

		lnX += (long)mUnityPosition.x;
		lnY += (long)mUnityPosition.y;
		lnZ += (long)mUnityPosition.z;
			
		MeteorImpactDustParticles.transform.position = mUnityPosition;
		MeteorImpactDustParticles.transform.localScale = new Vector3(mImpactScale,mImpactScale,mImpactScale);
		MeteorImpactDustParticles.Emit(2048);

		Debug.Log("Meteor exploding with size : "+mImpactScale);		

		int lrMeteorSize = mImpactScale;
		int lnProcessed = 0;
		
		// Points count as inside when the squared distance is below (r+1)^2; with r = 16 that is
		// below 289, so a point 17 blocks away on an axis is excluded.
		int QSize = lrMeteorSize + 1;
		QSize *= QSize;

		HashSet<Segment> lSegments = new HashSet<Segment>();
		
		for(int lnDY=-lrMeteorSize;lnDY<lrMeteorSize+1;lnDY++)
		{
			for(int lnDX=-lrMeteorSize;lnDX<lrMeteorSize+1;lnDX++)
			{
				for(int lnDZ=-lrMeteorSize;lnDZ<lrMeteorSize+1;lnDZ++)
				{		
					Vector3 lPos = new Vector3(lnDX,lnDY,lnDZ);
					int lnDist = (int)lPos.sqrMagnitude;
					if(lnDist >= QSize)
					{
						continue;
					}

					long lBlockX = lnX + lnDX;
					long lBlockY = lnY + lnDY;
					long lBlockZ = lnZ + lnDZ;
					
					lnProcessed++;

					//Meteors can ignore segment boundaries
					Segment lSeg = WorldScript.instance.GetSegment(lBlockX,lBlockY,lBlockZ);

					//If we're out of bounds, ready for a shift, or somethings otherwise gone awry, abandon the meteor explosion here.
					if(lSeg == null)
					{
						// Segments already collected are released before returning.
						foreach(Segment lDoneSeg in lSegments)
						{
							lDoneSeg.mbProcessing = false;
						}
						return;
					}

					if(!lSegments.Contains(lSeg) )					 
					{
						lSegments.Add(lSeg);
						lSeg.mbProcessing = true;						
					}
					
					if(lSeg.mbIsEmpty)
					{
						// Empty segments are filled in before writing, so the carved blocks have a
						// backing to be written into.
						lSeg.PopulateEmptySegment();
					}

					if(WorldScript.instance.GetCube(lBlockX,lBlockY,lBlockZ) == TerrainDataEntry.SPACE)
					{
						// Blocks that were already space are only counted; they are still
						// rewritten as space below.
						lUnreachable++;
					}
					WorldScript.instance.Build(lBlockX,lBlockY,lBlockZ,TerrainDataEntry.SPACE,0); //Out of bounds writes are sent on to the right segment
				}
			}
		}
		
		// Processing flags are cleared only after all writes, so each segment is marked busy for
		// the whole blast.
		foreach(Segment lSeg in lSegments)
		{			
			lSeg.mbProcessing = false;
		}
		
		Debug.Log("Sphere built "+lnProcessed+" and skipped "+lUnreachable);
	}	
}
