using System.IO;
using Xunit;

/// <summary>
/// Building, digging and saving as the game does it: WorldScript's Build, BuildOrientation and Dig
/// queue orders that the node worker applies; the disk thread's processor saves segments into their
/// archives and loads them back.
/// </summary>
public class WorldDiskTests
{
	static int Index(int x, int y, int z)
	{
		return (y << 8) + (z << 4) + x;
	}

	/// <summary>
	/// Two segments side by side in x: rock built on the border gets the faces of its open sides,
	/// and the rock across the border loses the face it now hides, and gets it back when the rock is
	/// dug; both segments are saved. A machine built becomes its entity, which goes when it is dug.
	/// </summary>
	[Fact]
	public void ABuildOrderIsAppliedWithTheFacesOfTheNeighbourAcrossTheBorder()
	{
		using (TestWorld world = new TestWorld(eGameMode.eSurvival, 1))
		{
			WorldFrustrum frustrum = world.AddFrustrum(3);
			Segment west = TestWorld.AddSegment(frustrum, -1, 0, 0);
			Segment segment = TestWorld.AddSegment(frustrum, 0, 0, 0);
			foreach (Segment s in new[] { west, segment })
			{
				s.mbInitialGenerationComplete = true;
				s.mbIsEmpty = true;
				s.mbSunLit = true;
			}
			west.PopulateEmptySegment();
			west.maCubes[Index(15, 5, 5)] = eCubeTypes.Rock;
			west.maCubeData[Index(15, 5, 5)].meFlags = CubeHelper.mAllFaces;
			world.mWorld.mNodeWorkerThread = new NodeWorkerThread();
			world.mWorld.mNodeWorkerThread.Start();

			Assert.True(world.mWorld.Build(segment, 0, 5, 5, eCubeTypes.Rock, 0));
			TestWorld.WaitFor(() => !segment.mbDirty);
			Assert.Equal(eCubeTypes.Rock, segment.maCubes[Index(0, 5, 5)]);
			Assert.Equal((byte)(CubeHelper.mAllFaces & ~CubeHelper.EAST), segment.maCubeData[Index(0, 5, 5)].meFlags);
			Assert.Equal((byte)(CubeHelper.mAllFaces & ~CubeHelper.WEST), west.maCubeData[Index(15, 5, 5)].meFlags);
			Assert.Equal((byte)0, segment.maCubeData[Index(0, 4, 5)].mSunLightLevel);
			Assert.True(segment.mbSaveRequested && west.mbSaveRequested);
			Assert.Null(segment.maBuildOrders);

			world.mWorld.Dig(segment, 0, 5, 5);
			TestWorld.WaitFor(() => !segment.mbDirty);
			Assert.Equal(eCubeTypes.Air, segment.maCubes[Index(0, 5, 5)]);
			Assert.Equal(CubeHelper.mAllFaces, west.maCubeData[Index(15, 5, 5)].meFlags);
			Assert.Equal((byte)15, segment.maCubeData[Index(0, 4, 5)].mSunLightLevel);

			long x = segment.baseX + 3, y = segment.baseY + 5, z = segment.baseZ + 5;
			Assert.True(world.mWorld.BuildOrientation(segment, 3, 5, 5, eCubeTypes.PowerStorageBlock, 0, CubeHelper.mDefaultOrientation));
			TestWorld.WaitFor(() => !segment.mbDirty);
			Assert.IsType<PowerStorageBlock>(segment.SearchEntity(x, y, z));
			Assert.Equal(CubeHelper.mDefaultOrientation, segment.maCubeData[Index(3, 5, 5)].meFlags);

			world.mWorld.Dig(segment, 3, 5, 5);
			TestWorld.WaitFor(() => !segment.mbDirty);
			Assert.Null(segment.SearchEntity(x, y, z));
		}
	}

	/// <summary>
	/// A segment with ground, light and a charged battery, and an empty one, saved by the disk
	/// processor into their archive's cache under the archiver's names, then loaded into new
	/// segments at the same places.
	/// </summary>
	[Fact]
	public void ASegmentIsSavedAndLoadedBackWithItsCubesLightAndMachine()
	{
		using (TestWorld world = new TestWorld(eGameMode.eSurvival, 1))
		{
			DiskProcessor processor = world.mWorld.mDiskThread.mDiskProcessor;
			WorldFrustrum frustrum = world.AddFrustrum(3);
			Segment segment = TestWorld.AddSegment(frustrum, 0, 0, 0);
			Segment empty = TestWorld.AddSegment(frustrum, 0, 1, 0);
			ZipArchive archive = new ZipArchive(processor.mArchiver.GetArchivePath(segment.baseX >> 8, segment.baseY >> 8, segment.baseZ >> 8));
			archive.OpenZip();
			segment.GetMemoryBlock();
			for (int i = 0; i < 4096; i++)
			{
				segment.maCubes[i] = (ushort)(i < 2048 ? eCubeTypes.Rock : eCubeTypes.Air);
				segment.maCubeData[i].meFlags = (byte)(i % 64);
				segment.maCubeData[i].mValue = (ushort)i;
				segment.maCubeData[i].mSunLightLevel = (byte)(i < 2048 ? 0 : 15);
				segment.maCubeData[i].mTorchLightLevel = (byte)(i % 16);
			}
			long x = segment.baseX + 3, y = segment.baseY + 8, z = segment.baseZ + 4;
			segment.maCubes[Index(3, 8, 4)] = eCubeTypes.PowerStorageBlock;
			PowerStorageBlock battery = (PowerStorageBlock)EntityManager.instance.CreateSegmentEntityFromCube(segment, x, y, z, eCubeTypes.PowerStorageBlock, 0, 0, false, false);
			battery.mrCurrentPower = 750f;
			empty.mbIsEmpty = true;
			foreach (Segment s in new[] { segment, empty })
			{
				s.mArchive = archive;
				s.mbSunLit = true;
				s.mbInitialGenerationComplete = true;
				s.mbSaveRequested = true;
			}

			processor.ProcessFrustrum(frustrum);
			Assert.False(segment.mbSaveRequested || empty.mbSaveRequested);
			Assert.True(frustrum.mbSegmentsLoaded);
			Assert.True(File.Exists(Path.Combine(archive.mPathname + ZipArchive.CACHE_ADDITION, DiskArchiver.GetSegmentFileName(segment))));

			Segment loaded = TestWorld.AddSegment(frustrum, 0, 0, 0);
			Segment loadedEmpty = TestWorld.AddSegment(frustrum, 0, 1, 0);
			foreach (Segment s in new[] { loaded, loadedEmpty })
			{
				s.mArchive = archive;
				Assert.True(s.CheckDiskPresence());
				s.mbLoadRequested = true;
			}
			frustrum.mbSegmentsLoaded = false;
			processor.ProcessFrustrum(frustrum);

			Assert.True(loaded.mbInitialGenerationComplete && loaded.mbWasLoaded && !loaded.mbLoadRequested);
			Assert.False(loaded.mbIsEmpty);
			Assert.True(loaded.mbSunLit);
			Assert.Equal(segment.maCubes, loaded.maCubes);
			Assert.Equal(segment.maCubeData, loaded.maCubeData);
			PowerStorageBlock loadedBattery = Assert.IsType<PowerStorageBlock>(loaded.SearchEntity(x, y, z));
			Assert.Equal(750f, loadedBattery.mrCurrentPower);
			Assert.True(loadedEmpty.mbInitialGenerationComplete && loadedEmpty.mbIsEmpty);
			archive.Dispose();
		}
	}
}
