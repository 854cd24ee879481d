/*
 * Runs a block selection panel: fifty slots that show one page of block types filtered by tag
 * checkboxes, plus a ten-slot copy of the current hotbar tab. Configure finds and clones the scene
 * objects once, from whichever of OnEnable or Start runs first. Update works from dirty flags. A
 * block change recounts matches in CalculatePages and returns to page one, then
 * UpdateFilteredBlocks refills the slots, and UpdatePendingPreviews polls custom designs until
 * their meshes arrive. BlockClicked writes the chosen type and value into HotBarManager's current
 * tab and slot, and PageClicked steps between pages.
 */
using System;
using UnityEngine;

public class BlockSelectPanel : MonoBehaviour
{
	/// <summary>
	/// Set in Start so that page buttons can reach the panel; it is not set until Start has run.
	/// </summary>
	public static BlockSelectPanel instance;

	/// <summary>
	/// Slots per page; page n shows matches n*50 through n*50+49.
	/// </summary>
	private int NumSlots = 50;

	/// <summary>
	/// One flag per tag index 0 to 25; each set flag is a tag a block must have. With all flags
	/// false, every visible block matches.
	/// </summary>
	public bool[] maCheckBoxes;

	/// <summary>
	/// Guards Configure so that the objects are found and cloned only once, even though both
	/// OnEnable and Start call it.
	/// </summary>
	private bool mbConfigured;

	public string[] maBlockNames;

	/// <summary>
	/// Cube type per grid slot; 0 marks an empty slot, and BlockClicked ignores such slots.
	/// </summary>
	private int[] maBlockCubeIDs;

	private ushort[] maBlockCubeValues;

	private UISprite[] maBlockSprites;

	private UISprite[] maBlockHighlights;

	/// <summary>
	/// Custom design previews held by grid slots; a slot's preview is handed back through
	/// ClearPreview before the slot is reused or emptied.
	/// </summary>
	private CustomObjectPreview[] maBlockPreviews;

	public GameObject[] maBlockPreviewObjects;

	public GameObject[] HotbarTabs;

	public GameObject[] SlotHighlights;

	private int NumTabs = 7;

	private int NumHotBarSlots = 10;

	public GameObject[] maSlotPreviewObjects;

	/// <summary>
	/// Set when the hotbar copy must be redrawn; UpdateHotBarPreview clears it.
	/// </summary>
	private bool mbHotBarDirty;

	/// <summary>
	/// Set when the block list or filters change; it causes a full recount in CalculatePages, which
	/// also resets the page to 0.
	/// </summary>
	public bool mbBlocksDirty;

	/// <summary>
	/// Set when only the page changed, so the slots are refilled without recounting.
	/// </summary>
	public bool mbPagesDirty;

	private UISprite[] maSlotLabel;

	public UISprite[] maSlotBlock;

	private UILabel[] maSlotHighlight;

	private UILabel mBlockName;

	private UILabel mBlockInfo;

	/// <summary>
	/// Number of grid slots filled on the current page; slots at or beyond it fade out in Update.
	/// </summary>
	private int mnFilteredBlocks;

	private UISprite mPrevButton;

	private UISprite mNextButton;

	private int mnMaxPages;

	/// <summary>
	/// Zero-based index of the page on show.
	/// </summary>
	private int mnCurrentPage;

	/// <summary>
	/// True while at least one slot's custom preview still has no mesh to show.
	/// </summary>
	private bool mbHasDirtyPreviews;

	private void OnEnable()
	{
		// Unity calls OnEnable before Start, so setup must run here as well as in Start.
		Configure();
		for (int i = 0; i < this.NumSlots; i++)
		{
			// Every slot starts fully shown, and Update then fades out the slots past
			// mnFilteredBlocks.
			this.maBlockSprites[i].fillAmount = 1f;
		}
	}

