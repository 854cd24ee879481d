using System.Threading;
using UnityEngine;

/// <summary>
/// A fixed pool of build-order queues lent to segments while they have orders waiting. The main
/// thread takes blocks (Segment.QueueBuildOrder) and the node worker gives them back
/// (Segment.DropOrderBlock), so every call is locked.
/// </summary>
public class OrderBlockManager
{
	/// <summary>
	/// One queue holds as many orders as a segment has cubes.
	/// </summary>
	public const int ORDERS_PER_BLOCK = 16 * 16 * 16;

	private OrderBlock[] maBlocks;
	private object mLock;

	public OrderBlockManager(int maxBlocks)
	{
		maBlocks = new OrderBlock[maxBlocks];
		mLock = new object();
	}

	/// <summary>
	/// Leaves orders null and id -1 when every block is lent out. A block's queue is made the first
	/// time it is lent and kept for reuse.
	/// </summary>
	public void GetBlock(Segment owner, out RingBuffer<BuildOrder> orders, out int id)
	{
		Monitor.Enter(mLock);
		try
		{
			for (int i = 0; i < maBlocks.Length; i++)
			{
				if (maBlocks[i].mbAllocated)
				{
					continue;
				}
				if (maBlocks[i].maBuildOrders == null)
				{
					maBlocks[i].maBuildOrders = new RingBuffer<BuildOrder>(ORDERS_PER_BLOCK, "OrderBlock " + i);
				}
				maBlocks[i].maBuildOrders.Reset();
				maBlocks[i].mOwner = owner;
				maBlocks[i].mbAllocated = true;
				orders = maBlocks[i].maBuildOrders;
				id = i;
				return;
			}

			Debug.LogWarning("Out of order blocks! (" + maBlocks.Length + " in use)");
			orders = null;
			id = -1;
		}
		finally
		{
			Monitor.Exit(mLock);
		}
	}

	public void ReleaseBlock(Segment owner, int id)
	{
		Monitor.Enter(mLock);
		try
		{
			if (!maBlocks[id].mbAllocated || !ReferenceEquals(maBlocks[id].mOwner, owner))
			{
				throw new AssertException("Order block " + id + " released by a segment that does not own it");
			}
			maBlocks[id].mOwner = null;
			maBlocks[id].mbAllocated = false;
		}
		finally
		{
			Monitor.Exit(mLock);
		}
	}
}
