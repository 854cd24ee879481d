using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The world as the game's threads see it: WorldScript (not woken) with its frustrum lists, order
/// blocks, entity manager and disk thread, the block data from Default/, and a mesh renderer whose
/// thread is not running (segments only ask it for graphics).
/// </summary>
sealed class TestWorld : IDisposable
{
	readonly string mDir = TestSupport.TempDir();
	public readonly WorldScript mWorld;
	readonly string mOldDirectory = Environment.CurrentDirectory;
	readonly string mOldDataPath = Application.persistentDataPath;
	readonly eGameMode mOldMode = WorldScript.meGameMode;
	readonly List<BiomeLayer> mOldLayers = BiomeLayer.Layers;
	readonly TerrainDataEntry[] mOldEntries = TerrainData.mEntries;
	readonly bool mbConfiguredCache = CubeHelper.mabIsCubeTypeTransparent == null;
	readonly GameObject mGame, mObjects;

	public TestWorld(eGameMode mode, int seed)
	{
		Environment.CurrentDirectory = TestSupport.Root;
		Application.persistentDataPath = mDir;
		SetWorldsDir(null);
		mGame = new GameObject("Game");
		mGame.SetActive(false);
		mWorld = WorldScript.instance = mGame.AddComponent<WorldScript>();
		mWorld.mbIsServer = true;
		mWorld.maFrustrums = new List<WorldFrustrum>();
		mWorld.mMachineFrustrums = new List<MachineFrustrum>();
		mWorld.mCleanUpQueue = new ConcurrentQueue<Segment>();
		mWorld.mSegmentUpdater = new SegmentUpdater();
		mWorld.mOrderBlockManager = new OrderBlockManager(mWorld.maxOrderBlocks);
		mWorld.mWorldData = new WorldData { mnWorldSeed = seed, mName = "World", mPath = "World" };
		mWorld.mDiskThread = new DiskThread(mWorld.mWorldData);
		new EntityManager();
		mObjects = new GameObject("Objects", typeof(SpawnableObjectManagerScript));

		mGame.AddComponent<TerrainData>().LoadEntries();
		if (mbConfiguredCache) CubeHelper.ConfigureCache();
		WorldScript.meGameMode = mode;
		BiomeLayer.LoadBiomeLayers();

		SegmentMeshCreator creator = mGame.AddComponent<SegmentMeshCreator>();
		SegmentMeshCreator.instance = creator;
		creator.mMeshRenderer = (SegmentMeshRenderer)RuntimeHelpers.GetUninitializedObject(typeof(SegmentMeshRenderer));
		typeof(SegmentMeshRenderer).GetField("ewh", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(creator.mMeshRenderer, new AutoResetEvent(false));
	}

	/// <summary>A frustrum of dim^3 segments around the segment at the offset (relative 0, 0, 0); no segments yet.</summary>
	public WorldFrustrum AddFrustrum(int dim)
	{
		long lnOrigin = WorldScript.mDefaultOffset - (dim / 2) * 16;
		WorldFrustrum frustrum = new WorldFrustrum(dim, mWorld.maFrustrums.Count, lnOrigin, lnOrigin, lnOrigin);
		mWorld.maFrustrums.Add(frustrum);
		return frustrum;
	}

	/// <summary>A segment at (x, y, z) segments from the offset, placed in the frustrum as the segment manager does.</summary>
	public static Segment AddSegment(WorldFrustrum frustrum, int x, int y, int z)
	{
		Segment segment = new Segment(WorldScript.mDefaultOffset + x * 16, WorldScript.mDefaultOffset + y * 16, WorldScript.mDefaultOffset + z * 16);
		int c = frustrum.mnLoadDim / 2;
		frustrum.maSegments[((y + c) * frustrum.mnLoadDim + z + c) * frustrum.mnLoadDim + x + c] = segment;
		segment.AddFrustrum(frustrum.mnFrustrumID);
		return segment;
	}

	public static void WaitFor(Func<bool> done)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!done())
		{
			Assert.True(clock.ElapsedMilliseconds < 10000, "timed out");
			Thread.Sleep(1);
		}
	}

	static void SetWorldsDir(string dir)
	{
		typeof(DiskWorld).GetField("WorldsDir", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, dir);
	}

	public void Dispose()
	{
		if (mWorld.mTerrainGenThread != null) mWorld.mTerrainGenThread.CleanUp();
		if (mWorld.mNodeWorkerThread != null) mWorld.mNodeWorkerThread.CleanUp();
		UnityEngine.Object.DestroyImmediate(mGame);
		UnityEngine.Object.DestroyImmediate(mObjects);
		WorldScript.instance = null;
		WorldScript.meGameMode = mOldMode;
		BiomeLayer.Layers = mOldLayers;
		TerrainData.mEntries = mOldEntries;
		if (mbConfiguredCache) CubeHelper.mabIsCubeTypeTransparent = null;
		SegmentMeshCreator.instance = null;
		SpawnableObjectManagerScript.instance = null;
		EntityManager.instance = null;
		SetWorldsDir(null);
		Application.persistentDataPath = mOldDataPath;
		Environment.CurrentDirectory = mOldDirectory;
		System.IO.Directory.Delete(mDir, true);
	}
}

