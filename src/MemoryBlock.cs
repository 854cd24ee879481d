/*
 * Pairs cube data and cube arrays with an owning Segment and an allocated flag.
 */
using UnityEngine;

public struct MemoryBlock
{
	public CubeData[] maCubeData;
	public ushort[] maCubes;
	
	public Segment mOwner;
	public bool mbAllocated;
}
