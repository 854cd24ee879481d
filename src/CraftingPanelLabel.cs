/*
 * Drives a crafting panel: once the local player exists, Update calls Init to find its labels by
 * scene name, then UpdateBlueprintList fills seven blueprint slots with recipes from
 * BuildPermissionScript.instance.maCraftData that match mnCurrentTier and are not craft-anywhere.
 * The filtered recipes live in mSearchResults, and a slot maps to a recipe through the slot index
 * plus mnBluePrintScrollOffset. SetBlueprintSlot highlights a slot and shows its title,
 * description and material costs. DoCraft checks the costs with AreMatsAvailable, grants one
 * crafted block and takes the costs. Both need Init to have run, because they rebuild the list
 * through the label arrays it creates.
 */
using UnityEngine;
using System.Collections.Generic;

public class CraftingPanelLabel : MonoBehaviour {

    public static CraftingPanelLabel instance;

    /// <summary>
    /// Number of blueprint slots; Init sizes both slot arrays from it and finds labels numbered 1
    /// up to this count.
    /// </summary>
    int mnNumBlueprints = 7;
    /// <summary>
    /// Highlighted slot index within the visible window, not an index into mSearchResults.
    /// </summary>
    int mnBluePrintHighlight = 0;
    GameObject[] BluePrintTitleLabels;

    UILabel ItemInfo_Title_Label;
    UILabel ItemInfo_Description_Label;

    UILabel[] Materials_Slot_Title_Label;
    UILabel[] Materials_Slot_Quantity_Label;
    UILabel Craft_Count_Label;

    /// <summary>
    /// Recipe shown in each slot, or null when the slot is empty; rebuilt on every
    /// UpdateBlueprintList.
    /// </summary>
    CraftData[] BluePrintCraftEntries;
    /// <summary>
    /// Added to a slot index to reach mSearchResults, so an offset of 0 shows results 0 to 6.
    /// </summary>
    int mnBluePrintScrollOffset = 0;
    List<CraftData> mSearchResults;

    /// <summary>
    /// Only recipes whose mTier equals this value are listed; a change shows after the next
    /// UpdateBlueprintList.
    /// </summary>
    public ushort mnCurrentTier;
    public ManufacturingPlant mSelectedPlant;

    GameObject[] MaterialsHighlightGlow;

    // Use this for initialization
    void Start()
    {
	    // Keeps Update's one-time setup pending until the local player exists; instance gives
	    // other code access to this panel.
	    mbInit = false;
        instance = this;
    }

    public void SetBlueprintSlot( int lnWhich )
    {
        mnBluePrintHighlight = lnWhich;
        // Rebuilds the list first so mSearchResults and the slot colours reflect the current tier
        // and the new highlight before the recipe is read.
        UpdateBlueprintList();

        // Does nothing if the highlighted slot has no recipe, for example when the tier has fewer
        // recipes than the slot index.
        if (mnBluePrintHighlight + mnBluePrintScrollOffset >= mSearchResults.Count)
        {
            return;
        }
        CraftData lData = mSearchResults[mnBluePrintHighlight + mnBluePrintScrollOffset];
        int lnKey = lData.mCraftableObject;
        // If the crafted block has no terrain entry, the title and description keep whatever the
        // previous selection showed.
        if (TerrainData.mEntries[lnKey] != null)
        {
            ItemInfo_Title_Label.text = TerrainData.mEntries[lnKey].Name;
            ItemInfo_Description_Label.text = lData.mDescription;
        }

        // Clears all five material slots so a recipe with fewer costs leaves no stale text; the
        // label arrays have five entries, so recipes are expected to have at most five costs.
        for (int i = 0; i < 5; ++i)
        {
            Materials_Slot_Title_Label[i].text = "--";
            Materials_Slot_Quantity_Label[i].text = "--";
            
        }

        int lnNumMats = lData.maCosts.Count;
        bool lbAreMatsAvailable = AreMatsAvailable(lData);

        for (int i = 0; i < lnNumMats; ++i)
        {
            // Block costs (nonzero mType) show only the required amount; item costs show
            // have/need, e.g. 3 held of 5 needed gives "3/5" in red, while 5 or more held gives
            // green.
            if (lData.maCosts[i].mType != 0)
            {
                string lsName = TerrainData.mEntries[lData.maCosts[i].mType].Name;
                Materials_Slot_Title_Label[i].text = lsName;
                Materials_Slot_Quantity_Label[i].text = lData.maCosts[i].mCost.ToString();
            }
            else
                if (lData.maCosts[i].mItemType != -1)
                {
                    string lsName = ItemEntry.mEntries[lData.maCosts[i].mItemType].Name;
                    Materials_Slot_Title_Label[i].text = lsName;
                    long lnHave = PlayerInventory.instance.GetItemCount(lData.maCosts[i].mItemType);
                    Materials_Slot_Quantity_Label[i].text = lnHave + "/" + lData.maCosts[i].mCost.ToString();

                    bool lbOK = (lnHave >= lData.maCosts[i].mCost);
                    if (lbOK)
                    {
                        Materials_Slot_Quantity_Label[i].color = Color.green;
                    }
                    else
                    {
                        Materials_Slot_Quantity_Label[i].color = Color.red;
                    }                    
                }
                else
                {
                    Debug.Log("Error, crafting item had neither CubeTypes nor Items?");
                }

        }
    }

