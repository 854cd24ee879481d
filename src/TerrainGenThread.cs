using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// Owns one background thread that generates the terrain of every segment flagged mbDoPerlin in the
/// active world frustrums and in the machine frustrums that require it, through the generator of
/// the segment's biome layer.
/// </summary>
public class TerrainGenThread
{
	public Thread mThread;
	private TerrainGenerator mGenerator;
	private PerlinCache mCache;
	private AutoResetEvent ewh;
	private bool mbQuit;
	private bool mbSuspended;

	// Read by WorldScript.UpdateSparkly to show the segment being generated.
	public bool mbGenerating;
	public WorldFrustrum internalFrustrum;
	public Segment internalSegment;

	public static float WatchDogTimer = 0f;

	public TerrainGenThread()
	{
		mCache = new PerlinCache();
		// Made here, so a kick from the segment manager is remembered even before Start.
		ewh = new AutoResetEvent(false);
	}

	public void Start()
	{
		if(mThread != null)
		{
			throw new Exception("TerrainGen Thread not closed before restart");
		}
		mGenerator = new TerrainGenerator(WorldScript.instance.mWorldData.mnWorldSeed);
		mbQuit = false;
		mThread = new Thread(InternalUpdate);
		mThread.Start();
	}

	public void CleanUp()
	{
		mbQuit = true;
		if(mThread == null)
		{
			return;
		}
		ewh.Set();
		try
		{
			// The thread gets 10 seconds to finish the segment in hand before it is left to end with
			// the process.
			if(!mThread.Join(10000))
			{
				mThread.IsBackground = true;
				Debug.Log("Failed to close terrain gen thread, aborting");
			}
		}
		catch(ThreadStateException){}
		mThread = null;
	}

	public void KickThread()
	{
		ewh.Set();
	}

	/// <summary>
	/// Pauses generation after the segment in hand (the runtime has no Thread.Suspend).
	/// </summary>
	public void Suspend()
	{
		mbSuspended = true;
	}

	public void Resume()
	{
		mbSuspended = false;
		ewh.Set();
	}

	private void InternalUpdate()
	{
		try
		{
			Debug.Log("TerrainGen thread started");
			while(!mbQuit)
			{
				WatchDogTimer = 0f;
				bool lbBusy = false;
				if(!mbSuspended)
				{
					lbBusy = GenerateFrustrums();
					lbBusy |= GenerateMachineFrustrums();
				}
				internalSegment = null;
				mbGenerating = false;
				if(!lbBusy)
				{
					ewh.WaitOne();
				}
			}
			Debug.Log("TerrainGen thread terminated");
		}
		catch(ThreadAbortException)
		{
			Debug.LogWarning("TerrainGen thread killed with FIRE.");
		}
		catch(Exception e)
		{
			Debug.LogError("Exception in TerrainGen thread");
			Debug.LogException(e);
		}
	}

	private bool GenerateFrustrums()
	{
		bool lbBusy = false;
		for(int i = 0; i < WorldScript.instance.maFrustrums.Count; i++)
		{
			WorldFrustrum frustrum = WorldScript.instance.maFrustrums[i];
			if(!frustrum.mbActive || frustrum.mbSegmentsGenerated)
			{
				continue;
			}
			// Set before the pass, so a Populate that flags more segments meanwhile clears it again.
			frustrum.mbSegmentsGenerated = true;
			internalFrustrum = frustrum;
			Segment[] segments = frustrum.maSegments;
			// Top layer first (the array is y-major), so the column the player spawns in is ready
			// before the ground below it.
			for(int j = segments.Length - 1; j >= 0; j--)
			{
				if(mbQuit || mbSuspended)
				{
					frustrum.mbSegmentsGenerated = false;
					return lbBusy;
				}
				lbBusy |= GenerateSegment(segments[j], frustrum.mArrayLock);
			}
		}
		return lbBusy;
	}

