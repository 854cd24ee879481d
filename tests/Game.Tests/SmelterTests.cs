using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The machines' rules, run by the segment updater as the low-frequency thread runs them: the ore
/// smelter's, and the power hub's and batteries'.
/// </summary>
public class SmelterTests
{
	const long O = WorldScript.mDefaultOffset;

	/// <summary>
	/// Ore from an adjacent storage hopper and power from an adjacent battery make a bar; without ore or
	/// without power nothing is made.
	/// </summary>
	[Fact]
	public void OreFromAnAdjacentHopperAndPowerMakeABar()
	{
		InOneSegment((lWorld, lSegment) =>
		{
			// Hopper, smelter and battery in a row along x.
			StorageHopper lHopper = (StorageHopper)Place(lSegment, 4, eCubeTypes.StorageHopper);
			OreSmelter lSmelter = (OreSmelter)Place(lSegment, 5, eCubeTypes.OreSmelter);
			PowerStorageBlock lBattery = (PowerStorageBlock)Place(lSegment, 6, eCubeTypes.PowerStorageBlock);

			lBattery.mrCurrentPower = 1500f;
			Run(lWorld, 12);
			Assert.True(lSmelter.mrCurrentPower > 0f);
			Assert.Equal(eCubeTypes.Null, lSmelter.mnOreType);
			Assert.Equal(0, BarsReady(lSmelter));

			// One iron ore in the hopper, as a saved hopper holds it; the battery is flat.
			LoadHopper(lHopper, eCubeTypes.Ore1);
			lBattery.mrCurrentPower = 0f;
			lSmelter.mrCurrentPower = 0f;
			Run(lWorld, 30);
			Assert.Equal(0, lHopper.CountHowManyOfType(eCubeTypes.Ore1));
			Assert.Equal(eCubeTypes.Ore1, lSmelter.mnOreType);
			Assert.Equal(0, BarsReady(lSmelter));

			lBattery.mrCurrentPower = 1500f;
			Run(lWorld, 60);
			Assert.Equal(eCubeTypes.Null, lSmelter.mnOreType);
			Assert.Equal(1, BarsReady(lSmelter));
		});
	}

	/// <summary>
	/// The power hub takes coal from the storage hopper beside it, one piece at a time, and burns it into
	/// power (350 over a minute, the isotope adding 0.1 a second); the battery beside the hub draws the
	/// power off, and the battery beside that one shares it.
	/// </summary>
	[Fact]
	public void TheHubBurnsAHopperResourceAndBatteriesPassThePowerOn()
	{
		InOneSegment((lWorld, lSegment) =>
		{
			// Hopper, hub and two batteries in a row along x.
			StorageHopper lHopper = (StorageHopper)Place(lSegment, 4, eCubeTypes.StorageHopper);
			CentralPowerHub lHub = (CentralPowerHub)Place(lSegment, 5, eCubeTypes.CentralPowerHub);
			PowerStorageBlock lNear = (PowerStorageBlock)Place(lSegment, 6, eCubeTypes.PowerStorageBlock);
			PowerStorageBlock lFar = (PowerStorageBlock)Place(lSegment, 7, eCubeTypes.PowerStorageBlock);
			lHopper.AddInventoryItem(eCubeTypes.Ore4);
			lHopper.AddInventoryItem(eCubeTypes.Ore4);

			Run(lWorld, 30);
			Assert.Equal(1, lHopper.CountHowManyOfType(eCubeTypes.Ore4));
			Assert.True(lHub.mrCurrentPower + lNear.mrCurrentPower + lFar.mrCurrentPower > 150f);
			Assert.True(lFar.mrCurrentPower > 10f);
		});
	}

