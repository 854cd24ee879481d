/*
 * Loads item definitions from an XML data file into a static array indexed directly by item ID, so
 * looking up an ID is a single index.
 */
using UnityEngine;
using System.IO;

public class ItemEntry {
	public int ItemID;
	public string Name;
	public string Plural;
	public ItemType Type;
	public SpawnableObjectEnum Object;
	
	public string Sprite;
	public string Atlas;
	
	public int MaxDurability = 1;
	public int MaxStack = 100;
	
	public static ItemEntry[] mEntries;
	public static bool mbEntriesLoaded = false;
	
	public static int IronDust = 1;
	
	public static int PowerCoil = 100;
	
	public static string ITEM_DATA_FILE = "Items.xml";
	public static void LoadEntries() {
		// The path is relative: on systems using '/' as separator it reads Default/Data/Items.xml.
		string lFullPath = "Default" + Path.DirectorySeparatorChar + "Data" + Path.DirectorySeparatorChar + ITEM_DATA_FILE;
		
		ItemEntry[] lEntries = (ItemEntry[])XMLParser.ReadXML(lFullPath,typeof(ItemEntry[]));
		
		//Find the hightest ID, to build the ID to Entry lookup, which is O(1), instead of O(n).
		int lnHighestID = 0;
		for(int i = 0; i < lEntries.Length; i++)
		{
			if(lnHighestID < lEntries[i].ItemID)
				lnHighestID = lEntries[i].ItemID;
		}
		
		// The array has highest ID plus one slots: IDs 1 and 100 give 101 slots, and every slot
		// without an entry stays null.
		mEntries = new ItemEntry[lnHighestID + 1];
		int lnDuplicates = 0;
		for(int i = 0; i < lEntries.Length; i++)
		{
			if(mEntries[lEntries[i].ItemID] != null)
			{
				Debug.LogError(string.Format("Duplicate item ID {0}!: item '{1}' shares ID with '{2}'",
													lEntries[i].ItemID,
													lEntries[i].Name,
													mEntries[lEntries[i].ItemID].Name));
				lnDuplicates ++;
			}
			// On a duplicate ID the later entry replaces the earlier one after the error is
			// logged.
			mEntries[lEntries[i].ItemID] = lEntries[i];
		}
		Debug.Log(string.Format("Read {0} item data entries with {1} duplicates",lEntries.Length,lnDuplicates));
		
		// Set only after the array is filled; ItemManager checks it before lookups.
		mbEntriesLoaded = true;
	}
}
