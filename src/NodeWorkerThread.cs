using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// Owns one background thread that applies the build orders of dirty segments (WorldScript.Build,
/// BuildOrientation, BuildImmediate and Dig queue them, set mbDirty and kick this thread): cube type,
/// value and flags, the face bits of the cube and of its neighbours across segment borders, the
/// sunlight of the column, and the entity or object at the cube.
/// </summary>
public class NodeWorkerThread
{
	public Thread mThread;
	private AutoResetEvent ewh;
	private bool mbQuit;

	public static float WatchDogTimer = 0f;

	/// <summary>
	/// The six sides as the mesh renderer draws them: a set bit is a face drawn on that side (TOP +y,
	/// BOT -y, NORTH +z, SOUTH -z, WEST +x, EAST -x), with the steps to the neighbour on that side
	/// and the side of the neighbour that faces back.
	/// </summary>
	private static readonly byte[] maFaces = { CubeHelper.TOP, CubeHelper.BOT, CubeHelper.NORTH, CubeHelper.SOUTH, CubeHelper.WEST, CubeHelper.EAST };
	private static readonly byte[] maFacingBack = { CubeHelper.BOT, CubeHelper.TOP, CubeHelper.SOUTH, CubeHelper.NORTH, CubeHelper.EAST, CubeHelper.WEST };
	private static readonly int[] maStepX = { 0, 0, 0, 0, 1, -1 };
	private static readonly int[] maStepY = { 1, -1, 0, 0, 0, 0 };
	private static readonly int[] maStepZ = { 0, 0, 1, -1, 0, 0 };

	/// <summary>
	/// Other segments whose cube data changed while one segment's orders were applied.
	/// </summary>
	private List<Segment> maTouched = new List<Segment>();

	public NodeWorkerThread()
	{
		// Made here, so a kick before Start is remembered.
		ewh = new AutoResetEvent(false);
	}

	public void Start()
	{
		if (mThread != null)
		{
			throw new Exception("NodeWorker Thread not closed before restart");
		}
		mbQuit = false;
		mThread = new Thread(InternalUpdate);
		mThread.Start();
	}

	public void CleanUp()
	{
		mbQuit = true;
		if (mThread == null)
		{
			return;
		}
		ewh.Set();
		try
		{
			if (!mThread.Join(10000))
			{
				mThread.IsBackground = true;
				Debug.Log("Failed to close node worker thread, aborting");
			}
		}
		catch (ThreadStateException) {}
		mThread = null;
	}

	public void KickNodeWorkerThread()
	{
		ewh.Set();
	}

	private void InternalUpdate()
	{
		try
		{
			Debug.Log("NodeWorker thread started");
			while (!mbQuit)
			{
				WatchDogTimer = 0f;
				bool lbBusy = ProcessFrustrums();
				lbBusy |= ProcessCleanUpHead();
				if (!lbBusy)
				{
					// A segment dropped from its frustrums while dirty waits at the head of the disk
					// thread's clean-up queue, and nothing kicks this thread for it, so it also wakes
					// on its own.
					ewh.WaitOne(1000);
				}
			}
			Debug.Log("NodeWorker thread terminated");
		}
		catch (ThreadAbortException)
		{
			Debug.LogWarning("NodeWorker thread killed with FIRE.");
		}
		catch (Exception e)
		{
			Debug.LogError("Exception in NodeWorker thread");
			Debug.LogException(e);
		}
	}

	private bool ProcessFrustrums()
	{
		bool lbBusy = false;
		WorldScript world = WorldScript.instance;
		for (int i = 0; i < world.maFrustrums.Count; i++)
		{
			WorldFrustrum frustrum = world.maFrustrums[i];
			if (!frustrum.mbActive)
			{
				continue;
			}
			Segment[] segments = frustrum.maSegments;
			for (int j = 0; j < segments.Length; j++)
			{
				lbBusy |= ProcessSegment(segments[j]);
			}
		}
		for (int i = 0; i < world.mMachineFrustrums.Count; i++)
		{
			MachineFrustrum frustrum = world.mMachineFrustrums[i];
			Segment[] segments;
			lock (frustrum.mArrayLock)
			{
				segments = frustrum.mSegments.ToArray();
			}
			for (int j = 0; j < segments.Length; j++)
			{
				lbBusy |= ProcessSegment(segments[j]);
			}
		}
		return lbBusy;
	}

