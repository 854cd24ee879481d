/*
 * Keeps a grid of seven tabs by ten slots of block types and values, shows the current tab's row
 * in the HUD, and hands the selected slot to the local player as its build block. Start fills the
 * grid from saved world settings or from the terrain table, then finds the scene's UI objects by
 * name. Each Update syncs visibility, reads tab keys, redraws the row when the static dirty flag
 * is set, polls custom-object previews until their meshes resolve, re-renders one queued design,
 * and applies number keys, PageUp/PageDown and the scroll wheel. Static fields let other code read
 * or edit the grid and call MarkAsDirty to force a redraw.
 */
using UnityEngine;
using System;

public class HotBarManager : MonoBehaviour
{
	public const int NUM_TABS = 7;
	public const int NUM_SLOTS = 10;
	
	/// <summary>
	/// Root panel of the hotbar; Update shows or hides it to follow the screenshot flag and
	/// UIManager.HotBarHidden.
	/// </summary>
	GameObject HotBar;
	/// <summary>
	/// CurrentTab indexes the grid's first dimension (0 to 6) and CurrentBlock the slot (0 to 9);
	/// both are static so other code can read the selection.
	/// </summary>
	public static int CurrentTab;
	public static int CurrentBlock;
	/// <summary>
	/// One object per tab, indexed like CurrentTab; Start leaves only tab 0 active, and each tab
	/// change swaps which one is active.
	/// </summary>
	GameObject[] maTabObjects;

    /// <summary>
    /// Icon and highlight sprite for each of the ten visible slots; both always show the current
    /// tab's row, never the other tabs.
    /// </summary>
    UISprite[] maSlotBlock;
    UISprite[] maSlotHighlight;
    /// <summary>
    /// Block type per [tab, slot]; -1 and 0 are drawn with entry 32's icon, and other values index
    /// TerrainData.mEntries or are custom types.
    /// </summary>
    public static int[,] maBlocks;
    /// <summary>
    /// Value paired with each block type; it picks a value-specific icon, gives the tint for
    /// colourised blocks, and is sent to the player with the type.
    /// </summary>
    public static ushort[,] maBlockValues;
    /// <summary>
    /// Set by MarkAsDirty, tab changes and Start; the next Update redraws the ten slots, resends
    /// the selected block and clears it.
    /// </summary>
    static bool mbBlocksDirty;

    /// <summary>
    /// Assigned in Awake so it is set before this or any other script's Start uses it.
    /// </summary>
    public static HotBarManager instance = null;
    /// <summary>
    /// True while any slot preview is still loading; UpdatePendingPreviews keeps polling until none
    /// is pending.
    /// </summary>
    public bool mbHasDirtyPreviews;
    /// <summary>
    /// Custom-object previews for the current tab's slots, null for ordinary blocks; the index
    /// matches maSlotBlock.
    /// </summary>
    public CustomObjectPreview[] maBlockPreviews;
    /// <summary>
    /// Mesh objects that draw a preview in place of the slot sprite; slot 0 is the scene object and
    /// the other nine are clones made in Start.
    /// </summary>
    public GameObject[] maBlockPreviewObjects;
    /// <summary>
    /// Designs waiting for a re-render, filled by UpdatePreview and taken one per frame by
    /// UpdateChangedDesigns while this flag is set.
    /// </summary>
    bool mbDesignsChanged;
    ConcurrentQueue<CustomObjectDesign> mChangedDesigns;

    /// <summary>
    /// Static so code without a reference can make the next Update redraw the slots and resend the
    /// selected block to the player.
    /// </summary>
    public static void MarkAsDirty()
    {
        mbBlocksDirty = true;
    }

    void Awake()
    {
        instance = this;
    }

