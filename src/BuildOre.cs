/*
 * Plain crafting data: CraftData holds a tier, the craftable object, whether it can be crafted
 * anywhere, help text, and a list of BuildOreCost entries.
 */
using System.Collections.Generic;

public class BuildOreCost {
	public ushort mType;
	public uint mCost;
	
	// default is -1 (no item)
	public int mItemType = -1; 
}

public class CraftData {
	public ushort mTier;
	public ushort mCraftableObject;
	public List<BuildOreCost> maCosts;

	public bool mbCanCraftAnywhere;
	
	public string mDescription = "Information about this block goes here";
	public string mHandyHint = "Handy hint about this block goes here";
}
