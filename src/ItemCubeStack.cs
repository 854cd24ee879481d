/*
 * An item holding an amount of one cube type and value, serialised as two unsigned 16-bit fields
 * followed by a 32-bit amount.
 */
using UnityEngine;
using System.IO;

public class ItemCubeStack : ItemBase{	
	public ushort mCubeType;
	public ushort mCubeValue;
	
	public int mnAmount;
	
	/// <summary>
	/// Passes entry ID 0 to the base, so the cube fields, not the ID, tell these stacks apart.
	/// </summary>
	public ItemCubeStack(ushort cubeType, ushort cubeValue, int amount) : base(ItemType.ItemCubeStack, 0) {
		mCubeType = cubeType;
		mCubeValue = cubeValue;

		mnAmount = amount;
	}
	
	/// <summary>
	/// Fields must be read in the same order that Write emits them; the version argument is
	/// ignored.
	/// </summary>
	public override void Read(BinaryReader reader, int itemVersion)
	{
		mCubeType = reader.ReadUInt16();
		mCubeValue = reader.ReadUInt16();
		mnAmount = reader.ReadInt32();
	}
	
	public override void Write(BinaryWriter writer)
	{
		writer.Write(mCubeType);
		writer.Write(mCubeValue);
		writer.Write(mnAmount);
	}
}