	void Start ()
	{
        // The grids are static, so allocating them here replaces any left from an earlier
        // instance.
        maBlocks = new int[NUM_TABS, NUM_SLOTS];
        maBlockValues = new ushort[NUM_TABS, NUM_SLOTS];

        // Default filling reads TerrainData.mEntries, so the table must be loaded before this
        // runs.
        if(!TerrainData.mbEntriesLoaded)
        {
            throw new Exception("Script started before terrain loaded. Was the prefab to instantiate enabled?");
        }
        // Setup preview objects.
        maBlockPreviews = new CustomObjectPreview[NUM_SLOTS];
        maBlockPreviewObjects = new GameObject[NUM_SLOTS];
        // The template preview must exist in the scene because the other nine are cloned from it.
        maBlockPreviewObjects[0] = GameObject.Find("Hotbar Detail Block Preview Mesh");
        if(maBlockPreviewObjects[0]==null)
        {
            throw new Exception("Could not find hotbar preview object");
        }
        // Each clone is shifted right by its index times 0.1535, e.g. slot 3 sits 0.4605 right of
        // the template; i % width equals i because i stays below 10.
        for (int i=1;i<NUM_SLOTS;++i)
        {
            float kfWidth = 0.1535f;
            int width = NUM_SLOTS;
            Vector3 displacement = Vector3.zero;
            displacement.x = (i % width) * kfWidth;

            maBlockPreviewObjects[i] = (GameObject)Instantiate(maBlockPreviewObjects[0], maBlockPreviewObjects[0].transform.position + displacement, maBlockPreviewObjects[0].transform.rotation);
            // Clones share the template's parent so they sit in the same part of the UI hierarchy.
            maBlockPreviewObjects[i].transform.parent = maBlockPreviewObjects[0].transform.parent;
        }
        for (int i = 0; i < NUM_SLOTS; ++i)
        {
            // Appends 1-based slot numbers, so the template's name also gets 1 appended.
            maBlockPreviewObjects[i].name += (i + 1).ToString();
            maBlockPreviewObjects[i].transform.localScale = new Vector3(50, 50, 50);

            // All preview meshes start hidden; the slot sprite shows until a preview mesh is
            // ready.
            maBlockPreviewObjects[i].SetActive(false);
        }
        // Saved hotbar config is used whenever player world data has loaded; otherwise the grid is
        // built from the terrain table.
        if(!WorldScript.instance.mPlayerWorldSettings.mbDataLoaded)
        {
            FillDefaultBlocks();
        }
        else
        {
            FillSavedBlocks();
        }

        // GameObject.Find returns only active objects, so the panel must be enabled when Start
        // runs.
        HotBar = GameObject.Find("Hotbar_Bottom_Panel");

        if (HotBar == null)
        {
            Debug.LogError("Can't find Hotbar_Bottom_Panel - is it disabled?");
        }

        Debug.Log("*** Intialising HotBar ***");

        maTabObjects = new GameObject[NUM_TABS];
        maTabObjects[0] = GameObject.Find("Hotbar_Tab1");
        maTabObjects[1] = GameObject.Find("Hotbar_Tab2");
        maTabObjects[2] = GameObject.Find("Hotbar_Tab3");
        maTabObjects[3] = GameObject.Find("Hotbar_Tab4");
        maTabObjects[4] = GameObject.Find("Hotbar_Tab5");
        maTabObjects[5] = GameObject.Find("Hotbar_Tab6");
        maTabObjects[6] = GameObject.Find("Hotbar_Tab7");

        // Every tab is hidden here and only the current one is shown again below.
        maTabObjects[0].SetActive(false);
        maTabObjects[1].SetActive(false);
        maTabObjects[2].SetActive(false);
        maTabObjects[3].SetActive(false);
        maTabObjects[4].SetActive(false);
        maTabObjects[5].SetActive(false);
        maTabObjects[6].SetActive(false);

        // Index n must hold slot n+1's sprite because Update and the key bindings address slots by
        // index.
        maSlotBlock = new UISprite[NUM_SLOTS];
        maSlotBlock[0] = GameObject.Find("Hotbar_Slot1_Block").GetComponent<UISprite>();
        maSlotBlock[1] = GameObject.Find("Hotbar_Slot2_Block").GetComponent<UISprite>();
        maSlotBlock[2] = GameObject.Find("Hotbar_Slot3_Block").GetComponent<UISprite>();
        maSlotBlock[3] = GameObject.Find("Hotbar_Slot4_Block").GetComponent<UISprite>();
        maSlotBlock[4] = GameObject.Find("Hotbar_Slot5_Block").GetComponent<UISprite>();
        maSlotBlock[5] = GameObject.Find("Hotbar_Slot6_Block").GetComponent<UISprite>();
        maSlotBlock[6] = GameObject.Find("Hotbar_Slot7_Block").GetComponent<UISprite>();
        maSlotBlock[7] = GameObject.Find("Hotbar_Slot8_Block").GetComponent<UISprite>();
        maSlotBlock[8] = GameObject.Find("Hotbar_Slot9_Block").GetComponent<UISprite>();
        maSlotBlock[9] = GameObject.Find("Hotbar_Slot10_Block").GetComponent<UISprite>();

        maSlotHighlight = new UISprite[NUM_SLOTS];
        maSlotHighlight[0] = GameObject.Find("Hotbar_Slot1_Highlight").GetComponent<UISprite>();
        maSlotHighlight[1] = GameObject.Find("Hotbar_Slot2_Highlight").GetComponent<UISprite>();
        maSlotHighlight[2] = GameObject.Find("Hotbar_Slot3_Highlight").GetComponent<UISprite>();
        maSlotHighlight[3] = GameObject.Find("Hotbar_Slot4_Highlight").GetComponent<UISprite>();
        maSlotHighlight[4] = GameObject.Find("Hotbar_Slot5_Highlight").GetComponent<UISprite>();
        maSlotHighlight[5] = GameObject.Find("Hotbar_Slot6_Highlight").GetComponent<UISprite>();
        maSlotHighlight[6] = GameObject.Find("Hotbar_Slot7_Highlight").GetComponent<UISprite>();
        maSlotHighlight[7] = GameObject.Find("Hotbar_Slot8_Highlight").GetComponent<UISprite>();
        maSlotHighlight[8] = GameObject.Find("Hotbar_Slot9_Highlight").GetComponent<UISprite>();
        maSlotHighlight[9] = GameObject.Find("Hotbar_Slot10_Highlight").GetComponent<UISprite>();


        // Start always opens on tab 0, while CurrentBlock keeps whatever static value it already
        // held.
        CurrentTab = 0;
        maTabObjects[CurrentTab].SetActive(true);

        // Makes the first Update draw the row and send the selected block to the player.
        mbBlocksDirty = true;

        // Created last, so UpdatePreview must only be called after Start has run.
        mChangedDesigns = new ConcurrentQueue<CustomObjectDesign>();
    }