    /// <summary>
    /// Checks block costs (a nonzero mType) among the inventory's blocks and the others by
    /// mItemType; an empty cost list returns true.
    /// </summary>
    bool AreMatsAvailable(CraftData lData)
    {
        // Returns false at the first cost the inventory cannot cover, so later costs are not
        // checked.
        for (int i = 0; i < lData.maCosts.Count; ++i)
        {
            if (lData.maCosts[i].mType != 0)
            {
                if (!PlayerInventory.instance.Contains(lData.maCosts[i].mType, lData.maCosts[i].mCost))
                {
                    return false;
                }
            }
            else if (PlayerInventory.instance.GetItemCount(lData.maCosts[i].mItemType) < lData.maCosts[i].mCost)
            {
                return false;
            }
        }

        return true;
    }

    int mnCraftNum;
    bool mbInit;
    void Init()
    {
        // Labels must exist in the scene as Blueprints_Slot#1_Title_Label and upward;
        // GameObject.Find returns null otherwise and the GetComponent call then throws.
        BluePrintTitleLabels = new GameObject[mnNumBlueprints];
        BluePrintCraftEntries = new CraftData[mnNumBlueprints];
        for (int i = 0; i < mnNumBlueprints; ++i)
        {
            string lsLabelName = "Blueprints_Slot#" + (i + 1).ToString() + "_Title_Label";
            Debug.Log("Searching " + lsLabelName);
            BluePrintTitleLabels[i] = GameObject.Find(lsLabelName);
            // Placeholder text; Update calls UpdateBlueprintList right after Init, which replaces
            // it with recipe names or "--".
            BluePrintTitleLabels[i].GetComponent<UILabel>().text = "I am blueprint " + i.ToString();
        }

        Materials_Slot_Title_Label = new UILabel[5];
        Materials_Slot_Quantity_Label = new UILabel[5];
        for (int i = 0; i < 5; ++i)
        {
            Materials_Slot_Title_Label[i] = GameObject.Find("Materials_Slot#" + (i+1).ToString() + "_Title_Label").GetComponent<UILabel>();
            Materials_Slot_Title_Label[i].text = "--";
            Materials_Slot_Quantity_Label[i] = GameObject.Find("Materials_Slot#" + (i + 1).ToString() + "_Quantity_Label").GetComponent<UILabel>();
            Materials_Slot_Quantity_Label[i].text = "--";
        }

        ItemInfo_Title_Label = GameObject.Find("ItemInfo_Title_Label").GetComponent<UILabel>();
        ItemInfo_Description_Label = GameObject.Find("ItemInfo_Description_Label").GetComponent<UILabel>();

        Craft_Count_Label = GameObject.Find("Craft_#_Label").GetComponent<UILabel>();
        Craft_Count_Label.text = mnCraftNum.ToString();
    }