	private void Configure()
	{
		if (this.mbConfigured)
		{
			return;
		}
		// All per-slot arrays share the NumSlots length, and one index refers to the same slot in
		// each.
		this.maBlockSprites = new UISprite[this.NumSlots];
		this.maBlockHighlights = new UISprite[this.NumSlots];
		this.maBlockNames = new string[this.NumSlots];
		this.maBlockCubeIDs = new int[this.NumSlots];
		this.maBlockCubeValues = new ushort[this.NumSlots];
		this.maBlockPreviews = new CustomObjectPreview[this.NumSlots];
		this.maBlockPreviewObjects = new GameObject[this.NumSlots];
		// The scene's template mesh becomes slot 0 and the source for the cloned slots, so the
		// clone loop starts at index 1.
		this.maBlockPreviewObjects[0] = GameObject.Find("Block Select Detail Block Preview Mesh");
		if (this.maBlockPreviewObjects[0] == null)
		{
			Debug.LogError("Missing Block Select Detail Block Preview Mesh!");
		}
		for (int i = 1; i < this.NumSlots; i++)
		{
			float lrSpacingX = 0.1535f;
			float lrSpacingY = 0.15f;
			int lnColumns = 10;
			Vector3 lOffset = Vector3.zero;
			// Lays the slots out in ten columns. Slot 23, for example, is column 3 at x = 0.4605
			// and row 2 at y = -0.30, relative to the template.
			lOffset.x = i % lnColumns * lrSpacingX;
			int lnRow = i / lnColumns;
			lOffset.y = -(lnRow * lrSpacingY);
			this.maBlockPreviewObjects[i] = UnityEngine.Object.Instantiate(this.maBlockPreviewObjects[0], this.maBlockPreviewObjects[0].transform.position + lOffset, this.maBlockPreviewObjects[0].transform.rotation) as GameObject;
			// Clones share the template's parent so that they move with the panel.
			this.maBlockPreviewObjects[i].transform.parent = this.maBlockPreviewObjects[0].transform.parent;
		}
		for (int j = 0; j < this.NumSlots; j++)
		{
			// Names get a one-based suffix, so the template becomes "...Mesh1".
			this.maBlockPreviewObjects[j].name += (j + 1).ToString();
			this.maBlockPreviewObjects[j].SetActive(false);
			this.maBlockPreviewObjects[j].transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			// These names use the same pattern that BlockClicked parses back into a slot index.
			string lsBlockObjectName = "Selector_Slot" + (j + 1) + "_Block";
			string lsHighlightObjectName = "Selector_Slot" + (j + 1) + "_Highlight";
			GameObject lBlockObject = GameObject.Find(lsBlockObjectName);
			GameObject lHighlightObject = GameObject.Find(lsHighlightObjectName);
			if (lBlockObject == null)
			{
				// A missing object is reported by name; the GetComponent call below then fails on
				// it.
				Debug.LogError("BlockSelectPanel can't find [" + lsBlockObjectName + "]");
			}
			if (lHighlightObject == null)
			{
				Debug.LogError("BlockSelectPanel can't find [" + lsHighlightObjectName + "]");
			}
			this.maBlockSprites[j] = lBlockObject.GetComponent<UISprite>();
			this.maBlockHighlights[j] = lBlockObject.GetComponent<UISprite>();
			// Icons sit at depth 16, under the highlight at 17.
			this.maBlockSprites[j].depth = 16;
			this.maBlockHighlights[j].depth = 17;
			this.maBlockNames[j] = "Empty slot " + j;
		}
		this.mBlockName = GameObject.Find("Block_Title_Label").GetComponent<UILabel>();
		this.mBlockInfo = GameObject.Find("Block_Text_Label").GetComponent<UILabel>();
		this.HotbarTabs = new GameObject[this.NumTabs];
		for (int k = 0; k < this.NumTabs; k++)
		{
			this.HotbarTabs[k] = GameObject.Find("Hotbar_TopTab" + (k + 1).ToString());
			if (this.HotbarTabs[k] == null)
			{
				Debug.LogError("Error, missing BlockSelect HotBar Tab " + k);
			}
		}
		// Runs after HotbarTabs is filled, because SetHotBarTab indexes that array.
		this.SetHotBarTab(HotBarManager.CurrentTab);
		this.SlotHighlights = new GameObject[this.NumHotBarSlots];
		for (int l = 0; l < this.NumHotBarSlots; l++)
		{
			this.SlotHighlights[l] = GameObject.Find("BS_Hotbar_Slot" + (l + 1).ToString() + "_Highlight");
			if (this.SlotHighlights[l] == null)
			{
				Debug.LogError("Error, missing BlockSelect Slot Highlight " + l);
			}
		}
		this.MarkHotbarCopyDirty();
		// All 26 flags start false, so nothing is filtered at first.
		this.maCheckBoxes = new bool[26];
		this.mbHotBarDirty = true;
		this.maSlotPreviewObjects = new GameObject[10];
		this.maSlotLabel = new UISprite[10];
		this.maSlotLabel[0] = GameObject.Find("BS_Hotbar_Slot1_Label").GetComponent<UISprite>();
		this.maSlotLabel[1] = GameObject.Find("BS_Hotbar_Slot2_Label").GetComponent<UISprite>();
		this.maSlotLabel[2] = GameObject.Find("BS_Hotbar_Slot3_Label").GetComponent<UISprite>();
		this.maSlotLabel[3] = GameObject.Find("BS_Hotbar_Slot4_Label").GetComponent<UISprite>();
		this.maSlotLabel[4] = GameObject.Find("BS_Hotbar_Slot5_Label").GetComponent<UISprite>();
		this.maSlotLabel[5] = GameObject.Find("BS_Hotbar_Slot6_Label").GetComponent<UISprite>();
		this.maSlotLabel[6] = GameObject.Find("BS_Hotbar_Slot7_Label").GetComponent<UISprite>();
		this.maSlotLabel[7] = GameObject.Find("BS_Hotbar_Slot8_Label").GetComponent<UISprite>();
		this.maSlotLabel[8] = GameObject.Find("BS_Hotbar_Slot9_Label").GetComponent<UISprite>();
		this.maSlotLabel[9] = GameObject.Find("BS_Hotbar_Slot10_Label").GetComponent<UISprite>();
		this.maSlotBlock = new UISprite[10];
		this.maSlotBlock[0] = GameObject.Find("BS_Hotbar_Slot1_Block").GetComponent<UISprite>();
		this.maSlotBlock[1] = GameObject.Find("BS_Hotbar_Slot2_Block").GetComponent<UISprite>();
		this.maSlotBlock[2] = GameObject.Find("BS_Hotbar_Slot3_Block").GetComponent<UISprite>();
		this.maSlotBlock[3] = GameObject.Find("BS_Hotbar_Slot4_Block").GetComponent<UISprite>();
		this.maSlotBlock[4] = GameObject.Find("BS_Hotbar_Slot5_Block").GetComponent<UISprite>();
		this.maSlotBlock[5] = GameObject.Find("BS_Hotbar_Slot6_Block").GetComponent<UISprite>();
		this.maSlotBlock[6] = GameObject.Find("BS_Hotbar_Slot7_Block").GetComponent<UISprite>();
		this.maSlotBlock[7] = GameObject.Find("BS_Hotbar_Slot8_Block").GetComponent<UISprite>();
		this.maSlotBlock[8] = GameObject.Find("BS_Hotbar_Slot9_Block").GetComponent<UISprite>();
		this.maSlotBlock[9] = GameObject.Find("BS_Hotbar_Slot10_Block").GetComponent<UISprite>();
		this.maSlotHighlight = new UILabel[10];
		this.maSlotHighlight[0] = GameObject.Find("BS_Hotbar_Slot1_Label").GetComponent<UILabel>();
		this.maSlotHighlight[1] = GameObject.Find("BS_Hotbar_Slot2_Label").GetComponent<UILabel>();
		this.maSlotHighlight[2] = GameObject.Find("BS_Hotbar_Slot3_Label").GetComponent<UILabel>();
		this.maSlotHighlight[3] = GameObject.Find("BS_Hotbar_Slot4_Label").GetComponent<UILabel>();
		this.maSlotHighlight[4] = GameObject.Find("BS_Hotbar_Slot5_Label").GetComponent<UILabel>();
		this.maSlotHighlight[5] = GameObject.Find("BS_Hotbar_Slot6_Label").GetComponent<UILabel>();
		this.maSlotHighlight[6] = GameObject.Find("BS_Hotbar_Slot7_Label").GetComponent<UILabel>();
		this.maSlotHighlight[7] = GameObject.Find("BS_Hotbar_Slot8_Label").GetComponent<UILabel>();
		this.maSlotHighlight[8] = GameObject.Find("BS_Hotbar_Slot9_Label").GetComponent<UILabel>();
		this.maSlotHighlight[9] = GameObject.Find("BS_Hotbar_Slot10_Label").GetComponent<UILabel>();
		this.maSlotPreviewObjects = new GameObject[10];
		this.maSlotPreviewObjects[0] = GameObject.Find("Hotbar Detail Block Preview Mesh");
		if (this.maSlotPreviewObjects[0] == null)
		{
			throw new Exception("could not find hotbar preview object");
		}
		// Hotbar previews sit in one row. For m = 0 the offset is zero, so the clone sits exactly
		// on the template.
		for (int m = 0; m < 10; m++)
		{
			float lrHotbarSpacingX = 0.1535f;
			int lnHotbarColumns = 10;
			Vector3 lHotbarOffset = Vector3.zero;
			lHotbarOffset.x = m % lnHotbarColumns * lrHotbarSpacingX;
			this.maSlotPreviewObjects[m] = (UnityEngine.Object.Instantiate(this.maSlotPreviewObjects[0], this.maSlotPreviewObjects[0].transform.position + lHotbarOffset, this.maSlotPreviewObjects[0].transform.rotation) as GameObject);
			this.maSlotPreviewObjects[m].transform.parent = this.maBlockPreviewObjects[0].transform.parent;
		}
		for (int n = 0; n < 10; n++)
		{
			this.maSlotPreviewObjects[n].name += (n + 1).ToString();
			this.maSlotPreviewObjects[n].transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			this.maSlotPreviewObjects[n].SetActive(false);
		}
		this.mPrevButton = GameObject.Find("BlockSelect_Previous_Button_On").GetComponent<UISprite>();
		this.mNextButton = GameObject.Find("BlockSelect_Next_Button_On").GetComponent<UISprite>();
		// Forces the first Update to count pages and fill the grid.
		this.mbBlocksDirty = true;
		this.mbConfigured = true;
	}