    void FillDefaultBlocks()
    {
        // Scans TerrainData.mEntries from index 2 upward, skipping null or hidden entries. There is
        // no bounds check, so the table must hold enough visible entries for all 70 slots.
        int lCurrentIndex = 1;
        for(int lTab=0;lTab<NUM_TABS;++lTab)
        {
            for(int lSlot=0;lSlot<NUM_SLOTS;++lSlot)
            {
                TerrainDataEntry lEntry;
                while(true)
                {
                    lCurrentIndex++;
                    lEntry = TerrainData.mEntries[lCurrentIndex];
                    if (lEntry == null) continue;
                    if (lEntry.Hidden) continue;
                    break;
                }
                // The found index becomes the block type and its DefaultValue the value, so slots
                // fill in table order across tabs: tab 0 slot 0 gets the first visible entry from
                // index 2, slot 1 the next, and so on through tab 6.
                maBlocks[lTab,lSlot] = lCurrentIndex;
                maBlockValues[lTab,lSlot] = lEntry.DefaultValue;
            }
        }
        // Survival overrides the first eight slots of tab 0 with fixed block types and value 0;
        // slots 8 and 9 keep the scanned entries.
        if(WorldScript.meGameMode == eGameMode.eSurvival)
        {
            maBlocks[0,0] =502;
            maBlockValues[0,0] = 0;
            maBlocks[0,1] =20;
            maBlockValues[0,1] = 0;
            maBlocks[0,2] =503;
            maBlockValues[0,2] = 0;
            maBlocks[0,3] =505;
            maBlockValues[0,3] = 0;
            maBlocks[0,4] =504;
            maBlockValues[0,4] = 0;
            maBlocks[0,5] =509;
            maBlockValues[0,5] = 0;
            maBlocks[0,6] =507;
            maBlockValues[0,6] = 0;
            maBlocks[0,7] =506;
            maBlockValues[0,7] = 0;
        }
    }

