using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The disk thread's worker: loads the segments the segment manager found on disk and saves the
/// changed ones, each as one file in its archive's cache folder (ZipArchive compresses them into
/// the archive later).
///
/// A segment file: int save count, bool sunlit, bool has faces, int block count, then the blocks,
/// each an int DiskBlockTypes tag and its data:
/// - CubeData: 4096 x (ushort type, byte flags, ushort value), in the segment's index order;
/// - Lighting: 4096 x (byte sun, byte torch, byte lava);
/// - Entities: int count, then for each (int eSegmentEntity, long x, long y, long z, int version,
///   int length, and the length bytes its Write gave).
/// An empty segment has no CubeData and Lighting blocks.
/// </summary>
public class DiskProcessor
{
	private const int DISK_BUFFER_SIZE = 1 << 20;
	private const int CUBES = 16 * 16 * 16;

	public DiskArchiver mArchiver;

	private DiskThread mOwner;
	private byte[] maDiskBuffer;
	private MemoryStream mMemStream;
	private BinaryReader mReader;
	private MemoryStream mEntityStream;
	private BinaryWriter mEntityWriter;
	private List<SegmentEntity> maSaveEntities;

	public DiskProcessor(DiskThread owner)
	{
		mOwner = owner;
		maDiskBuffer = new byte[DISK_BUFFER_SIZE];
		mMemStream = new MemoryStream(maDiskBuffer);
		mReader = new BinaryReader(mMemStream);
		mEntityStream = new MemoryStream();
		mEntityWriter = new BinaryWriter(mEntityStream);
		maSaveEntities = new List<SegmentEntity>();
	}

	public void Init(WorldData data)
	{
		mArchiver = new DiskArchiver(data);
	}

	/// <summary>
	/// Runs once the disk thread has stopped: saves what still waits (the thread sleeps up to 5
	/// seconds between passes, and the game may end meanwhile), then compresses the caches when the
	/// cache usage says so.
	/// </summary>
	public void CleanUp()
	{
		WorldScript world = WorldScript.instance;
		for (int i = 0; i < world.maFrustrums.Count; i++)
		{
			if (world.maFrustrums[i].mbActive)
			{
				ProcessFrustrum(world.maFrustrums[i]);
			}
		}
		for (int i = 0; i < world.mMachineFrustrums.Count; i++)
		{
			ProcessMachineFrustrum(world.mMachineFrustrums[i]);
		}
		Segment segment;
		while (mOwner.mCleanUpQueue.TryDequeue(out segment))
		{
			ProcessSegment(segment);
			world.mCleanUpQueue.Enqueue(segment);
		}

		if (PersistentSettings.cacheUsage == CacheUsageType.CompressOnExit)
		{
			SegmentManagerThread.instance.FlushCache();
			ZipArchive archive;
			while (mOwner.mCompressionQueue.TryDequeue(out archive))
			{
				archive.CompressCache();
			}
		}
	}

	/// <summary>
	/// The flags are cleared before the pass, so a segment flagged meanwhile sets them again for the
	/// next one.
	/// </summary>
	public void ProcessFrustrum(WorldFrustrum frustrum)
	{
		frustrum.mbSegmentsLoaded = true;
		frustrum.mbChanged = false;
		Segment[] segments = frustrum.maSegments;
		for (int i = 0; i < segments.Length; i++)
		{
			Segment segment = segments[i];
			if (segment == null)
			{
				continue;
			}
			int result = Process(segment, frustrum.mArrayLock);
			if (result == RETRY)
			{
				frustrum.mbChanged = true;
			}
			else if (result == GENERATE)
			{
				frustrum.mbSegmentsGenerated = false;
				WorldScript.instance.mTerrainGenThread.KickThread();
			}
		}
	}

	public void ProcessMachineFrustrum(MachineFrustrum frustrum)
	{
		frustrum.mbRequiresLoading = false;
		frustrum.mbChanged = false;
		Segment[] segments;
		lock (frustrum.mArrayLock)
		{
			segments = frustrum.mSegments.ToArray();
		}
		for (int i = 0; i < segments.Length; i++)
		{
			int result = Process(segments[i], frustrum.mArrayLock);
			if (result == RETRY)
			{
				frustrum.mbChanged = true;
			}
			else if (result == GENERATE)
			{
				frustrum.mbRequiresGen = true;
				WorldScript.instance.mTerrainGenThread.KickThread();
			}
		}
	}