	public void SetHotBarTab(int lnTab)
	{
		// Hides every tab and then shows one. A value outside 0 to 6 throws when used as an index.
		for (int i = 0; i < this.NumTabs; i++)
		{
			this.HotbarTabs[i].SetActive(false);
		}
		this.HotbarTabs[lnTab].SetActive(true);
		// The hotbar copy must be redrawn for the newly chosen tab.
		this.mbHotBarDirty = true;
	}

	public void MarkHotbarCopyDirty()
	{
		this.mbHotBarDirty = true;
	}

	private void Start()
	{
		// The panel registers itself before configuring, so page buttons can find it once Start
		// has run.
		BlockSelectPanel.instance = this;
		this.Configure();
		Debug.Log("BlockSelectPanel now configured");
	}

	private void Update()
	{
		for (int i = 0; i < this.NumHotBarSlots; i++)
		{
			// The selected hotbar slot fills its highlight at 6 units per second and the others
			// drain at the same rate, so a full change takes about a sixth of a second. The two
			// checks below clamp the value to the range 0 to 1.
			if (i == HotBarManager.CurrentBlock)
			{
				this.SlotHighlights[i].GetComponent<UISprite>().fillAmount += Time.deltaTime * 6f;
			}
			else
			{
				this.SlotHighlights[i].GetComponent<UISprite>().fillAmount -= Time.deltaTime * 6f;
			}
			if (this.SlotHighlights[i].GetComponent<UISprite>().fillAmount < 0f)
			{
				this.SlotHighlights[i].GetComponent<UISprite>().fillAmount = 0f;
			}
			if (this.SlotHighlights[i].GetComponent<UISprite>().fillAmount > 1f)
			{
				this.SlotHighlights[i].GetComponent<UISprite>().fillAmount = 1f;
			}
		}
		if (this.mbHotBarDirty)
		{
			this.UpdateHotBarPreview();
		}
		if (this.mbBlocksDirty)
		{
			// CalculatePages runs before UpdateFilteredBlocks, because it resets the page and the
			// page count that the fill depends on.
			this.CalculatePages();
		}
		if (this.mbBlocksDirty || this.mbPagesDirty)
		{
			this.UpdateFilteredBlocks();
			this.UpdatePageButtons();
		}
		if (this.mbHasDirtyPreviews)
		{
			this.UpdatePendingPreviews();
		}
		// Each frame moves a fill by a fixed 0.1, not by elapsed time, so a slot fades fully in or
		// out in ten frames.
		for (int j = 0; j < this.NumSlots; j++)
		{
			if (j >= this.mnFilteredBlocks)
			{
				this.maBlockSprites[j].fillAmount -= 0.1f;
			}
			else
			{
				this.maBlockSprites[j].fillAmount += 0.1f;
			}
		}
		for (int k = 0; k < 10; k++)
		{
			this.maSlotBlock[k].fillAmount += 0.1f;
		}
	}