    /// <summary>
    /// Copies both saved grids element by element, so each must be at least 7 by 10.
    /// </summary>
    void FillSavedBlocks()
    {
        for(int lTab=0;lTab<NUM_TABS;++lTab)
        {
            for(int lSlot=0;lSlot<NUM_SLOTS;++lSlot)
            {
                maBlocks[lTab, lSlot] = WorldScript.instance.mPlayerWorldSettings.maHotbarConfigCubeTypes[lTab, lSlot];
                maBlockValues[lTab, lSlot] = WorldScript.instance.mPlayerWorldSettings.maHotbarConfigCubeValues[lTab, lSlot];
            }
        }
    }

	// Update is called once per frame
    void Update ()
    {
		// While the screenshot flag is set the panel is hidden every frame; once it clears, the
		// branch below shows it again unless the hotbar is hidden.
		if (HUDManager.mbHideHUDForScreenshot) {
			HotBar.SetActive(false);
		}
		else {
			// SetActive is called only on a mismatch, not every frame.
			if (UIManager.HotBarHidden && HotBar.activeSelf) {
				HotBar.SetActive(false);
			}
	
			if (!UIManager.HotBarHidden && !HotBar.activeSelf) {
				HotBar.SetActive(true);
			}
		}

        // Tab keys are handled before the redraw so a tab switch is drawn in the same frame.
        UpdateCurrentTab();
        
        if(mbBlocksDirty)
        {
            mbBlocksDirty = false;
            for (int n = 0; n < NUM_SLOTS; n++)
            {
                int lnBlock = maBlocks[CurrentTab, n];
                ushort lValue = maBlockValues[CurrentTab, n];
                // Trace for a stored -1: alpha is set to 1, then the type becomes 0 and then 32,
                // so entry 32's icon is drawn; 0 takes the same path without the alpha change.
                if(lnBlock == -1)
                {
                    maSlotBlock[n].alpha = 1;
                }
                // Resetting the fill draws the icon in full; the loop at the end of Update grows
                // the fill each frame.
                maSlotBlock[n].fillAmount = 1.0f;
                if(lnBlock<0)
                {
                    lnBlock = 0;
                }
                if(lnBlock==0)
                {
                    lnBlock = 32;
                }
                // A null entry means the type is not a terrain block; custom types are shown
                // through a design preview instead.
                if(TerrainData.mEntries[lnBlock]==null)
                {
                    if(CubeHelper.IsCustom(lnBlock))
                    {
                        // A design ID of -1 means no design maps to this cube, and the slot shows
                        // a red placeholder.
                        int lDesignID = CustomObjectManager.instance.GetDesignIDFromCube((ushort)lnBlock);
                        if(lDesignID!=-1)
                        {
                            var preview = maBlockPreviews[n];
                            // A new preview is requested when the slot has none, shows another
                            // design, or for design ID 0 shows a different file name; otherwise
                            // the existing preview is kept.
                            string lFilename = CustomObjectManager.instance.GetFileNameForBuildableSlot(lnBlock);
                            // Change to new preview
                            if(preview==null||preview.mnDesignID!=lDesignID
                                ||(preview.mFilename!=null && lDesignID==0 && !preview.mFilename.Equals(lFilename)))
                            {
                                if(preview!=null)
                                {
                                    CustomObjectPreviewManager.instance.ClearPreview(preview);
                                }
                                // Design ID 0 previews are fetched by file name and others by ID;
                                // until one is ready the mesh stays hidden and a white placeholder
                                // sprite shows.
                                maBlockPreviews[n] = preview = (lDesignID == 0) ? CustomObjectPreviewManager.instance.GetPreview(lFilename) : CustomObjectPreviewManager.instance.GetPreview(lDesignID);

                                maBlockPreviewObjects[n].SetActive(false);
                                maSlotBlock[n].enabled = true;
                                maSlotBlock[n].spriteName = "Workshop Placement";
                                maSlotBlock[n].color = Color.white;
                            }
                            // Set even when the preview is kept, so the mesh is re-applied after
                            // every redraw.
                            mbHasDirtyPreviews = true;
                        }
                        else
                        {
                            maSlotBlock[n].spriteName = "Workshop Placement";
                            maSlotBlock[n].color = Color.red;
                        }
                    }
                    else
                    {
                        Debug.Log("Can't find cube index " + lnBlock);
                    }
                }  
                else
                {
                    // Ordinary block: any preview left in this slot is released and its mesh
                    // hidden so the sprite shows.
                    var preview = maBlockPreviews[n];
                    if(preview!=null)
                    {
                        CustomObjectPreviewManager.instance.ClearPreview(preview);
                        maBlockPreviews[n] = null;
                    }
                    maBlockPreviewObjects[n].SetActive(false);
                    maSlotBlock[n].enabled = true;
                    TerrainDataEntry lEntry = TerrainData.mEntries[lnBlock];
                    string lSprite = GetSpriteName(lEntry,lValue);
                    maSlotBlock[n].spriteName = lSprite;
                    Color lColor = Color.white;
                    // Colourised blocks keep their paint in the value, which PlayerPainter turns
                    // into the tint.
                    if(CubeHelper.IsColorised(lnBlock))
                    {
                        lColor = PlayerPainter.FromValue(lValue);
                    }
                    maSlotBlock[n].color = lColor;
                    // A sprite name missing from the atlas is tinted red so the gap is visible.
                    if(maSlotBlock[n].GetAtlasSprite()==null)
                    {
                        Debug.LogWarning("WARNING: Missing block "+lSprite+" in atlas!");
                        maSlotBlock[n].color = Color.red;
                    }
                    
                }
            }

            // The selected slot may now hold a different block, so the player's build block is
            // resent.
            SetPlayerBlock();
        }

        // Polling repeats each frame until every slot's preview is ready or failed.
        if (mbHasDirtyPreviews)
        {
            UpdatePendingPreviews();
        }

        if (mbDesignsChanged)
        {
            UpdateChangedDesigns();
        }


        // Keys 1 to 9 select slots 0 to 8 and key 0 selects slot 9; if several are pressed in one
        // frame the last one checked wins.
        if ( Input.GetKeyDown(KeyCode.Alpha1))
        {	
            CurrentBlock = 0;
            SetPlayerBlock();
        }
        if ( Input.GetKeyDown(KeyCode.Alpha2))
        {
            CurrentBlock = 1;
            SetPlayerBlock();
        }
        if ( Input.GetKeyDown(KeyCode.Alpha3))
        {
            CurrentBlock = 2;
            SetPlayerBlock();
        }
        if ( Input.GetKeyDown(KeyCode.Alpha4))
        {
            CurrentBlock = 3;
            SetPlayerBlock();
        }
        if ( Input.GetKeyDown(KeyCode.Alpha5))
        {
            CurrentBlock = 4;
            SetPlayerBlock();
        }
        if ( Input.GetKeyDown(KeyCode.Alpha6))
        {
            CurrentBlock = 5;
            SetPlayerBlock();
        }
        if ( Input.GetKeyDown(KeyCode.Alpha7))
        {
            CurrentBlock = 6;
            SetPlayerBlock();
        }
        if ( Input.GetKeyDown(KeyCode.Alpha8))
        {
            CurrentBlock = 7;
            SetPlayerBlock();
        }
        if ( Input.GetKeyDown(KeyCode.Alpha9))
        {
            CurrentBlock = 8;
            SetPlayerBlock();
        }
        if ( Input.GetKeyDown(KeyCode.Alpha0))
        {
            CurrentBlock = 9;
            SetPlayerBlock();
        }

        // Moving past slot 9 wraps to slot 0 of the next tab, and tab 6 wraps to tab 0;
        // ChangeCurrentTab sends the block then, so SetPlayerBlock is called here only without a
        // wrap.
        if(Input.GetKeyDown(KeyCode.PageDown)|| Input.GetAxis("Mouse ScrollWheel") < 0 )
        {
            CurrentBlock++;
            if(CurrentBlock>=NUM_SLOTS)
            {
                CurrentBlock = 0;
                int lTab = CurrentTab+1;
                if(lTab>=NUM_TABS)
                {
                    lTab = 0;
                }
                ChangeCurrentTab(lTab);
            }
            else
            {
                SetPlayerBlock();
            }
        }
        // Before slot 0 comes slot 9 of the previous tab, and before tab 0 comes tab 6.
        if ( Input.GetKeyDown(KeyCode.PageUp) || Input.GetAxis("Mouse ScrollWheel") > 0)
        {
            CurrentBlock--;
            if(CurrentBlock<0)
            {
                CurrentBlock = 9;
                int lTab = CurrentTab-1;
                if(lTab<0)
                {
                    lTab = NUM_TABS-1;
                }
                ChangeCurrentTab(lTab);
            }
            else
            {
                SetPlayerBlock();
            }
        }
        // Icons grow back toward full fill each frame; the selected highlight grows eight times as
        // fast, and other highlights lose a quarter per frame, e.g. 1 falls to about 0.06 after
        // ten frames.
        for(int lSlot=0;lSlot<NUM_SLOTS;++lSlot)
        {
            maSlotBlock[lSlot].fillAmount +=Time.deltaTime;
            if(lSlot==CurrentBlock)
            {
                maSlotHighlight[lSlot].fillAmount +=Time.deltaTime*8.0f;
            }
            else
            {
                maSlotHighlight[lSlot].fillAmount *=0.75f;
            }
        }
    }