	private bool ProcessCleanUpHead()
	{
		DiskThread diskThread = WorldScript.instance.mDiskThread;
		Segment segment;
		if (diskThread == null || !diskThread.mCleanUpQueue.TryPeek(out segment))
		{
			return false;
		}
		return ProcessSegment(segment);
	}

	/// <summary>
	/// Runs under the segment's queue lock, so no order is queued between the last one applied and
	/// the release of the order block. Graphics and the save are requested before mbDirty clears,
	/// since the disk thread saves a dropped segment once it is no longer dirty.
	/// </summary>
	private bool ProcessSegment(Segment segment)
	{
		if (segment == null || !segment.mbDirty)
		{
			return false;
		}
		WatchDogTimer = 0f;
		Monitor.Enter(segment.mQueueLock);
		try
		{
			RingBuffer<BuildOrder> orders = segment.maBuildOrders;
			if (orders != null && orders.Count > 0 && !segment.mbDestroyed && segment.maCubes != null)
			{
				maTouched.Clear();
				while (orders.Count > 0)
				{
					ApplyOrder(segment, orders.Dequeue());
				}
				segment.RequestRegenerateGraphics();
				segment.RequestSave();
				for (int i = 0; i < maTouched.Count; i++)
				{
					maTouched[i].RequestRegenerateGraphics();
					maTouched[i].RequestSave();
				}
				maTouched.Clear();
			}
			segment.DropOrderBlock();
			segment.mbDirty = false;
		}
		finally
		{
			Monitor.Exit(segment.mQueueLock);
		}
		return true;
	}

	/// <summary>
	/// Dig and BuildImmediate have already written the type, so the order is applied whatever the
	/// cube holds now. A cube that uses orientation keeps the order's flag byte whole (face
	/// direction and quarter turns); the renderer draws it from that, not from face bits.
	/// </summary>
	private void ApplyOrder(Segment segment, BuildOrder order)
	{
		int index = (order.y << 8) + (order.z << 4) + order.x;
		long x = segment.baseX + order.x;
		long y = segment.baseY + order.y;
		long z = segment.baseZ + order.z;
		ushort type = order.type;
		bool lbOriented = CubeHelper.UsesOrientation(type);
		byte flags = lbOriented ? order.flag : CubeHelper.mNoFaces;

		segment.maCubes[index] = type;
		segment.maCubeData[index].mValue = order.val;

		for (int f = 0; f < 6; f++)
		{
			Segment other = GetSegmentAt(segment, x + maStepX[f], y + maStepY[f], z + maStepZ[f]);
			int otherIndex = 0;
			// A missing or ungenerated neighbour reads as 0, an empty one as air, as the renderer
			// reads them.
			ushort otherType = 0;
			if (other != null && other.mbInitialGenerationComplete && !other.mbDestroyed)
			{
				otherType = 1;
				if (!other.mbIsEmpty)
				{
					otherIndex = other.GetIndex(x + maStepX[f], y + maStepY[f], z + maStepZ[f]);
					otherType = other.maCubes[otherIndex];
				}
			}
			if (!lbOriented)
			{
				CubeHelper.CalculateFacet(ref flags, maFaces[f], type, otherType);
			}
			if (otherType > 1 && !CubeHelper.UsesOrientation(otherType))
			{
				byte otherFlags = other.maCubeData[otherIndex].meFlags;
				CubeHelper.CalculateFacet(ref otherFlags, maFacingBack[f], otherType, type);
				if (otherFlags != other.maCubeData[otherIndex].meFlags)
				{
					other.maCubeData[otherIndex].meFlags = otherFlags;
					Touch(segment, other);
				}
			}
		}
		segment.maCubeData[index].meFlags = flags;

		// Only a change between see-through and solid moves the light.
		if (order.command != BuildOrder.REPLACE)
		{
			UpdateSunColumn(segment, order.x, order.z);
		}

		UpdateEntity(segment, x, y, z, type, flags, order.val);
	}