	private void UpdateHotBarPreview()
	{
		// Reads the ten types and values of the current hotbar tab from HotBarManager's
		// two-dimensional arrays.
		for (int i = 0; i < 10; i++)
		{
			int lnCubeType = HotBarManager.maBlocks[HotBarManager.CurrentTab, i];
			ushort lnValue = HotBarManager.maBlockValues[HotBarManager.CurrentTab, i];
			// A type with no terrain entry is either a custom design or unknown, and only custom
			// designs can show a mesh.
			if (TerrainData.mEntries[lnCubeType] == null)
			{
				if (CubeHelper.IsCustom(lnCubeType))
				{
					// The preview is taken from HotBarManager's own list, indexed by hotbar slot,
					// not from this panel's grid previews.
					CustomObjectPreview lPreview = HotBarManager.instance.maBlockPreviews[i];
					if (lPreview != null)
					{
						// A design ID of -1 together with no filename marks a preview that failed;
						// it is shown as a red placeholder.
						if (lPreview.mnDesignID == -1 && lPreview.mFilename == null)
						{
							this.maSlotPreviewObjects[i].SetActive(false);
							this.maSlotBlock[i].enabled = true;
							this.maSlotBlock[i].spriteName = "Workshop Placement";
							this.maSlotBlock[i].color = Color.red;
						}
						else if (lPreview.mbHasTransientMesh)
						{
							GameObject lPreviewObject = this.maSlotPreviewObjects[i];
							lPreviewObject.SetActive(true);
							this.maSlotBlock[i].enabled = false;
							lPreviewObject.GetComponent<MeshFilter>().mesh = lPreview.mTransientMeshes[0];
							lPreviewObject.GetComponent<MeshRenderer>().material = lPreview.mTransientMaterials[0];
						}
						else if (lPreview.mDesign != null && lPreview.mDesign.mbHasMesh)
						{
							GameObject lPreviewObject = this.maSlotPreviewObjects[i];
							lPreviewObject.SetActive(true);
							this.maSlotBlock[i].enabled = false;
							lPreviewObject.GetComponent<MeshFilter>().mesh = lPreview.mDesign.mDynamicMeshes[0];
							lPreviewObject.GetComponent<MeshRenderer>().material = lPreview.mDesign.mDynamicMaterials[0];
						}
						else
						{
							// This branch is for a design that is still loading. Because
							// mbHotBarDirty is cleared below, the placeholder stays until
							// something marks the hotbar dirty again.
							this.maSlotPreviewObjects[i].SetActive(false);
							this.maSlotBlock[i].enabled = true;
							this.maSlotBlock[i].spriteName = "Workshop Placement";
							this.maSlotBlock[i].color = Color.white;
						}
					}
					else
					{
						this.maSlotPreviewObjects[i].SetActive(false);
						this.maSlotBlock[i].enabled = true;
						this.maSlotBlock[i].spriteName = "Workshop Placement";
						this.maSlotBlock[i].color = Color.white;
					}
				}
				else
				{
					Debug.Log("Can't find cube index " + lnCubeType);
					this.maSlotPreviewObjects[i].SetActive(false);
					this.maSlotBlock[i].enabled = true;
					this.maSlotBlock[i].spriteName = "Workshop Placement";
					this.maSlotBlock[i].color = Color.red;
				}
			}
			else
			{
				TerrainDataEntry terrainDataEntry = TerrainData.mEntries[lnCubeType];
				// Normal blocks show an icon sprite chosen from the entry and the stored value.
				string spriteName = HotBarManager.GetSpriteName(terrainDataEntry, lnValue);
				Debug.Log("BlockSelect " + terrainDataEntry.Name);
				this.maSlotBlock[i].enabled = true;
				this.maSlotPreviewObjects[i].SetActive(false);
				this.maSlotBlock[i].spriteName = spriteName;
				Color lColor = Color.white;
				// Colorised types are tinted from their stored value; other types stay white.
				if (CubeHelper.IsColorised(lnCubeType))
				{
					lColor = PlayerPainter.FromValue(lnValue);
				}
				this.maSlotBlock[i].color = lColor;
				// A sprite name missing from the atlas turns red.
				if (this.maSlotBlock[i].GetAtlasSprite() == null)
				{
					this.maSlotBlock[i].color = Color.red;
				}
			}
		}
		this.mbHotBarDirty = false;
	}