    void FixedUpdate()
    {

    }

    /// <summary>
    /// Returns the icon of the first value entry whose Value equals lValue, else the block's own
    /// IconName; e.g. with value entries 0 and 3 and lValue 3, the second entry's icon is used.
    /// </summary>
    public static string GetSpriteName(TerrainDataEntry entry, ushort lValue)
    {
        string lSprite = entry.IconName;
        if(entry.Values!=null && entry.Values.Count>0)
        {
            for(int lValueIdx=0;lValueIdx<entry.Values.Count;++lValueIdx)
            {
                TerrainDataValueEntry lValueEntry = entry.Values[lValueIdx];
                if(lValueEntry.Value==lValue)
                {
                    lSprite= lValueEntry.IconName;
                    break;
                }
            }
        }

        return lSprite;
    }

    /// <summary>
    /// Same first-match lookup as GetSpriteName, returning display names instead of icons.
    /// </summary>
    public static string GetName(TerrainDataEntry entry, ushort lValue)
    {
        string lSprite = entry.Name;
        if(entry.Values!=null && entry.Values.Count>0)
        {
            for(int lValueIdx=0;lValueIdx<entry.Values.Count;++lValueIdx)
            {
                TerrainDataValueEntry lValueEntry = entry.Values[lValueIdx];
                if(lValueEntry.Value==lValue)
                {
                    lSprite= lValueEntry.Name;
                    break;
                }
            }
        }

        return lSprite;
    }

