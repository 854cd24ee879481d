/*
 * Singleton that loads item definitions, creates item instances from entry IDs and tracks items
 * dropped into the world. Constructing it loads the entries and publishes the instance that
 * ItemFile.DeserialiseItem calls SpawnItem on. Dropped items live in mDroppedItems as wrappers.
 * LowFrequencyUpdate moves each one through falling and grounded states, and UpdateCollision pulls
 * grounded items toward a point, where they are collected or discarded.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemManager
{
	public static ItemManager instance;
	
	public List<GameObjectWrapper> mDroppedItems;
	
	public ItemFile mItemFile;
	
	public ItemManager()
	{
		// Entries must load before anything spawns or drops items, because those methods index
		// ItemEntry.mEntries.
		ItemEntry.LoadEntries();
		mDroppedItems = new List<GameObjectWrapper>();
		mItemFile = new ItemFile();
		// The instance is assigned last, after the entries have loaded and the list and file
		// helper exist.
		instance = this;
	}
	
	public int GetIDFromName (string lName)
	{
		if(!ItemEntry.mbEntriesLoaded)
			throw new System.Exception("Items weren't loaded yet fool!");
		
		// Linear scan over the sparse array that skips null slots. The first case-insensitive
		// match under the current culture wins, so with duplicate names the lowest ID is returned.
		for(int i = 0; i < ItemEntry.mEntries.Length; i++)
		{
			if(ItemEntry.mEntries[i] == null)
				continue;
			
			if(ItemEntry.mEntries[i].Name.Equals(lName,System.StringComparison.CurrentCultureIgnoreCase))
			{
				return ItemEntry.mEntries[i].ItemID;
			}
		}
		Debug.LogError("ItemManager failed to find [" + lName + "]");
		// Returns -1 instead of throwing when no name matches, so callers must check the result.
		return -1;
	}
	
	public ItemBase SpawnItem(int itemID)
	{
		if(itemID < 0)
			throw new System.Exception("Illegal item Spawn" + itemID);
		if(itemID >= ItemEntry.mEntries.Length)
			throw new System.Exception("Illegal item Spawn" + itemID);
		
		if(!ItemEntry.mbEntriesLoaded)
			throw new System.Exception("Items weren't loaded yet fool!");
		
		ItemEntry lEntry = ItemEntry.mEntries[itemID];
		
		if(lEntry == null)
			throw new System.Exception("Item with id " + itemID + " doesn't exist!");
		
		// Stack items start with amount 1 and durability items at full durability: MaxDurability
		// 50 gives current 50 of 50. Other types, including cube stacks made by SpawnCubeStack,
		// throw.
		switch(lEntry.Type)
		{
			case ItemType.ItemSingle:
				return new ItemSingle(lEntry.ItemID);
			case ItemType.ItemStack:
				return new ItemStack(lEntry.ItemID, 1);
			case ItemType.ItemDurability:
				return new ItemDurability(lEntry.ItemID, lEntry.MaxDurability,lEntry.MaxDurability);
			default: throw new System.NotImplementedException("No support to spawn item type: " + lEntry.Type);
			
		}
	}
	
	/* Client only */
	public ItemCubeStack SpawnCubeStack (ushort cubeType, ushort cubeValue, int amount)
	{
		ItemCubeStack lStack = new ItemCubeStack(cubeType,cubeValue,amount);
		return lStack;
	}
	
	public GameObjectWrapper DropItem(ItemBase item, long x, long y, long z)
	{
		// Finds the segment holding the block coordinates, then delegates to the segment overload.
		return DropItem(WorldScript.instance.GetSegment(x,y,z),item,x,y,z);
	}
	
	public GameObjectWrapper DropItem(Segment s, ItemBase item, long x, long y, long z)
	{
		if(!ItemEntry.mbEntriesLoaded)
			throw new System.Exception("Items weren't loaded yet fool!");
		
		ItemEntry lEntry = ItemEntry.mEntries[item.mnItemID];
		
		if(lEntry == null)
			throw new System.Exception("Item with id " + item.mnItemID + " doesn't exist!");
		
		// The entry's Object field picks which spawnable object represents the item in the world.
		GameObjectWrapper lGameObject = SpawnableObjectManagerScript.instance.SpawnObject(
															s,
															eGameObjectWrapperType.Item, 
															lEntry.Object,
															x,
															y,
															z,
															(byte)65);
		
		// The attached item data carries the ground flag, velocity and timers that UpdateItem and
		// UpdateCollision use.
		lGameObject.mItemData = new GameObjectWrapperItemData(item);
		
		mDroppedItems.Add(lGameObject);
		
		return lGameObject;
	}
	public void LowFrequencyUpdate()
	{
		for(int i = 0; i < mDroppedItems.Count; i++)
		{
			UpdateItem(mDroppedItems[i]);
		}
	}
	
	/// <summary>
	/// Compared against squared distance, so 262144 is 512 squared: items more than 512 units away
	/// are removed.
	/// </summary>
	public const float mrDumpRange = 262144; //512m, *512=262144
	public GameObjectWrapper UpdateCollision(Vector3 lPos, float lrMagRange, float lrMagStrength, float lrCollectRange)
	{
		// Both ranges are squared once so that each item can be compared with sqrMagnitude,
		// without a square root.
		lrMagRange *= lrMagRange;
		lrCollectRange *= lrCollectRange;
		for(int i = 0; i < mDroppedItems.Count; i++)
		{
			GameObjectWrapper wrapper = mDroppedItems[i];
			
			GameObjectWrapperItemData idata = wrapper.mItemData;
			
			// Only grounded items that have accumulated at least 2 of awake time are attracted or
			// collected.
			if(!idata.mbOnGround)
				continue;
			
			if(idata.mrAwakeTime < 2)
				continue;
			
			Vector3 ldelta = lPos - wrapper.mUnityPosition;
			float lrDistSqr = ldelta.sqrMagnitude; 
			if(lrDistSqr < lrMagRange)
			{
				// The pull falls linearly from full strength at the point to zero at the edge.
				// With a range of 4 (16 squared) and an item at squared distance 4, the pull is (1
				// - 0.25) times the strength.
				float lrMag = lrDistSqr / lrMagRange;
				lrMag = 1 - lrMag;
				lrMag *= lrMagStrength;
				
				ldelta.Normalize();
				
				idata.mVelocity += lrMag * ldelta;
				
				if(lrDistSqr < lrCollectRange)
				{
					// At most one item is collected per call; it is cleared from the world and the
					// list and returned at once.
					SpawnableObjectManagerScript.instance.ClearObject(wrapper);
					mDroppedItems.RemoveAt(i);
					i--;
					return wrapper;
				}
			}
			else
			{
				// Items outside the magnet range are removed once they are beyond the dump range
				// or their life has run out.
				if(lrDistSqr > mrDumpRange)
				{
					SpawnableObjectManagerScript.instance.ClearObject(wrapper);
					mDroppedItems.RemoveAt(i);
					// Stepping i back keeps the loop from skipping the element that shifted into
					// this slot.
					i--;
				}
				else if(idata.mrLifeRemaining < 0)
				{
					SpawnableObjectManagerScript.instance.ClearObject(wrapper);
					mDroppedItems.RemoveAt(i);
					i--;
				}
			}
		}
		
		return null;
	}
	
	public const float mrGravity = -5f;
	public const float mrFloorOffset = 0.25f;
	public const float mrSpeed = 0.0125f;
	public void UpdateItem(GameObjectWrapper wrapper)
	{
		if(wrapper == null)
			return;
		
		GameObjectWrapperItemData idata = wrapper.mItemData;

		// Both timers advance on every update, whether the item is falling or grounded.
		idata.mrAwakeTime += GameManager.mrPreviousUpdateTimeStep;
		idata.mrLifeRemaining -= GameManager.mrPreviousUpdateTimeStep;
		
		if(idata.mbOnGround)
		{
			// Grounded items only drift by the velocity that UpdateCollision adds, and they skip
			// the cube checks below.
			if(idata.mVelocity != Vector3.zero)
			{
				Vector3 ldv = idata.mVelocity * GameManager.mrPreviousUpdateTimeStep;
				wrapper.mUnityPosition += ldv;
			}
			return;
		}
		
		Vector3 lDeltaV = idata.mVelocity * GameManager.mrPreviousUpdateTimeStep;
		Vector3 lCheckPosition = wrapper.mUnityPosition;
		lCheckPosition += lDeltaV;
		// The probe point is the next position lowered by the floor offset, so the cube under the
		// item is tested rather than its centre.
		lCheckPosition.y -= mrFloorOffset;
		
		long lx, ly, lz;
		WorldScript.instance.mPlayerFrustrum.GetCoordsFromUnity(lCheckPosition,out lx,out ly, out lz);
		ushort lType = WorldScript.instance.GetCube(lx,ly,lz);
		
		// In an unloaded segment the item neither moves nor changes velocity this update.
		if(lType == eCubeTypes.Null)
		{
			Debug.Log("Item in null segment");
		}
		else if(CubeHelper.IsTypeConsideredPassable(lType))
		{
			// A passable cube accepts the move and applies gravity: a step of 0.1 lowers vertical
			// velocity by 0.5.
			wrapper.mUnityPosition = lCheckPosition;
			idata.mVelocity.y += mrGravity * GameManager.mrPreviousUpdateTimeStep;
			
			idata.mrSleepTime = 1;
		}
		else if(idata.mVelocity.y <= 0)
		{
			Debug.Log("Item on ground");
			// A solid cube hit while moving down lands the item, setting its height to the block
			// above the hit cube plus the floor offset.
			idata.mbOnGround = true;
			idata.mVelocity = Vector3.zero;
			Vector3 lGroundPos = WorldScript.instance.mPlayerFrustrum.GetCoordsToUnity(lx,ly+1,lz);
			wrapper.mUnityPosition.y = lGroundPos.y + mrFloorOffset;
		}
		else
		{
			// A solid cube hit while moving up cancels the move and clears all velocity.
			idata.mVelocity = Vector3.zero;
		}
	}
}