	public void BlockClicked(string ClickName)
	{
		Debug.Log("Player clicked on block [" + ClickName + "]");
		// Turns a name such as "Selector_Slot12_Block" into "12" and then into the zero-based slot
		// 11. int.Parse throws if anything other than a number is left.
		string lsSlotNumber = ClickName;
		lsSlotNumber = lsSlotNumber.Replace("Selector_Slot", string.Empty);
		lsSlotNumber = lsSlotNumber.Replace("_Block", string.Empty);
		int lnSlot = int.Parse(lsSlotNumber);
		lnSlot--;
		int lnCubeType = this.maBlockCubeIDs[lnSlot];
		ushort lnValue = this.maBlockCubeValues[lnSlot];
		// Type 0 marks an empty slot, because UpdateFilteredBlocks writes 0 into every unfilled
		// slot.
		if (lnCubeType == 0)
		{
			return;
		}
		string lsBlockName = this.maBlockNames[lnSlot];
		Debug.Log(string.Concat(new object[]
		{
			"Clicked on Block #",
			lnSlot,
			"[",
			lsBlockName,
			"]"
		}));
		// This default text stays unless the entry has a non-empty Description.
		this.mBlockInfo.text = "Sometimes there's text here";
		if (lnCubeType >= 0)
		{
			TerrainDataEntry terrainDataEntry = TerrainData.mEntries[lnCubeType];
			if (terrainDataEntry != null && !string.IsNullOrEmpty(terrainDataEntry.Description))
			{
				this.mBlockInfo.text = terrainDataEntry.Description;
			}
		}
		else
		{
			this.mBlockInfo.text = string.Empty;
		}
		this.mBlockName.text = lsBlockName;
		// For craftable types, AddBlockInfo appends cost and inventory details to the text set
		// above.
		if (BuildPermissionScript.IsCraftable((ushort)lnCubeType))
		{
			this.AddBlockInfo((ushort)lnCubeType, lnValue);
		}
		// Copies the chosen type and value into the selected hotbar slot of the current tab, and
		// redraws this panel's hotbar copy.
		if (lnSlot <= this.mnFilteredBlocks)
		{
			HotBarManager.maBlocks[HotBarManager.CurrentTab, HotBarManager.CurrentBlock] = lnCubeType;
			HotBarManager.maBlockValues[HotBarManager.CurrentTab, HotBarManager.CurrentBlock] = lnValue;
			HotBarManager.MarkAsDirty();
			this.mbHotBarDirty = true;
		}
	}

	private void AddBlockInfo(ushort lType, ushort lValue)
	{
		// Cost and inventory details are only shown in survival mode.
		if (WorldScript.meGameMode == eGameMode.eSurvival)
		{
			// The player's held count decides whether a cost line appears. Each listed type
			// appends a fixed cost string only when none are held.
			int lnHeld = WorldScript.instance.localPlayerInstance.mInventory.HowMany(lType);
			if (lType == 506 && lnHeld == 0)
			{
				this.mBlockInfo.text += "\nCost : 125 Li. 75 Au.";
			}
			if (lType == 510 && lnHeld == 0)
			{
				this.mBlockInfo.text += "\nCost : 50 Cu.";
			}
			if (lType == 502 && lnHeld == 0)
			{
				this.mBlockInfo.text += "\nCost : 500 Li. 500 Au. 500 Cu.";
			}
			if (lType == 503 && lnHeld == 0)
			{
				this.mBlockInfo.text += "\nCost : 50 Fe.";
			}
			if (lType == 508 && lnHeld == 0)
			{
				this.mBlockInfo.text += "\nCost : 250 Li. 250 Au. 500 Fe.";
			}
			if (lType == 505 && lnHeld == 0)
			{
				this.mBlockInfo.text += "\nCost : 15 Sn. 35 Fe.";
			}
			if (lType == 504 && lnHeld == 0)
			{
				this.mBlockInfo.text += "\nCost : 15 Sn. 35 Fe.";
			}
			if (lType == 507 && lnHeld == 0)
			{
				this.mBlockInfo.text += "\nCost : 75 Li. 35 Fe.";
			}
			if (lType == 509 && lnHeld == 0)
			{
				this.mBlockInfo.text += "\nCost : 15 Fe. 75 Cu.";
			}
			// Type 20 replaces the whole description instead of appending to it.
			if (lType == 20)
			{
				this.mBlockInfo.text = "Unfinished.\nInfinite heat and light.\nWill be replaced!";
				if (lnHeld == 0)
				{
					this.mBlockInfo.text += "\nCost : 5 Coal.";
				}
			}
			// The count is appended straight after the existing text. Holding 3, for example, adds
			// "3 in inventory!".
			if (lnHeld > 0)
			{
				this.mBlockInfo.text += lnHeld;
				this.mBlockInfo.text += " in inventory!";
			}
		}
	}