	/// <summary>
	/// Building on a slot-based entity's cube tells it so; one that then asks to go (the default) is
	/// deleted through the entity manager. Other entities (a workshop, an injection) only mark a place
	/// and stay. Without a slot-based entity, objects placed at the cube are cleared. The new cube
	/// then gets its entity, or its object when it has one and no entity.
	/// </summary>
	private void UpdateEntity(Segment segment, long x, long y, long z, ushort type, byte flags, ushort value)
	{
		SegmentEntity entity = segment.SearchEntity(x, y, z);
		if (entity != null && !EntityManager.IsEntitySlotBased(entity.mType))
		{
			entity = null;
		}
		if (entity != null)
		{
			entity.BuiltOn(type);
			if (entity.mbDelete)
			{
				EntityManager.instance.DeleteEntity(entity);
			}
		}
		else
		{
			segment.RemoveObjectsAt(x, y, z);
		}

		if (entity != null && !entity.mbDelete)
		{
			return;
		}
		if (EntityManager.instance.CreateSegmentEntityFromCube(segment, x, y, z, type, flags, value, false, false) == null && CubeHelper.HasObject(type))
		{
			GameObjectWrapper wrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, type, x, y, z, flags);
			if (wrapper != null)
			{
				segment.AddGameObjectWrapper(wrapper);
			}
		}
	}

	/// <summary>
	/// Sunlight as the terrain generator lays it: it falls down the column from the cube above the
	/// segment (the sky when no segment is loaded above a sunlit one) and stops at the first cube
	/// that is not see-through. Carries on into the segments below while the bottom cube's light
	/// changes.
	/// </summary>
	private void UpdateSunColumn(Segment segment, int x, int z)
	{
		Segment above = GetSegmentAt(segment, segment.baseX, segment.baseY + 16, segment.baseZ);
		byte level = (byte)(segment.mbSunLit ? 15 : 0);
		if (above != null && above.mbInitialGenerationComplete && !above.mbDestroyed)
		{
			level = above.mbIsEmpty ? (byte)(above.mbSunLit ? 15 : 0) : above.maCubeData[(z << 4) + x].mSunLightLevel;
		}

		Segment column = segment;
		while (column != null && column.mbInitialGenerationComplete && !column.mbIsEmpty && !column.mbDestroyed)
		{
			bool lbBottomChanged = false;
			for (int y = 15; y >= 0; y--)
			{
				int index = (y << 8) + (z << 4) + x;
				if (!CubeHelper.IsCubeTransparent(column.maCubes[index]))
				{
					level = 0;
				}
				if (column.maCubeData[index].mSunLightLevel != level)
				{
					column.maCubeData[index].mSunLightLevel = level;
					Touch(segment, column);
					lbBottomChanged = y == 0;
				}
			}
			if (!lbBottomChanged)
			{
				return;
			}
			column = GetSegmentAt(column, column.baseX, column.baseY - 16, column.baseZ);
		}
	}

	private void Touch(Segment segment, Segment other)
	{
		if (other != segment && !maTouched.Contains(other))
		{
			maTouched.Add(other);
		}
	}

	/// <summary>
	/// The segment holding a world cube; machine frustrums are searched by segment base, so the
	/// coordinates are rounded down to one.
	/// </summary>
	private static Segment GetSegmentAt(Segment segment, long x, long y, long z)
	{
		if (x >= segment.baseX && x < segment.baseX + 16 && y >= segment.baseY && y < segment.baseY + 16 && z >= segment.baseZ && z < segment.baseZ + 16)
		{
			return segment;
		}
		return WorldScript.instance.GetSegment(x & ~15L, y & ~15L, z & ~15L);
	}
}
