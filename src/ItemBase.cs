/*
 * Abstract item base holding the item type and entry ID; subclasses override the empty Read, Write
 * and version hooks to persist extra data.
 */
using UnityEngine;
using System.IO;

public abstract class ItemBase {
	
	public ItemType mType;
	
	public int mnItemID;
	
	public ItemBase(ItemType type, int entryID){
		mType = type;
		
		mnItemID = entryID;
	}

	public virtual void Read(BinaryReader reader, int itemVersion){}
	public virtual void Write(BinaryWriter writer) {}
	public virtual int GetVersion() {return 0;}
	public virtual void MarkDirty() { }
}