	public void PageClicked(string ClickName)
	{
		// The names compared here are the ones of the button objects that Configure looks up, and
		// PageButtonClick passes its own object's name.
		if (ClickName.Equals("BlockSelect_Next_Button_On"))
		{
			this.NextPage();
		}
		if (ClickName.Equals("BlockSelect_Previous_Button_On"))
		{
			this.PrevPage();
		}
	}

	/// <summary>
	/// Fills the fifty slots with the current page of filtered blocks. It walks every cube type in
	/// the same order and with the same filters as CalculatePages. lnMatched counts every match,
	/// including each value variant, and slots fill only once lnMatched passes page * 50. Cube type 1 is
	/// always skipped.
	/// </summary>
	private void UpdateFilteredBlocks()
	{
		Debug.Log("**** Updating Block Filters ****");
		// Clears all three flags at the start. The preview flag is set again below if any custom
		// slot needs polling.
		this.mbBlocksDirty = false;
		this.mbPagesDirty = false;
		this.mbHasDirtyPreviews = false;
		int lnFilled = 0;
		int lnMatched = 0;
		// The ushort counter stops at 65534; a bound of 65535 keeps the increment from wrapping to
		// 0, which would make the loop endless.
		for (ushort lnCubeType = 0; lnCubeType < 65535; lnCubeType += 1)
		{
			if (lnCubeType != 1)
			{
				// Stops scanning once the page is full; matches after this page are never visited.
				if (lnFilled >= this.NumSlots)
				{
					break;
				}
				bool lbMatchesFilters = true;
				TerrainDataEntry terrainDataEntry = TerrainData.mEntries[(int)lnCubeType];
				if (terrainDataEntry == null)
				{
					// An entry-less type is kept only if it is custom and maps to a design;
					// anything else is skipped.
					if (!CubeHelper.IsCustom(lnCubeType))
					{
						continue;
					}
					int lnDesignID = CustomObjectManager.instance.GetDesignIDFromCube(lnCubeType);
					if (lnDesignID == -1)
					{
						continue;
					}
				}
				else if (terrainDataEntry.Hidden)
				{
					continue;
				}
				// Checked boxes are combined with AND. A custom type passes only boxes 1 and 21,
				// and box 21 only if it is paintable. With boxes 1 and 21 set, for example, a
				// paintable custom block matches and a non-paintable one fails at 21.
				for (int i = 0; i < 26; i++)
				{
					if (this.maCheckBoxes[i])
					{
						bool lbHasTag = false;
						// The tag list is read only for non-custom types, since custom types may
						// have no entry.
						if (!CubeHelper.IsCustom(lnCubeType))
						{
							for (int j = 0; j < terrainDataEntry.tags.Count; j++)
							{
								if ((int)terrainDataEntry.tags[j] == i)
								{
									lbHasTag = true;
									break;
								}
							}
						}
						else if (i == 1)
						{
							lbHasTag = true;
						}
						if (i == 21 && CubeHelper.IsPaintable(lnCubeType))
						{
							lbHasTag = true;
						}
						if (!lbHasTag)
						{
							lbMatchesFilters = false;
							break;
						}
					}
				}
				if (lbMatchesFilters)
				{
					if (!CubeHelper.IsCustom(lnCubeType))
					{
						if (terrainDataEntry != null && terrainDataEntry.Values != null && terrainDataEntry.Values.Count > 0)
						{
							bool lbSlotsFull = false;
							// Each value variant takes its own slot and its own place in the match
							// count.
							for (int k = 0; k < terrainDataEntry.Values.Count; k++)
							{
								if (lnFilled >= this.NumSlots)
								{
									lbSlotsFull = true;
									break;
								}
								TerrainDataValueEntry terrainDataValueEntry = terrainDataEntry.Values[k];
								// The post-increment compares the count before this match. On page
								// 1, matches 0 to 49 are counted but skipped, and match 50 fills
								// slot 0.
								if (lnMatched++ >= this.mnCurrentPage * this.NumSlots)
								{
									// A slot that held a custom design gives its preview back
									// before it shows an icon.
									CustomObjectPreview lPreview = this.maBlockPreviews[lnFilled];
									if (lPreview != null)
									{
										CustomObjectPreviewManager.instance.ClearPreview(lPreview);
										this.maBlockPreviews[lnFilled] = null;
									}
									this.maBlockPreviewObjects[lnFilled].SetActive(false);
									this.maBlockSprites[lnFilled].enabled = true;
									this.maBlockNames[lnFilled] = terrainDataValueEntry.Name;
									Debug.Log(string.Concat(new string[]
									{
										"Setting Sprite Name to ",
										terrainDataValueEntry.Name,
										" in Atlas ",
										this.maBlockSprites[lnFilled].atlas.name
									}));
									this.maBlockCubeIDs[lnFilled] = (int)lnCubeType;
									this.maBlockCubeValues[lnFilled] = terrainDataValueEntry.Value;
									this.maBlockSprites[lnFilled].spriteName = terrainDataValueEntry.IconName;
									Color lColor = Color.white;
									if (CubeHelper.IsColorised(lnCubeType))
									{
										lColor = PlayerPainter.FromValue(terrainDataValueEntry.Value);
									}
									this.maBlockSprites[lnFilled].color = lColor;
									if (this.maBlockSprites[lnFilled].GetAtlasSprite() == null)
									{
										this.maBlockSprites[lnFilled].color = Color.red;
									}
									lnFilled++;
								}
							}
							if (lbSlotsFull)
							{
								break;
							}
						}
						else
						{
							// Types without value variants count once and use DefaultValue.
							if (lnMatched++ >= this.mnCurrentPage * this.NumSlots)
							{
								CustomObjectPreview lPreview = this.maBlockPreviews[lnFilled];
								if (lPreview != null)
								{
									CustomObjectPreviewManager.instance.ClearPreview(lPreview);
									this.maBlockPreviews[lnFilled] = null;
								}
								this.maBlockPreviewObjects[lnFilled].SetActive(false);
								this.maBlockSprites[lnFilled].enabled = true;
								this.maBlockNames[lnFilled] = terrainDataEntry.Name;
								Debug.Log(string.Concat(new string[]
								{
									"Setting Sprite Name to ",
									terrainDataEntry.Name,
									" in Atlas ",
									this.maBlockSprites[lnFilled].atlas.name
								}));
								this.maBlockCubeIDs[lnFilled] = (int)lnCubeType;
								this.maBlockCubeValues[lnFilled] = terrainDataEntry.DefaultValue;
								this.maBlockSprites[lnFilled].spriteName = terrainDataEntry.IconName;
								Color lColor = Color.white;
								if (CubeHelper.IsColorised(lnCubeType))
								{
									lColor = PlayerPainter.FromValue(terrainDataEntry.DefaultValue);
								}
								this.maBlockSprites[lnFilled].color = lColor;
								if (this.maBlockSprites[lnFilled].GetAtlasSprite() == null)
								{
									this.maBlockSprites[lnFilled].color = Color.red;
								}
								lnFilled++;
							}
						}
					}
					else
					{
						// Each custom design counts as one match.
						if (lnMatched++ >= this.mnCurrentPage * this.NumSlots)
						{
							int lnDesignID = CustomObjectManager.instance.GetDesignIDFromCube(lnCubeType);
							if (lnDesignID == -1)
							{
								continue;
							}
							CustomObjectPreview lPreview = this.maBlockPreviews[lnFilled];
							string lsFileName = CustomObjectManager.instance.GetFileNameForBuildableSlot(lnCubeType);
							// The preview is rebuilt only if the slot had none, had a different
							// design, or had a design 0 file whose filename differs. Otherwise the
							// existing preview is kept and is not loaded again.
							if (lPreview == null || lPreview.mnDesignID != lnDesignID || (lPreview.mFilename != null && lnDesignID == 0 && !lPreview.mFilename.Equals(lsFileName)))
							{
								if (lPreview != null)
								{
									CustomObjectPreviewManager.instance.ClearPreview(lPreview);
								}
								// Design ID 0 is loaded by filename, and its name is unknown until
								// it loads; other IDs are loaded by ID and named from the design.
								if (lnDesignID == 0)
								{
									lPreview = CustomObjectPreviewManager.instance.GetPreview(lsFileName);
									this.maBlockNames[lnFilled] = "Design Loading";
								}
								else
								{
									lPreview = CustomObjectPreviewManager.instance.GetPreview(lnDesignID);
									this.maBlockNames[lnFilled] = lPreview.mDesign.mName;
								}
								this.maBlockPreviewObjects[lnFilled].SetActive(false);
								this.maBlockSprites[lnFilled].enabled = true;
								// The placeholder sprite shows until UpdatePendingPreviews swaps
								// in the mesh.
								this.maBlockSprites[lnFilled].spriteName = "Workshop Placement";
							}
							this.maBlockPreviews[lnFilled] = lPreview;
							this.maBlockCubeIDs[lnFilled] = (int)lnCubeType;
							this.maBlockSprites[lnFilled].color = Color.white;
							// Makes Update poll the slot until its mesh is ready.
							this.mbHasDirtyPreviews = true;
							lnFilled++;
						}
					}
				}
			}
		}
		this.mnFilteredBlocks = lnFilled;
		// Clears the slots past the last match: type 0 makes them ignore clicks, and their
		// previews are handed back.
		for (int l = lnFilled; l < this.NumSlots; l++)
		{
			this.maBlockNames[l] = "-----";
			this.maBlockCubeIDs[l] = 0;
			this.maBlockPreviewObjects[l].SetActive(false);
			CustomObjectPreview lPreview = this.maBlockPreviews[l];
			if (lPreview != null)
			{
				CustomObjectPreviewManager.instance.ClearPreview(lPreview);
				this.maBlockPreviews[l] = null;
			}
		}
	}