	/// <summary>
	/// The last save of a segment that has left every frustrum; the disk thread hands it to the
	/// world's clean-up afterwards.
	/// </summary>
	public void ProcessSegment(Segment segment)
	{
		if (segment.mbSaveRequested && !segment.mbDestroyed && segment.mbInitialGenerationComplete)
		{
			SaveSegment(segment);
		}
	}

	private const int DONE = 0;
	private const int RETRY = 1;
	private const int GENERATE = 2;

	/// <summary>
	/// The segment is held as processing while it is read or written. That is set under the
	/// frustrum's array lock, under which a frustrum drops its segments, so a dropped segment goes
	/// to the disk thread's clean-up (which waits for the flag) rather than being freed meanwhile.
	/// A segment still taking build orders is saved on a later pass.
	/// </summary>
	private int Process(Segment segment, object arrayLock)
	{
		lock (arrayLock)
		{
			if (segment.mbDestroyed || !(segment.mbLoadRequested || segment.mbSaveRequested))
			{
				return DONE;
			}
			if (segment.mbProcessing || segment.mbDirty)
			{
				return RETRY;
			}
			segment.mbProcessing = true;
		}
		int result = DONE;
		if (segment.mbLoadRequested)
		{
			// Nothing is loaded once the game is ending.
			if (!mOwner.mbQuit && !LoadSegment(segment))
			{
				result = GENERATE;
			}
		}
		else if (segment.mbInitialGenerationComplete)
		{
			SaveSegment(segment);
		}
		segment.mbProcessing = false;
		return result;
	}

	/// <summary>
	/// A segment whose file has gone (the segment manager found it a moment before) is handed to
	/// terrain generation instead, and false returned.
	/// </summary>
	private bool LoadSegment(Segment segment)
	{
		segment.mbLoadRequested = false;
		if (!segment.mArchive.LoadSegmentIntoMemory(DiskArchiver.GetSegmentFileName(segment), mMemStream, maDiskBuffer))
		{
			Debug.LogWarning("Segment file missing for " + segment + ", generating it");
			segment.mbDoPerlin = true;
			return false;
		}

		segment.mnSaves = mReader.ReadInt32();
		segment.mbSunLit = mReader.ReadBoolean();
		segment.mbHasFaces = mReader.ReadBoolean();
		segment.mbIsEmpty = true;
		int blocks = mReader.ReadInt32();
		for (int b = 0; b < blocks; b++)
		{
			DiskBlockTypes type = (DiskBlockTypes)mReader.ReadInt32();
			if (type == DiskBlockTypes.CubeData)
			{
				segment.GetMemoryBlock();
				segment.mbIsEmpty = false;
				for (int i = 0; i < CUBES; i++)
				{
					segment.maCubes[i] = mReader.ReadUInt16();
					segment.maCubeData[i].meFlags = mReader.ReadByte();
					segment.maCubeData[i].mValue = mReader.ReadUInt16();
				}
			}
			else if (type == DiskBlockTypes.Lighting)
			{
				for (int i = 0; i < CUBES; i++)
				{
					segment.maCubeData[i].mSunLightLevel = mReader.ReadByte();
					segment.maCubeData[i].mTorchLightLevel = mReader.ReadByte();
					segment.maCubeData[i].mLavaLightLevel = mReader.ReadByte();
				}
			}
			else if (type == DiskBlockTypes.Entities)
			{
				LoadEntities(segment);
			}
			else
			{
				Debug.LogWarning("Unknown block " + type + " in segment file of " + segment);
				break;
			}
		}
		if (!segment.mbIsEmpty)
		{
			SpawnObjects(segment);
		}

		segment.mbWasLoaded = true;
		segment.mbInitialGenerationComplete = true;
		// An empty segment has nothing to draw, so only content is sent to the renderer.
		if (!segment.mbIsEmpty)
		{
			segment.RequestRegenerateGraphics();
		}
		return true;
	}

