/*
 * Decides, for the local player, whether a block type may be placed or removed, and crafts a block
 * when it is placed in survival mode. Awake builds the recipe list maCraftData, which
 * GetCraftDataForType, CheckInventoryResources and RemoveInventoryResource each search by block
 * type. CanIBuild chains these through AttemptToCraft, and when a recipe's resources fall short,
 * AttemptToCraft tries a hard-coded cost table for that type. Update shows a hint for the selected
 * build type every fifteenth frame once the world and local player exist. The static checks
 * IsCraftable, IsResource and IsSmeltableOre classify types without touching any state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildPermissionScript : MonoBehaviour 
{
	/// <summary>
	/// Recipes are searched in list order by mCraftableObject, and the first match wins, so a later
	/// entry for the same type is never read.
	/// </summary>
	public List<CraftData> maCraftData;	
	/// <summary>
	/// Set in Awake to the most recent instance, so other code can reach the recipes and checks
	/// without holding a reference.
	/// </summary>
	public static BuildPermissionScript instance;
	
	/// <summary>
	/// Stays false until Update first sees both WorldScript.instance and its local player; once
	/// true it is never reset.
	/// </summary>
	private bool mbReady = false;
	/// <summary>
	/// Counts only frames after readiness; its value modulo 15 paces the hint text.
	/// </summary>
	private int mnUpdates;

	void Awake()
	{
		instance = this;

		// ItemManager.instance and ItemEntry.mEntries must already be filled when this runs,
		// because every cost given by name is resolved through them below.
		maCraftData = new List<CraftData>();
	
		// Each recipe is built in the same order: SetType first, because it creates the empty
		// maCosts list and resets mTier to 0, then the costs, then mTier or flags, then Add. An
		// mTier set before SetType would be overwritten.
		CraftData lData = new CraftData();
		lData.mDescription = "Collects a low amount of energy during the day";
		lData.mHandyHint = "Requires sky clearance!";
		SetType(lData, 506);
		AddCost(lData, "Lithium Bar", 125);
		AddCost(lData, "Gold Bar", 75);
		lData.mTier = 1;
		maCraftData.Add(lData);

		lData = new CraftData();
		lData.mDescription = "Automatically moves resources between hoppers";
		lData.mHandyHint = "Cheap and nasty, but reliable*\n*Not that reliable really.";
		SetType(lData, 510);
		AddCost(lData, "Copper Bar", 15);
		maCraftData.Add(lData);

		lData = new CraftData();
		lData.mDescription = "Burns resources for energy.";
		lData.mHandyHint = "Must be connected to a Storage Hopper";
		SetType(lData, 509);
		AddCost(lData, "Copper Bar", 15);
		AddCost(lData, "Iron Bar", 5);
		maCraftData.Add(lData);

		lData = new CraftData();
		lData.mDescription = "Massive horizontal mining laser";
		lData.mHandyHint = "Use to bore out straight tunnels";
		SetType(lData, 508);
		AddCost(lData, "Lithium Bar", 75);
		AddCost(lData, "Gold Bar", 75);
		AddCost(lData, "Iron Bar", 75);
		lData.mTier = 1;
		maCraftData.Add(lData);

		lData = new CraftData();
		lData.mDescription = "Transmit power at a low rate";
		lData.mHandyHint = "Maximum range : 64";
		SetType(lData, 507);
		AddCost(lData, "Lithium Bar", 15);
		AddCost(lData, "Iron Bar", 5);
		maCraftData.Add(lData);

		lData = new CraftData();
		lData.mDescription = "Stores up to 1,000 power";
		lData.mHandyHint = "Connect to machines to power them";
		SetType(lData, 504);
		AddCost(lData, "Lithium Bar", 15);
		AddCost(lData, "Copper Bar", 15);
		maCraftData.Add(lData);

		lData = new CraftData();
		lData.mDescription = "Automatically extracts ore";
		lData.mHandyHint = "Connect to Hoppers for automatic storage";
		SetType(lData, 503);
		AddCost(lData, "Iron Bar", 15);
		maCraftData.Add(lData);

		lData = new CraftData();
		lData.mDescription = "The centre of your base's power network!";
		lData.mHandyHint = "Combines combustion and solar energy";
		SetType(lData, 502);
		AddCost(lData, "Lithium Bar", 500);
		AddCost(lData, "Gold Bar", 500);
		AddCost(lData, "Copper Bar", 500);
		lData.mTier = 1;
		maCraftData.Add(lData);

		lData = new CraftData();
		lData.mDescription = "Stores upto 100 resources";
		lData.mHandyHint = "Can be connected to other machines for automation";
		SetType(lData, 505);
		AddCost(lData, "Tin Bar", 15);
		AddCost(lData, "Iron Bar", 20);
		maCraftData.Add(lData);

		lData = new CraftData();
		lData.mDescription = "Low grade heating and lighting.";
		lData.mHandyHint = "Caution : Fire is hot!";
		SetType(lData, 20);
		// This is the only recipe built with the ushort overload, so its cost is held as a block
		// type in mType rather than as an item ID, and it is checked through the inventory's
		// block-type calls.
		AddCost(lData, 87, 5);
		// Only this recipe sets the flag; CanIBuild refuses to craft any recipe where it is false.
		lData.mbCanCraftAnywhere = true;
		maCraftData.Add(lData);

		lData = new CraftData();
		lData.mDescription = "Move Resources between StorageHoppers";
		lData.mHandyHint = "Rapid Transfer, high Energy cost";
		SetType(lData, 511);
		AddCost(lData, "Iron Bar", 15);
		AddCost(lData, "Tin Bar", 25);
		AddCost(lData, "Lithium Bar", 8);
		AddCost(lData, "Copper Bar", 15);
		maCraftData.Add(lData);		

		lData = new CraftData();
		lData.mDescription = "Smelts resources into Bars";
		lData.mHandyHint = "T2 item - use the one at your base to start with!";
		SetType(lData, 512);
		AddCost(lData, "Gold Bar", 85);
		AddCost(lData, "Lithium Bar", 55);
		AddCost(lData, "Copper Bar", 45);
		lData.mTier = 1;
		maCraftData.Add(lData);
		
	}
	
	/// <summary>
	/// Must be the first call on a new CraftData: it replaces maCosts with a fresh list, so calling
	/// it after AddCost would drop the costs already added.
	/// </summary>
	void SetType(CraftData lData, ushort lType)
	{
		lData.mTier = 0;
		lData.maCosts = new List<BuildOreCost>();
		lData.mCraftableObject = lType;
	}
	
	void AddCost(CraftData lData, string lItemName, uint lCost)
	{
		// The name is resolved to an item ID here; -1 means the name is unknown, which is logged
		// but still passed on to AddItemCost.
		int lnItem = ItemManager.instance.GetIDFromName(lItemName);
		
		if (lnItem == -1)
		{
			Debug.LogError("Failed to add Crafting Item!" + lItemName);
		}
		
		AddItemCost(lData, lnItem, lCost);
	}
	
	void AddItemCost(CraftData lData, int lnItemID, uint lCost)
	{
		if (lnItemID == -1)
		{
			Debug.LogError("Failed to add Crafting Item!");
		}
		
		if (ItemEntry.mEntries[lnItemID] == null)
		{
			Debug.LogError("Attempted to add Item but it doesn't exist?");
		}
		
		// The entry records only mItemType and mCost; readers treat any mItemType other than -1 as
		// an item cost.
		BuildOreCost lItemCost = new BuildOreCost();
		lItemCost.mItemType = lnItemID;
		lItemCost.mCost = lCost;
		
		lData.maCosts.Add(lItemCost);
	}
	
	/// <summary>
	/// This overload is for block-type costs and records mType instead of an item ID. It relies on
	/// maCosts having already been created by SetType.
	/// </summary>
	void AddCost(CraftData lData, ushort lType, uint lCost)
	{
		if (lData.maCosts == null)
		{
			Debug.LogError("Addcost dun goofed");
		}
		
		BuildOreCost lCosting = new BuildOreCost();
		lCosting.mType = lType;
		lCosting.mCost = lCost;
		lData.maCosts.Add(lCosting);
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Creative mode needs no crafting hints, so nothing is counted or shown there.
		if (WorldScript.meGameMode == eGameMode.eCreative)
		{
			return;
		}
		
		if (!mbReady)
		{
			//This is here to give the world time
			//to initialise from data blocks Unity is loading.
			if (WorldScript.instance == null)
			{
				return;
			}
			
			if (WorldScript.instance.localPlayerInstance == null)
			{
				return;
			}
			mbReady = true;
		}
		
		mnUpdates++;
		
		ushort lbType = WorldScript.instance.localPlayerInstance.mBuildType; 
	
		
		// Runs only on every fifteenth ready frame (counts 15, 30, 45 and so on) and only for
		// types that IsCraftable lists; other build types show nothing here.
		if ((mnUpdates % 15 == 0) && (IsCraftable(lbType)))
		{
			CraftData lData = GetCraftDataForType(lbType);
			if (lData != null)
			{
				string craftables = string.Empty;
				// The text is built as name, description and hint, followed by one of three status
				// lines.
				craftables = TerrainData.mEntries[lbType].Name + "\n";
				craftables += lData.mDescription + "\n";
				craftables += lData.mHandyHint + "\n";
				
				int currentAmount = WorldScript.instance.localPlayerInstance.mInventory.HowMany(lbType);
				// An owned copy is reported first because CanIBuild places from inventory before
				// crafting; resources are checked only when none is stored.
				if (currentAmount > 0)
				{
					//We already have it crafted!
					craftables += currentAmount + " currently stored in inventory\n";
				}
				else
				if (CheckInventoryResources(lbType))
				{
					//We have full resources
					craftables += "You have enough resources to craft this!";
				}
				else
				{
					craftables += "This requires ";
					// A cost may carry a block type, an item ID or both, and each is written
					// separately. For type 506 with no items held, the text becomes "This requires
					// 125 " plus the first item's Plural and ".\n", then "75 " plus the second
					// item's Plural.
					for (int i = 0; i < lData.maCosts.Count; i++)
					{
						ushort lobType = lData.maCosts[i].mType;
						if (lobType != 0)
						{
							craftables += lData.maCosts[i].mCost + " " + GetElementNameFromString(lobType) + ". ";
						}
						
						int lnItemID = lData.maCosts[i].mItemType;
						if (lnItemID != -1)
						{
							string lsItemName = ItemEntry.mEntries[lnItemID].Plural;
							craftables += lData.maCosts[i].mCost + " " + lsItemName + ".\n";
						}
					}
				} 

				  UIManager.instance.SetInfoText(craftables, 0.5f);

			} else
			{
				// Reached for types that IsCraftable accepts but Awake gives no recipe, such as
				// 550 to 557.
				var lticktext = string.Empty ;
				lticktext=TerrainData.mEntries[lbType].Name + " using old crafting system!";
				UIManager.instance.SetInfoText(lticktext, 1.0f);
			}
			
			return;
		}
	}

	/// <summary>
	/// Maps a fixed set of block types to short labels for the requirement text; any other type
	/// reads "??".
	/// </summary>
	private string GetElementNameFromString(ushort lType)
	{
		string sReply = "??";
		if (lType == 84) return "Fe";
		if (lType == 85) return "Li";
		if (lType == 86) return "Au";
		if (lType == 87) return "Coal";
		if (lType == 88) return "Cu";
		if (lType == 89) return "Sn";
		return sReply;
	}	
	
	/// <summary>
	/// Removal is refused only in survival and only for types 502, 512 and 520; every other mode or
	/// type may be removed.
	/// </summary>
	public bool CanIDelete(ushort lCube)
	{
		if (WorldScript.meGameMode == eGameMode.eCreative)
		{
			return true;
		}
		
		if (WorldScript.meGameMode == eGameMode.eSurvival)
		{
			if (lCube == 502)
			{
				return false;
			}
			if (lCube == 512)
			{
				return false;
			}
			if (lCube == 520)
			{
				return false;
			}
			return true;
		}
		return true;
	}
	
	/// <summary>
	/// This is not a pure query: in survival, a true result has already used up one block from the
	/// inventory or the crafting resources, so call it only when the block is really being placed.
	/// Creative and any mode other than survival always allow building.
	/// </summary>
	public bool CanIBuild(ushort lCube)
	{
		if (WorldScript.meGameMode == eGameMode.eCreative)
		{
			return true;
		}
		
		if (WorldScript.meGameMode == eGameMode.eSurvival)
		{
			// This check runs in survival mode and refuses type 501.
			if (IsForbiddenInCreative(lCube))
			{
				return false;
			}
			
			// Resource types are refused before the inventory check, so holding one does not allow
			// placing it.
			if (IsResource(lCube))
			{
				return false;
			}
			
			//If we can get it from inventory
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(lCube, 1))
			{
				WorldScript.instance.localPlayerInstance.mInventory.Remove(lCube, 1);
				return true;
			}
			
			if (IsCraftable(lCube))
			{
				CraftData lCraft = GetCraftDataForType(lCube);
				if (lCraft != null)
				{
					// A recipe without mbCanCraftAnywhere cannot be crafted on the spot here; the
					// message names the block instead.
					if (lCraft.mbCanCraftAnywhere == false)
					{
						UIManager.instance.SetInfoText("You need to craft a " + TerrainData.mEntries[lCube].Name + " at your base!", 1.5f);
						return false;
					}
				} else
				{
					// With no recipe, the type still goes on to AttemptToCraft, whose hard-coded
					// branches may cover it.
					Debug.LogError("Object is craftable, but has no craft data?");
				}
				
				if (AttemptToCraft(lCube))
				{
					
					Debug.Log("Crafted " + TerrainData.mEntries[lCube].Name + " ok!");
					return true;
				}
				Debug.Log("Failed to craft " + TerrainData.mEntries[lCube].Name);
				return false;
			}
			return false;
		}
		return true;
	}
	
	private CraftData GetCraftDataForType(ushort lCube)
	{
		// Linear search that returns the first match, or null when Awake made no recipe for the
		// type.
		for (int i = 0; i < maCraftData.Count; i++)
		{
			if (maCraftData[i].mCraftableObject == lCube)
			{
				return maCraftData[i];
			}
		}
		
		return null;
	}
	
	private bool CheckInventoryResources(ushort lCube)
	{
		// Type 0 only triggers a warning; the search below still runs and, with Awake's recipes,
		// finds nothing and returns false.
		if (lCube == 0)
		{
			Debug.LogWarning("Warning, checking for Cube type NULL!");
		}
		for (int i = 0; i < maCraftData.Count; i++)
		{
			if (maCraftData[i].mCraftableObject == lCube)
			{
				//found our data
				for (int j = 0; j < maCraftData[i].maCosts.Count; j++)
				{
					//We don't have this bit..
					if (maCraftData[i].maCosts[j].mType != 0)
					if (WorldScript.instance.localPlayerInstance.mInventory.Contains(maCraftData[i].maCosts[j].mType, maCraftData[i].maCosts[j].mCost) == false)
					{
						// Reached only when mType is nonzero and the inventory lacks mCost of it,
						// because the unbraced outer if guards the inner one.
						return false;
					}
					
					// An item cost is met when GetItemCount is at least mCost; for example,
					// holding 74 against a cost of 75 fails.
					if (maCraftData[i].maCosts[j].mItemType != -1)
					{
						int lAmountOfItem = WorldScript.instance.localPlayerInstance.mInventory.GetItemCount(maCraftData[i].maCosts[j].mItemType);
						if (lAmountOfItem < maCraftData[i].maCosts[j].mCost)
						{
							return false;
						}
					}
				}
				
				//if we get here we have all resources
				return true;
			}
		}
		//no craft data for this type!?
		return false;
	}
	
	/// <summary>
	/// Removes each cost of the first matching recipe by calling Remove with the entry's mType and
	/// mCost; AttemptToCraft calls CheckInventoryResources first.
	/// </summary>
	private void RemoveInventoryResource(ushort lCube)
	{
		for (int i = 0; i < maCraftData.Count; i++)
		{
			if (maCraftData[i].mCraftableObject == lCube)
			{
				//found our data
				for (int j = 0; j < maCraftData[i].maCosts.Count; j++)
				{
					WorldScript.instance.localPlayerInstance.mInventory.Remove(maCraftData[i].maCosts[j].mType, maCraftData[i].maCosts[j].mCost);	
				}
				
				return;
			}
		}
		Debug.LogError("Failed to locate crafting receipe for " + lCube);
	}
	
	/// <summary>
	/// Tries the maCraftData recipe first. If that fails, it falls through to fixed per-type
	/// branches that check and remove block-type amounts written directly in this method, so
	/// editing a recipe in Awake does not change them.
	/// </summary>
	private bool AttemptToCraft(ushort lCube)
	{
		//check inventory for resources..
		if (CheckInventoryResources(lCube))
		{
			RemoveInventoryResource(lCube);
			Debug.Log("Crafted item ok using new crafting system!");
			return true;
		}
		
		// Each branch checks every amount before removing any, so a shortfall leaves the inventory
		// untouched.
		if (lCube == 510)
		{
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(88, 50) == false)
			{
				return false;
			}
			WorldScript.instance.localPlayerInstance.mInventory.Remove(88, 50);
			return true;
		}
		
		if (lCube == 506)
		{
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(85, 125) == false)
			{
				return false;
			}
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(86, 75) == false)
			{
				return false;
			}
			WorldScript.instance.localPlayerInstance.mInventory.Remove(85, 125);
			WorldScript.instance.localPlayerInstance.mInventory.Remove(86, 75);
			return true;
		}		
		
		if (lCube == 509)
		{
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(88, 75) == false)
			{
				return false;
			}
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(84, 15) == false)
			{
				return false;
			}
			WorldScript.instance.localPlayerInstance.mInventory.Remove(88, 75);
			WorldScript.instance.localPlayerInstance.mInventory.Remove(84, 15);
			return true;
		}		
		
		if (lCube == 508)
		{
			//laser
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(85, 250) == false)
			{
				return false;
			}
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(86, 250) == false)
			{
				return false;
			}
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(84, 250) == false)
			{
				return false;
			}
			WorldScript.instance.localPlayerInstance.mInventory.Remove(85, 250);
			WorldScript.instance.localPlayerInstance.mInventory.Remove(86, 250);
			WorldScript.instance.localPlayerInstance.mInventory.Remove(84, 250);
			return true;
		}
		
		if (lCube == 507)
		{
			//power transmitter
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(85, 75) == false)
			{
				return false;
			}
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(84, 50) == false)
			{
				return false;
			}
			WorldScript.instance.localPlayerInstance.mInventory.Remove(85, 75);
			WorldScript.instance.localPlayerInstance.mInventory.Remove(84, 25);
			return true;
		}
		
		if (lCube == 504)
		{
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(85, 50) == false)
			{
				return false;
			}
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(88, 50) == false)
			{
				return false;
			}
			WorldScript.instance.localPlayerInstance.mInventory.Remove(85, 50);
			WorldScript.instance.localPlayerInstance.mInventory.Remove(88, 50);
			return true;
		}
		
		if (lCube == 503)
		{
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(84, 50) == false)
			{
				return false;
			}
			WorldScript.instance.localPlayerInstance.mInventory.Remove(84, 50);
			return true;
		}
		
		if (lCube == 502)
		{
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(85, 500) == false)
			{
				return false;
			}
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(88, 500) == false)
			{
				return false;
			}
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(86, 500) == false)
			{
				return false;
			}
			WorldScript.instance.localPlayerInstance.mInventory.Remove(85, 50);
			WorldScript.instance.localPlayerInstance.mInventory.Remove(88, 50);
			WorldScript.instance.localPlayerInstance.mInventory.Remove(86, 50);
			return true;
		}
		
		if (lCube == 505)
		{
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(89, 15) == false)
			{
				return false;
			}
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(84, 35) == false)
			{
				return false;
			}
			WorldScript.instance.localPlayerInstance.mInventory.Remove(89, 15);
			WorldScript.instance.localPlayerInstance.mInventory.Remove(84, 35);
			return true;
		}
		
		
		if (lCube == 20)
		{
			if (WorldScript.instance.localPlayerInstance.mInventory.Contains(87, 5) == false)
			{
				return false;
			}
			WorldScript.instance.localPlayerInstance.mInventory.Remove(87, 5);
			return true;
		}
		
		// Types with no branch, such as 511, 512 and 550 to 557, cannot be crafted once the recipe
		// check has failed.
		return false;
	}
	
	/// <summary>
	/// Static list consulted by Update and CanIBuild; types 550 to 557 count as craftable even
	/// though Awake gives them no recipe.
	/// </summary>
	public static bool IsCraftable(ushort lCube)
	{
		if (lCube == 502) return true;
		if (lCube == 503) return true;
		if (lCube == 504) return true;
		if (lCube == 505) return true;
		
		//mining lasers
		if (lCube == 550) return true;
		if (lCube == 551) return true;
		if (lCube == 552) return true;
		if (lCube == 553) return true;
		if (lCube == 554) return true;
		if (lCube == 555) return true;
		if (lCube == 556) return true;
		if (lCube == 557) return true;
		
		if (lCube == 507) return true;
		if (lCube == 20) return true;
		if (lCube == 508) return true;
		if (lCube == 509) return true;
		if (lCube == 510) return true;
		if (lCube == 506) return true;
		if (lCube == 511) return true;
		if (lCube == 512) return true;
		return false;
	}
	
	/// <summary>
	/// Lists the same types as IsResource except 87.
	/// </summary>
	public static bool IsSmeltableOre(ushort lCube)
	{
		if (lCube == 84) return true;
		if (lCube == 85) return true;
		if (lCube == 86) return true;
		if (lCube == 88) return true;
		if (lCube == 89) return true;
		if (lCube == 150) return true;
		if (lCube == 151) return true;
		if (lCube == 90) return true;
		if (lCube == 91) return true;
		if (lCube == 92) return true;
		if (lCube == 93) return true;
		if (lCube == 94) return true;
		if (lCube == 91) return true;
		return false;
	}
	
	/// <summary>
	/// Special Method used in Survival only stops players Crafting bits that we don't want them to...
	/// </summary>
	/// <returns><c>true</c> if this instance is resource the specified lCube; otherwise, <c>false</c>.</returns>
	/// <param name="lCube">L cube.</param>
	
	public static bool IsResource(ushort lCube)
	{
		if (lCube == 84) return true;
		if (lCube == 85) return true;
		if (lCube == 86) return true;
		// 87 is the only type here that IsSmeltableOre does not list.
		if (lCube == 87) return true;
		if (lCube == 88) return true;
		if (lCube == 89) return true;
		if (lCube == 150) return true;
		if (lCube == 151) return true;
		if (lCube == 90) return true;
		if (lCube == 91) return true;
		if (lCube == 92) return true;
		if (lCube == 93) return true;
		if (lCube == 94) return true;
		if (lCube == 91) return true;
		return false;
	}
		
	/// <summary>
	/// Returns true only for 501; CanIBuild consults it in survival mode.
	/// </summary>
	private bool IsForbiddenInCreative(ushort lCube)
	{
		if (lCube == 501) 
		{
			return true;
		}
		return false;
	}
}