	private void UpdatePendingPreviews()
	{
		// Stays false unless some preview has neither a failure mark nor a mesh.
		bool lbStillLoading = false;
		for (int i = 0; i < this.NumSlots; i++)
		{
			CustomObjectPreview lPreview = this.maBlockPreviews[i];
			if (lPreview != null)
			{
				// Failed previews show a red placeholder and count as settled, so they stop the
				// polling.
				if (lPreview.mnDesignID == -1 && lPreview.mFilename == null)
				{
					this.maBlockPreviewObjects[i].SetActive(false);
					this.maBlockSprites[i].enabled = true;
					this.maBlockSprites[i].spriteName = "Workshop Placement";
					this.maBlockSprites[i].color = Color.red;
				}
				else if (lPreview.mbHasTransientMesh)
				{
					GameObject lPreviewObject = this.maBlockPreviewObjects[i];
					lPreviewObject.SetActive(true);
					this.maBlockSprites[i].enabled = false;
					lPreviewObject.GetComponent<MeshFilter>().mesh = lPreview.mTransientMeshes[0];
					lPreviewObject.GetComponent<MeshRenderer>().material = lPreview.mTransientMaterials[0];
				}
				else if (lPreview.mDesign != null && lPreview.mDesign.mbHasMesh)
				{
					GameObject lPreviewObject = this.maBlockPreviewObjects[i];
					lPreviewObject.SetActive(true);
					this.maBlockSprites[i].enabled = false;
					lPreviewObject.GetComponent<MeshFilter>().mesh = lPreview.mDesign.mDynamicMeshes[0];
					lPreviewObject.GetComponent<MeshRenderer>().material = lPreview.mDesign.mDynamicMaterials[0];
				}
				else
				{
					lbStillLoading = true;
				}
			}
		}
		// Polling ends once every preview either shows a mesh or has failed.
		this.mbHasDirtyPreviews = lbStillLoading;
	}