	private bool GenerateMachineFrustrums()
	{
		bool lbBusy = false;
		internalFrustrum = null;
		for(int i = 0; i < WorldScript.instance.mMachineFrustrums.Count; i++)
		{
			MachineFrustrum frustrum = WorldScript.instance.mMachineFrustrums[i];
			if(!frustrum.mbRequiresGen)
			{
				continue;
			}
			frustrum.mbRequiresGen = false;
			Segment[] segments;
			lock(frustrum.mArrayLock)
			{
				segments = frustrum.mSegments.ToArray();
			}
			for(int j = 0; j < segments.Length; j++)
			{
				lbBusy |= GenerateSegment(segments[j], frustrum.mArrayLock);
			}
		}
		return lbBusy;
	}

	/// <summary>
	/// The segment is held as processing while it is written, so a frustrum that drops it meanwhile
	/// leaves its clean-up to the disk thread, which waits for the flag to clear.
	/// </summary>
	private bool GenerateSegment(Segment segment, object arrayLock)
	{
		if(segment == null || !segment.mbDoPerlin)
		{
			return false;
		}
		lock(arrayLock)
		{
			if(segment.mbDestroyed)
			{
				return false;
			}
			segment.mbProcessing = true;
		}
		WatchDogTimer = 0f;
		internalSegment = segment;
		mbGenerating = true;

		BiomeLayer layer = BiomeLayer.GetLayer(segment);
		layer.mGenerator.GenerateCubes(segment, mGenerator, mCache);
		// Open to the sky from the surface band up; the bands below are dark.
		segment.mbSunLit = layer.mType <= BiomeLayerType.Surface;
		if(mCache.mbHasContent)
		{
			CopyCache(segment);
		}
		else
		{
			segment.mbIsEmpty = true;
		}
		segment.mbDoPerlin = false;
		segment.mbInitialGenerationComplete = true;
		segment.mbProcessing = false;
		// An empty segment has nothing to draw, so only content is sent to the renderer.
		if(!segment.mbIsEmpty)
		{
			segment.RequestRegenerateGraphics();
		}
		return true;
	}

	/// <summary>
	/// Copies the inner 16^3 of the cache into the segment. Face bits are worked out against the
	/// cache's border, so the faces on the segment's edges need no neighbour segment; the bits are
	/// those the mesh renderer draws (NORTH +z, SOUTH -z, WEST +x, EAST -x). Sunlight falls down each
	/// column of a sunlit segment until the first opaque cube. mbHasFaces is set here because the
	/// spawn search needs it before the renderer runs.
	/// </summary>
	private void CopyCache(Segment segment)
	{
		segment.GetMemoryBlock();
		ushort[,,] laCubes = mCache.maCubes;
		bool lbHasFaces = false;
		for(int x = 1; x <= 16; x++)
		{
			for(int z = 1; z <= 16; z++)
			{
				byte lnSun = (byte)(segment.mbSunLit && CubeHelper.IsCubeTransparent(laCubes[x, 17, z]) ? 15 : 0);
				for(int y = 16; y >= 1; y--)
				{
					ushort lType = laCubes[x, y, z];
					if(!CubeHelper.IsCubeTransparent(lType))
					{
						lnSun = 0;
					}
					CubeData data = new CubeData();
					data.mValue = mCache.maCubeValues[x, y, z];
					data.mSunLightLevel = lnSun;
					CubeHelper.CalculateFacet(ref data.meFlags, CubeHelper.TOP, lType, laCubes[x, y + 1, z]);
					CubeHelper.CalculateFacet(ref data.meFlags, CubeHelper.BOT, lType, laCubes[x, y - 1, z]);
					CubeHelper.CalculateFacet(ref data.meFlags, CubeHelper.NORTH, lType, laCubes[x, y, z + 1]);
					CubeHelper.CalculateFacet(ref data.meFlags, CubeHelper.SOUTH, lType, laCubes[x, y, z - 1]);
					CubeHelper.CalculateFacet(ref data.meFlags, CubeHelper.WEST, lType, laCubes[x + 1, y, z]);
					CubeHelper.CalculateFacet(ref data.meFlags, CubeHelper.EAST, lType, laCubes[x - 1, y, z]);
					lbHasFaces |= data.meFlags != 0;

					int index = ((y - 1) << 8) + ((z - 1) << 4) + (x - 1);
					segment.maCubes[index] = lType;
					segment.maCubeData[index] = data;
				}
			}
		}
		segment.mbHasFaces = lbHasFaces;
	}
}