	/// <summary>
	/// Entities are made as the entity manager makes them from disk (with the flags and value of
	/// their cube), then read their own data. One whose type is no longer made is skipped over.
	/// </summary>
	private void LoadEntities(Segment segment)
	{
		int count = mReader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			eSegmentEntity type = (eSegmentEntity)mReader.ReadInt32();
			long x = mReader.ReadInt64();
			long y = mReader.ReadInt64();
			long z = mReader.ReadInt64();
			int version = mReader.ReadInt32();
			int length = mReader.ReadInt32();
			long end = mMemStream.Position + length;

			CubeData data = segment.mbIsEmpty ? new CubeData() : segment.maCubeData[segment.GetIndex(x, y, z)];
			SegmentEntity entity = EntityManager.instance.CreateSegmentEntity(segment, type, x, y, z, data.meFlags, data.mValue, true, false, 0);
			if (entity != null)
			{
				entity.Read(mReader, version);
			}
			mMemStream.Position = end;
		}
	}

	/// <summary>
	/// The models of cubes that have one and no entity (the node worker places them when such a
	/// cube is built).
	/// </summary>
	private void SpawnObjects(Segment segment)
	{
		for (int i = 0; i < CUBES; i++)
		{
			ushort type = segment.maCubes[i];
			if (CubeHelper.HasObject(type) && EntityManager.GetEntityTypeFromBlock(type) == eSegmentEntity.Num)
			{
				GameObjectWrapper wrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, type,
					segment.baseX + (i & 15), segment.baseY + (i >> 8), segment.baseZ + ((i >> 4) & 15), segment.maCubeData[i].meFlags);
				if (wrapper != null)
				{
					segment.AddGameObjectWrapper(wrapper);
				}
			}
		}
	}

	/// <summary>
	/// The request is cleared before writing, so a change made meanwhile asks for another save.
	/// </summary>
	private void SaveSegment(Segment segment)
	{
		segment.mbSaveRequested = false;
		segment.mnSaves++;

		maSaveEntities.Clear();
		if (segment.mEntities != null)
		{
			for (int t = 0; t < segment.mEntities.Length; t++)
			{
				List<SegmentEntity> list = segment.mEntities[t];
				for (int i = 0; list != null && i < list.Count; i++)
				{
					SegmentEntity entity = list[i];
					if (entity != null && !entity.mbDelete && entity.ShouldSave())
					{
						maSaveEntities.Add(entity);
					}
				}
			}
		}

		using (FileStream stream = segment.mArchive.GetCacheStream(DiskArchiver.GetSegmentFileName(segment)))
		{
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(segment.mnSaves);
			writer.Write(segment.mbSunLit);
			writer.Write(segment.mbHasFaces);
			writer.Write((segment.mbIsEmpty ? 0 : 2) + (maSaveEntities.Count > 0 ? 1 : 0));
			if (!segment.mbIsEmpty)
			{
				writer.Write((int)DiskBlockTypes.CubeData);
				for (int i = 0; i < CUBES; i++)
				{
					writer.Write(segment.maCubes[i]);
					writer.Write(segment.maCubeData[i].meFlags);
					writer.Write(segment.maCubeData[i].mValue);
				}
				writer.Write((int)DiskBlockTypes.Lighting);
				for (int i = 0; i < CUBES; i++)
				{
					writer.Write(segment.maCubeData[i].mSunLightLevel);
					writer.Write(segment.maCubeData[i].mTorchLightLevel);
					writer.Write(segment.maCubeData[i].mLavaLightLevel);
				}
			}
			if (maSaveEntities.Count > 0)
			{
				writer.Write((int)DiskBlockTypes.Entities);
				writer.Write(maSaveEntities.Count);
				for (int i = 0; i < maSaveEntities.Count; i++)
				{
					SegmentEntity entity = maSaveEntities[i];
					mEntityStream.SetLength(0);
					entity.Write(mEntityWriter);
					mEntityWriter.Flush();
					writer.Write((int)entity.mType);
					writer.Write(entity.mnX);
					writer.Write(entity.mnY);
					writer.Write(entity.mnZ);
					writer.Write(entity.GetVersion());
					writer.Write((int)mEntityStream.Length);
					writer.Write(mEntityStream.GetBuffer(), 0, (int)mEntityStream.Length);
				}
			}
			writer.Flush();
		}
		maSaveEntities.Clear();
	}
}