	private void UpdatePageButtons()
	{
		// The buttons are disabled at the ends. With zero matches, mnMaxPages is 0, so both
		// buttons are disabled.
		if (this.mnCurrentPage == 0)
		{
			this.mPrevButton.enabled = false;
		}
		else
		{
			this.mPrevButton.enabled = true;
		}
		if (this.mnCurrentPage + 1 >= this.mnMaxPages)
		{
			this.mNextButton.enabled = false;
		}
		else
		{
			this.mNextButton.enabled = true;
		}
	}

	public void NextPage()
	{
		// With 3 pages the highest reachable page is index 2. Only the flag changes here; Update
		// refills the slots on the next frame.
		if (this.mnCurrentPage + 1 < this.mnMaxPages)
		{
			this.mnCurrentPage++;
			this.mbPagesDirty = true;
		}
	}

	public void PrevPage()
	{
		if (this.mnCurrentPage > 0)
		{
			this.mnCurrentPage--;
			this.mbPagesDirty = true;
		}
	}

	private void CalculatePages()
	{
		int lnMatched = 0;
		for (ushort lnCubeType = 0; lnCubeType < 65535; lnCubeType += 1)
		{
			if (lnCubeType != 1)
			{
				// Uses the same skips and tag rules as UpdateFilteredBlocks, so the two agree on
				// the order of matches.
				TerrainDataEntry terrainDataEntry = TerrainData.mEntries[(int)lnCubeType];
				if (terrainDataEntry == null)
				{
					if (!CubeHelper.IsCustom(lnCubeType))
					{
						continue;
					}
					int lnDesignID = CustomObjectManager.instance.GetDesignIDFromCube(lnCubeType);
					if (lnDesignID == -1)
					{
						continue;
					}
				}
				else if (terrainDataEntry.Hidden)
				{
					continue;
				}
				bool lbMatchesFilters = true;
				for (int i = 0; i < 26; i++)
				{
					if (this.maCheckBoxes[i])
					{
						bool lbHasTag = false;
						if (!CubeHelper.IsCustom(lnCubeType))
						{
							for (int j = 0; j < terrainDataEntry.tags.Count; j++)
							{
								if ((int)terrainDataEntry.tags[j] == i)
								{
									lbHasTag = true;
									break;
								}
							}
						}
						else if (i == 1)
						{
							lbHasTag = true;
						}
						if (i == 21 && CubeHelper.IsPaintable(lnCubeType))
						{
							lbHasTag = true;
						}
						if (!lbHasTag)
						{
							lbMatchesFilters = false;
							break;
						}
					}
				}
				if (lbMatchesFilters)
				{
					// A type counts once for each value variant, or once if it has none.
					if (terrainDataEntry != null && terrainDataEntry.Values != null && terrainDataEntry.Values.Count > 0)
					{
						lnMatched += terrainDataEntry.Values.Count;
					}
					else
					{
						lnMatched++;
					}
				}
			}
		}
		// Every recount returns to the first page.
		this.mnCurrentPage = 0;
		// Rounds up. For example, 123 matches give 2 full pages plus 1 partial page, so 3 pages.
		this.mnMaxPages = lnMatched / this.NumSlots;
		if (lnMatched % this.NumSlots > 0)
		{
			this.mnMaxPages++;
		}
		Debug.Log(string.Concat(new object[]
		{
			"Search resulted in ",
			lnMatched,
			" blocks on ",
			this.mnMaxPages,
			" pages"
		}));
		// Makes sure the slots are refilled for the new page range.
		this.mbPagesDirty = true;
	}

	private void xOnGUI()
	{
		for (int i = 0; i < this.NumSlots; i++)
		{
			// Draws each slot name in a grid of 80-pixel cells, ten to a row. Slot 12, for
			// example, is at column 2 and row 1, so at x = 728 and y = 208.
			float lrX = (float)(i % 10 * 80);
			float lrY = (float)(i / 10 * 80);
			lrX += 600f;
			lrY += 128f;
			lrX -= 32f;
			GUI.TextArea(new Rect(lrX, lrY, 80f, 24f), this.maBlockNames[i].ToString());
		}
	}
}