    /// <summary>
    /// Applies each slot's preview state to the hotbar and, while the block select panel is
    /// enabled, to its matching slot; the flag stays set if any preview is neither failed nor
    /// ready.
    /// </summary>
    void UpdatePendingPreviews()
    {
        bool bDirtyPreviews = false;

        for (int n = 0; n < NUM_SLOTS; n++)
        {
            var _preview = maBlockPreviews[n];
            if (_preview == null)
                continue;

            // Design ID -1 with no file name marks a failed load, drawn as a red placeholder.
            if (_preview.mnDesignID == -1 && _preview.mFilename == null) // Failed
            {
                maBlockPreviewObjects[n].SetActive(false);
                maSlotBlock[n].enabled = true;
                maSlotBlock[n].spriteName = "Workshop Placement";
                maSlotBlock[n].color = Color.red;

                if(BlockSelectPanel.instance.enabled)
                {
                    BlockSelectPanel.instance.maSlotPreviewObjects[n].SetActive(false);
                    BlockSelectPanel.instance.maSlotBlock[n].enabled = true;
                    BlockSelectPanel.instance.maSlotBlock[n].spriteName = "Workshop Placement";
                    BlockSelectPanel.instance.maSlotBlock[n].color = Color.red;
                }
            }
            else if (_preview.mbHasTransientMesh)
            {
                // A transient mesh takes precedence over the design's dynamic mesh; either way
                // only the first mesh and material are shown, and the sprite is disabled so the
                // mesh replaces it.
                GameObject lMeshGO = maBlockPreviewObjects[n];
                lMeshGO.SetActive(true);
                maSlotBlock[n].enabled = false;
                lMeshGO.GetComponent<MeshFilter>().mesh = _preview.mTransientMeshes[0];
                lMeshGO.GetComponent<MeshRenderer>().material = _preview.mTransientMaterials[0];

                if (BlockSelectPanel.instance.enabled)
                {
                    lMeshGO = BlockSelectPanel.instance.maSlotPreviewObjects[n];
                    lMeshGO.SetActive(true);
                    BlockSelectPanel.instance.maSlotBlock[n].enabled = false;
                    lMeshGO.GetComponent<MeshFilter>().mesh = _preview.mTransientMeshes[0];
                    lMeshGO.GetComponent<MeshRenderer>().material = _preview.mTransientMaterials[0];
                }

                Debug.Log("Preview mesh ready for design " + _preview.mDesign.mName + " in slot " + n);
            }
            else if (_preview.mDesign != null && _preview.mDesign.mbHasMesh)
            {
                GameObject lMeshGO = maBlockPreviewObjects[n];
                lMeshGO.SetActive(true);
                maSlotBlock[n].enabled = false;
                lMeshGO.GetComponent<MeshFilter>().mesh = _preview.mDesign.mDynamicMeshes[0];
                lMeshGO.GetComponent<MeshRenderer>().material = _preview.mDesign.mDynamicMaterials[0];

                if (BlockSelectPanel.instance.enabled)
                {
                    lMeshGO = BlockSelectPanel.instance.maSlotPreviewObjects[n];
                    lMeshGO.SetActive(true);
                    BlockSelectPanel.instance.maSlotBlock[n].enabled = false;
                    lMeshGO.GetComponent<MeshFilter>().mesh = _preview.mDesign.mDynamicMeshes[0];
                    lMeshGO.GetComponent<MeshRenderer>().material = _preview.mDesign.mDynamicMaterials[0];
                }

                Debug.Log("Preview mesh ready for design " + _preview.mDesign.mName + " in slot " + n);
            }

            else
            {
                // Still loading; slots already ready are re-applied and logged again on each pass
                // until this one resolves.
                bDirtyPreviews = true;
            }
        }

        mbHasDirtyPreviews = bDirtyPreviews;
    }

