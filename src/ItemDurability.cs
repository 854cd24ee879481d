using UnityEngine;
using System.IO;

//Effectively the same as an Item single, but can also have a durability of its data.
public class ItemDurability : ItemBase{
	
	public int mnCurrentDurability;
	public int mnMaxDurability;
	
	public ItemDurability(int itemEntryID, int current, int max) : base(ItemType.ItemDurability,itemEntryID) {
		mnCurrentDurability = current;
		mnMaxDurability = max;
	}
	
	/// <summary>
	/// This reads in the same order Write uses, current then max, for 8 bytes. Swapping the order
	/// would exchange the two values on load.
	/// </summary>
	public override void Read(BinaryReader reader, int itemVersion)
	{
		mnCurrentDurability = reader.ReadInt32();
		mnMaxDurability = reader.ReadInt32();
	}
	
	public override void Write(BinaryWriter writer)
	{
		writer.Write(mnCurrentDurability);
		writer.Write(mnMaxDurability);
	}
}
