using System.IO;
using UnityEngine;

public class ItemFile {

	public ItemFile()
	{
		
	}
	
	/// <summary>
	/// Record layout: bool present, int ID, int version, int custom length, then the custom bytes.
	/// A null item writes only false.
	/// </summary>
	public void SerialiseItem(ItemBase item, BinaryWriter writer)
	{
		if(item == null)
		{
			writer.Write(false);
			return;
		}
		
		writer.Write(true);
		writer.Write(item.mnItemID);
		writer.Write(item.GetVersion());
		long lCustomDataLen = writer.BaseStream.Position;
		// This placeholder is patched after the custom data is written, once its size is known.
		writer.Write(0);

		item.Write(writer);
		
		long lPosition = writer.BaseStream.Position;
		
		// The length excludes its own 4-byte field, so a cube stack gives 8. With no custom data
		// the 0 placeholder stays.
		int lLength = (int)(lPosition - lCustomDataLen - 4);
		if(lLength > 0)
		{
			writer.BaseStream.Seek(lCustomDataLen,SeekOrigin.Begin);
			writer.Write(lLength);
			writer.BaseStream.Seek(lPosition,SeekOrigin.Begin);
		}
	}
	/* PRECONDITIONS: 
	 * The Itemmanager must be created since it provides the SpawnItem() method.
	 */
	public ItemBase DeserialiseItem(BinaryReader reader)
	{
		bool lbThere = reader.ReadBoolean();
		if(!lbThere)
			return null;
		
		int lItemID = reader.ReadInt32();
		// The item is created from its ID before any custom data is read, so Read fills a fresh
		// instance of the right type.
		ItemBase lItem = ItemManager.instance.SpawnItem(lItemID);
		//Custom item data has a length and a version, so that it can be skipped and so it can be updated separately from other items.
		int lDataVersion = reader.ReadInt32();
		int lDataLength = reader.ReadInt32();
		
		if(lDataLength > 0)
		{
			//This is just a data integritity check - otherwise we've gone severely out of sync somewhere.
			
			long lRealLength = reader.BaseStream.Position + lDataLength;
			lItem.Read(reader,lDataVersion);

			// If Read used a different number of bytes, this seeks to the declared end so the next
			// record stays aligned.
			if(reader.BaseStream.Position != lRealLength)
			{
				Debug.Log("Item read mismatch for item type " + lItem.mType + ", ID: " + lItem.mnItemID);
				reader.BaseStream.Seek(lRealLength,SeekOrigin.Begin);
			}
		}
		Debug.Log("read " + lDataLength + " custom bytes for itemtype " + lItem.mType);
		return lItem;
	}
}
