/*
 * Lighting operation kinds and an order packing x, y, z and operation into bytes.
 */
using UnityEngine;

public enum LightOperation
{
	Block,
	Hole,
	Source,
	None,
}

public struct LightOrder
{
	public byte x,y,z, operation;
};