public class WorldGenerationTests
{
	const int SEED = 12345;

	/// <summary>
	/// A column of five segments (relative y -32..47) through the terrain thread, as the segment
	/// manager leaves them for it: every column of cubes has grass on top of dirt and solid ground
	/// below, air and sunlight above; the spawn search finds the segment with the surface; the same
	/// seed gives the same cubes and another seed other cubes.
	/// </summary>
	[Fact]
	public void ASegmentColumnIsGeneratedWithItsSurfaceAndTheSameSeedGivesTheSameCubes()
	{
		Segment spawn, unused;
		Segment[] first = Generate(SEED, out spawn);
		Segment[] again = Generate(SEED, out unused);
		Segment[] other = Generate(SEED + 1, out unused);

		bool lbOtherDiffers = false, lbOre = false;
		for (int s = 0; s < first.Length; s++)
		{
			Assert.True(first[s].mbInitialGenerationComplete);
			Assert.False(first[s].mbDoPerlin);
			Assert.Equal(first[s].mbIsEmpty, again[s].mbIsEmpty);
			if (first[s].mbIsEmpty) continue;
			Assert.Equal(first[s].maCubes, again[s].maCubes);
			for (int i = 0; i < 4096; i++)
			{
				Assert.Equal(first[s].maCubeData[i].mValue, again[s].maCubeData[i].mValue);
				ushort type = first[s].maCubes[i];
				if (type >= eCubeTypes.Ore1 && type <= eCubeTypes.Ore6)
				{
					// The ore extractor mines what the value holds.
					Assert.InRange(first[s].maCubeData[i].mValue, (ushort)100, (ushort)900);
					lbOre = true;
				}
			}
			lbOtherDiffers |= other[s].mbIsEmpty || !other[s].maCubes.AsSpan().SequenceEqual(first[s].maCubes);
		}
		Assert.True(lbOtherDiffers);
		Assert.True(lbOre);

		long lnTopSurface = long.MinValue;
		for (int x = 0; x < 16; x++)
		{
			for (int z = 0; z < 16; z++)
			{
				int surface = -1;
				for (int y = 0; y < 80; y++)
				{
					if (Cube(first, x, y, z) != eCubeTypes.Air) surface = y;
				}
				Assert.InRange(surface, 1, 78);
				Assert.Equal(eCubeTypes.Grass, Cube(first, x, surface, z));
				Assert.Equal(eCubeTypes.Dirt, Cube(first, x, surface - 1, z));
				Assert.Equal((byte)15, Data(first, x, surface + 1, z).mSunLightLevel);
				Assert.Equal((byte)0, Data(first, x, surface - 1, z).mSunLightLevel);
				Assert.True((Data(first, x, surface, z).meFlags & CubeHelper.TOP) != 0);
				Assert.Equal((byte)0, Data(first, x, 0, z).meFlags);
				for (int y = 0; y < surface; y++) Assert.NotEqual(eCubeTypes.Air, Cube(first, x, y, z));
				lnTopSurface = Math.Max(lnTopSurface, surface);
			}
		}

		// The spawn search scans the frustrum's centre column from the top for content with faces.
		Assert.Same(first[lnTopSurface / 16], spawn);
	}

	static ushort Cube(Segment[] column, int x, int y, int z)
	{
		Segment s = column[y / 16];
		return s.mbIsEmpty ? eCubeTypes.Air : s.maCubes[((y % 16) << 8) + (z << 4) + x];
	}

	static CubeData Data(Segment[] column, int x, int y, int z)
	{
		Segment s = column[y / 16];
		return s.mbIsEmpty ? new CubeData { mSunLightLevel = 15 } : s.maCubeData[((y % 16) << 8) + (z << 4) + x];
	}

	static Segment[] Generate(int seed, out Segment spawn)
	{
		using (TestWorld world = new TestWorld(eGameMode.eSurvival, seed))
		{
			WorldFrustrum frustrum = world.AddFrustrum(5);
			Segment[] column = new Segment[5];
			for (int y = 0; y < 5; y++)
			{
				column[y] = TestWorld.AddSegment(frustrum, 0, y - 2, 0);
				column[y].mbDoPerlin = true;
			}
			frustrum.mbSegmentsGenerated = false;
			world.mWorld.mTerrainGenThread = new TerrainGenThread();
			world.mWorld.mTerrainGenThread.Start();
			world.mWorld.mTerrainGenThread.KickThread();
			TestWorld.WaitFor(() => Array.TrueForAll(column, s => s.mbInitialGenerationComplete));
			spawn = frustrum.GetEligibleSpawnSegment();
			return column;
		}
	}
}