	/// <summary>
	/// Runs a test on an inactive world object (so WorldScript.Awake's threads and settings don't run)
	/// with the one frustrum and segment the machines stand in, and the cube tables.
	/// </summary>
	static void InOneSegment(Action<WorldScript, Segment> lTest)
	{
		string lOldDir = Directory.GetCurrentDirectory();
		WorldScript lOldWorld = WorldScript.instance;
		ItemManager lOldItems = ItemManager.instance;
		EntityManager lOldEntities = EntityManager.instance;
		float lrOldStep = GameManager.mrPreviousUpdateTimeStep;
		bool lbConfigureCache = CubeHelper.mabIsCubeTypeTransparent == null;
		Directory.SetCurrentDirectory(TestSupport.Root);
		GameObject lWorldGo = new GameObject("_Game");
		lWorldGo.SetActive(false);
		GameObject lSpawnGo = new GameObject("Spawnables");
		try
		{
			WorldScript lWorld = lWorldGo.AddComponent<WorldScript>();
			WorldScript.instance = lWorld;
			lWorld.mbIsServer = true;
			lWorld.maFrustrums = new List<WorldFrustrum> { new WorldFrustrum(1, 0, O, O, O) };
			lWorld.mMachineFrustrums = new List<MachineFrustrum>();
			lWorld.mSegmentUpdater = new SegmentUpdater();
			lWorldGo.AddComponent<TerrainData>().LoadEntries();
			if (lbConfigureCache) CubeHelper.ConfigureCache();
			lSpawnGo.AddComponent<SpawnableObjectManagerScript>();
			new ItemManager();
			new EntityManager();
			GameManager.mrPreviousUpdateTimeStep = 1f;

			Segment lSegment = new Segment(O, O, O);
			lSegment.maCubes = new ushort[4096];
			lSegment.maCubeData = new CubeData[4096];
			for (int i = 0; i < 4096; i++)
				lSegment.maCubes[i] = eCubeTypes.Air;
			lSegment.mbInitialGenerationComplete = true;
			lWorld.maFrustrums[0].maSegments[0] = lSegment;
			lTest(lWorld, lSegment);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(lWorldGo);
			UnityEngine.Object.DestroyImmediate(lSpawnGo);
			SpawnableObjectManagerScript.instance = null;
			WorldScript.instance = lOldWorld;
			ItemManager.instance = lOldItems;
			EntityManager.instance = lOldEntities;
			GameManager.mrPreviousUpdateTimeStep = lrOldStep;
			if (lbConfigureCache) CubeHelper.mabIsCubeTypeTransparent = null;
			Directory.SetCurrentDirectory(lOldDir);
		}
	}

	/// <summary>Puts the cube at (x, 1, 1) of the segment and gives it its entity, as a build does.</summary>
	static SegmentEntity Place(Segment lSegment, int x, ushort lType)
	{
		lSegment.maCubes[(1 << 8) + (1 << 4) + x] = lType;
		return EntityManager.instance.CreateSegmentEntityFromCube(lSegment, O + x, O + 1, O + 1, lType, 0, 0, false, false);
	}

	static void Run(WorldScript lWorld, int lnUpdates)
	{
		for (int i = 0; i < lnUpdates; i++)
			lWorld.mSegmentUpdater.LowFrequencyUpdate();
	}

	/// <summary>The hopper's saved form: 100 slots, the permissions, seven spare ints.</summary>
	static void LoadHopper(StorageHopper lHopper, ushort lType)
	{
		MemoryStream lStream = new MemoryStream();
		BinaryWriter lWriter = new BinaryWriter(lStream);
		lWriter.Write(lType);
		for (int i = 1; i < 100; i++)
			lWriter.Write(eCubeTypes.Null);
		lWriter.Write((int)StorageHopper.ePermissions.AddAndRemove);
		for (int i = 0; i < 7; i++)
			lWriter.Write(-1);
		lStream.Position = 0;
		lHopper.Read(new BinaryReader(lStream), 0);
	}

	/// <summary>The bars the smelter holds for the player, read from its saved form.</summary>
	static int BarsReady(OreSmelter lSmelter)
	{
		MemoryStream lStream = new MemoryStream();
		lSmelter.Write(new BinaryWriter(lStream));
		BinaryReader lReader = new BinaryReader(new MemoryStream(lStream.ToArray()));
		lReader.ReadSingle();
		lReader.ReadUInt16();
		lReader.ReadSingle();
		int lnBars = lReader.ReadInt32();
		Assert.Equal(lnBars == 0 ? -1 : ItemManager.instance.GetIDFromName("Iron Bar"), lReader.ReadInt32());
		return lnBars;
	}
}