    /// <summary>
    /// Handles at most one queued design per frame; the flag is cleared only once the queue is
    /// empty.
    /// </summary>
    void UpdateChangedDesigns()
    {
        CustomObjectDesign design;

        if (mChangedDesigns.Count > 0 && mChangedDesigns.TryDequeue(out design))
            this.RerenderPreview(design);

        if (mChangedDesigns.Count == 0) mbDesignsChanged = false;
    }

    /// <summary>
    /// Forces a fresh render of each slot preview showing this design with a transient mesh, then
    /// reattaches its first mesh and material to the hotbar and, if enabled, the block select
    /// panel.
    /// </summary>
    void RerenderPreview(CustomObjectDesign design)
    {
        for (int n = 0; n < NUM_SLOTS; n++)
        {
            var _preview = maBlockPreviews[n];

            if (_preview != null && _preview.mDesign == design && _preview.mbHasTransientMesh)
            {
                CustomObjectPreviewManager.instance.ForceRender(_preview);

                GameObject lMeshGO = maBlockPreviewObjects[n];
                lMeshGO.SetActive(true);
                maSlotBlock[n].enabled = false;
                lMeshGO.GetComponent<MeshFilter>().mesh = _preview.mTransientMeshes[0];
                lMeshGO.GetComponent<MeshRenderer>().material = _preview.mTransientMaterials[0];

                if (BlockSelectPanel.instance.enabled)
                {
                    lMeshGO = BlockSelectPanel.instance.maSlotPreviewObjects[n];
                    lMeshGO.SetActive(true);
                    BlockSelectPanel.instance.maSlotBlock[n].enabled = false;
                    lMeshGO.GetComponent<MeshFilter>().mesh = _preview.mTransientMeshes[0];
                    lMeshGO.GetComponent<MeshRenderer>().material = _preview.mTransientMaterials[0];
                }
            }
        }
    }

