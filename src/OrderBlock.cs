/*
 * A ring buffer of build orders, tied to an owning Segment and an allocation flag.
 */
using UnityEngine;

public struct OrderBlock
{
    public RingBuffer<BuildOrder> maBuildOrders;
	
	public Segment mOwner;
	public bool mbAllocated;
}