    void UpdateBlueprintList()
    {

        //Completely reset the blue print list
        mSearchResults = new List<CraftData>();
        // A fresh list and cleared slots mean recipes from a previous tier or selection never
        // linger.
        for (int i = 0; i < mnNumBlueprints; ++i)
        {
            BluePrintTitleLabels[i].GetComponent<UILabel>().text = "--";
            BluePrintCraftEntries[i] = null;
        }

        //Build a list of blueprints that we are world scoped
        Debug.Log("Searching " + BuildPermissionScript.instance.maCraftData.Count + " crafting reciepes");
        for( int i = 0; i < BuildPermissionScript.instance.maCraftData.Count; ++i )
        {
            // Craft-anywhere recipes are left out of this panel regardless of tier.
            if( BuildPermissionScript.instance.maCraftData[i].mbCanCraftAnywhere )
            {
                continue;
            }

            if( BuildPermissionScript.instance.maCraftData[i].mTier == mnCurrentTier )
            {
                mSearchResults.Add( BuildPermissionScript.instance.maCraftData[i] );
            }
        }

        //Now find the slots we will show in the UI
        Debug.Log("Grepping " + mnNumBlueprints + " search results");
        for( int i = 0; i < mnNumBlueprints; ++i )
        {
            // Example: with 3 matching recipes and offset 0, slots 0 to 2 get recipes 0 to 2,
            // while slots 3 to 6 stay null and show "--".
            int lnIndex = i + mnBluePrintScrollOffset;
            if( lnIndex >= mSearchResults.Count )
            {
                continue;
            }

            BluePrintCraftEntries[i] = mSearchResults[lnIndex];
        }

        //No update the UI
        for (int i = 0; i < mnNumBlueprints; ++i)
        {
            if( BluePrintCraftEntries[i] == null )
            {
                continue;
            }
            BluePrintTitleLabels[i].GetComponent<UILabel>().text = TerrainData.mEntries[BluePrintCraftEntries[i].mCraftableObject].Name;
            // Filled slots are grey and only the slot at mnBluePrintHighlight is drawn white, so
            // an empty highlighted slot shows no highlight.
            BluePrintTitleLabels[i].GetComponent<UILabel>().color = Color.gray;

            if(i == mnBluePrintHighlight)
            {
                BluePrintTitleLabels[i].GetComponent<UILabel>().color = Color.white;
            }
            
        }


    }
	
	// Update is called once per frame
	void Update () {

        // Setup waits until the local player exists and then runs once, building the labels before
        // the first list so the slot arrays exist.
        if (!mbInit)
        {
            if (WorldScript.instance.localPlayerInstance == null)
            {
                return;
            }

            Init();
            UpdateBlueprintList();
            mbInit = true;
        }

	}

    void OnEnable()
    {
        if (mbInit)
        {
            // Reopening the panel refreshes the selected recipe's costs and the list, so have/need
            // counts match any inventory changes made while it was hidden.
            SetBlueprintSlot(mnBluePrintHighlight);
            UpdateBlueprintList();
        }

    }

    /// <summary>
    /// Crafts one unit of the highlighted recipe; does nothing if that slot is empty, like
    /// SetBlueprintSlot.
    /// </summary>
    public void DoCraft()
    {
        if (mnBluePrintHighlight + mnBluePrintScrollOffset >= mSearchResults.Count)
        {
            return;
        }
        CraftData lData = mSearchResults[mnBluePrintHighlight + mnBluePrintScrollOffset];

        int lnKey = lData.mCraftableObject;
        string lsName = "Unknown";

        // The name is only used for log and on-screen messages; "Unknown" stays when the block has
        // no terrain entry.
        if (TerrainData.mEntries[lnKey] != null)
        {
            lsName = TerrainData.mEntries[lnKey].Name;
            Debug.Log("Player has attempted to craft " + lsName);
        }
        else
        {
            Debug.LogError("Player has attempted to craft a non-placeable item - this isn't supported yet!");
        }

        bool lbSuccess = true;
        //Do mats
        bool lbAreMatsAvailable = AreMatsAvailable(lData);

        if (lbAreMatsAvailable)
        {
            Debug.Log("Crafting interface telling machine to start processing");
            // Adds one of the crafted block before the costs are removed; every cost was already
            // checked by AreMatsAvailable just above.
            PlayerInventory.instance.Collect(lData.mCraftableObject, 1);
            UIManager.instance.SetInfoText("Crafted a " + lsName, 1.2f);

            for (int i = 0; i < lData.maCosts.Count; ++i )
            {
                // Same split as AreMatsAvailable: a nonzero mType removes blocks, otherwise the
                // item count is checked again before items are removed.
                if (lData.maCosts[i].mType != 0)
                {
                    PlayerInventory.instance.Remove(lData.maCosts[i].mType, lData.maCosts[i].mCost);
                }
                else if (PlayerInventory.instance.GetItemCount(lData.maCosts[i].mItemType) >= lData.maCosts[i].mCost)
                {
                    PlayerInventory.instance.RemoveItem(lData.maCosts[i].mItemType, (int)(lData.maCosts[i].mCost));
                }
                else
                {
                    //Should NEVER happen
                    Debug.LogError("Error, player didn't have enough resources to craft this. I'll allow it");
                }


            }

            // Refreshes the material counts and colours so the panel reflects the inventory after
            // the costs are taken.
            SetBlueprintSlot(mnBluePrintHighlight);
            UpdateBlueprintList();
        }
        else
        {
            // Nothing is granted or removed when any cost is short; only the message is shown.
            UIManager.instance.SetInfoText("Lacking Mats to craft a " + lsName, 1.8f);
            Debug.Log("Player clicked craft, but they were lacking in moral fibre");
        }

    }
}
