/*
 * One inventory slot holding a cube value, a cube type and an item count.
 */
using UnityEngine;

public struct PlayerInventorySlot
{
	public ushort meCubeValue;
	public ushort meCubeType;
	public int mnCount;
	
}