    /// <summary>
    /// Queues the design once per current-tab slot that shows it with a transient mesh, so a design
    /// in two slots is queued twice; designs not on the current tab are ignored.
    /// </summary>
    public void UpdatePreview(CustomObjectDesign design)
    {
        for (int n = 0; n < NUM_SLOTS; n++)
        {
            var _preview = maBlockPreviews[n];

            if (_preview != null && _preview.mDesign == design && _preview.mbHasTransientMesh)
            {
                mChangedDesigns.Enqueue(design);
                mbDesignsChanged = true;
            }
        }
    }

    /// <summary>
    /// Lets the block select panel refresh its hotbar copy, then sends the selected type and value;
    /// the type is cast from int to ushort, so a stored -1 arrives as 65535.
    /// </summary>
    void SetPlayerBlock()
    {
        if (BlockSelectPanel.instance.enabled)
        {
            BlockSelectPanel.instance.MarkHotbarCopyDirty();
        }
        WorldScript.instance.localPlayerInstance.SetBuildBlock((ushort)maBlocks[CurrentTab,CurrentBlock], maBlockValues[CurrentTab, CurrentBlock]);
    }

    /// <summary>
    /// F1 to F7 pick tabs 0 to 6; a later key in the same frame overrides an earlier one, and
    /// nothing happens if the chosen tab is already current.
    /// </summary>
    void UpdateCurrentTab()
    {
        int lNewTab = CurrentTab;
        if ( Input.GetKeyDown(KeyCode.F1))
        {
            lNewTab = 0;
        }
        if ( Input.GetKeyDown(KeyCode.F2))
        {
            lNewTab = 1;
        }
        if ( Input.GetKeyDown(KeyCode.F3))
        {
            lNewTab = 2;
        }
        if ( Input.GetKeyDown(KeyCode.F4))
        {
            lNewTab = 3;
        }
        if ( Input.GetKeyDown(KeyCode.F5))
        {
            lNewTab = 4;
        }
        if ( Input.GetKeyDown(KeyCode.F6))
        {
            lNewTab = 5;
        }
        if ( Input.GetKeyDown(KeyCode.F7))
        {
            lNewTab = 6;
        }
        if(lNewTab!=CurrentTab)
        {
            maTabObjects[lNewTab].SetActive(true);
            maTabObjects[CurrentTab].SetActive(false);
            CurrentTab = lNewTab;
            if(BlockSelectPanel.instance.enabled)
            {
                BlockSelectPanel.instance.SetHotBarTab(CurrentTab);
            }
            // Update's redraw check runs after this method, so the new tab's row is drawn this
            // same frame.
            mbBlocksDirty = true;
            SetPlayerBlock();
        }
    }

    /// <summary>
    /// Same switch as UpdateCurrentTab for a given index, used by the scroll wrap; newTab must be 0
    /// to 6.
    /// </summary>
    void ChangeCurrentTab(int newTab)
    {
        if(newTab!=CurrentTab)
        {
            maTabObjects[newTab].SetActive(true);
            maTabObjects[CurrentTab].SetActive(false);
            CurrentTab = newTab;
            if(BlockSelectPanel.instance.enabled)
            {
                BlockSelectPanel.instance.SetHotBarTab(CurrentTab);
            }
            mbBlocksDirty = true;
            SetPlayerBlock();
        }
    }
}
