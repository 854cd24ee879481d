/*
 * Keeps the survival player's inventory as two parallel 10 by 8 grids: one of cube stacks keyed by
 * type and value, and one of item objects. Both grids are saved to per-player files. Start builds
 * the grids, publishes the static instance and then loads, handing out starting stacks when no
 * save exists. Update toggles the panel, handles the drop keys and runs a countdown that Collect,
 * AddItem and Remove reset, so a save follows one to five seconds after a change. Most lookups and
 * adds scan slots x-outer, y-inner and act on the first matching slot, while the two Get...Count
 * methods sum every match.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
public class PlayerInventory : MonoBehaviour {
    /// <summary>
    /// Written as the first int of the item file; Load reads it back before the slot records.
    /// </summary>
    private const int INVENTORY_VERSION = 1;
    /// <summary>
    /// Grid width and height give 80 slots; both files store one record per slot in this order, so
    /// files written with other dimensions would no longer line up when Load reads them.
    /// </summary>
    private int mnInventoryX = 10;
    private int mnInventoryY = 8;
    private string INVENTORY_FILE = "SurvivalInventory.dat";
    private string INVENTORY_ITEM_FILE = "SurvivalInventory_Items.dat";
    /// <summary>
    /// Set by Load only when no cube file exists, that is, on a fresh survival start.
    /// </summary>
    public static bool mbFirstTimeInSurvival = false;
    /// <summary>
    /// Set by Load on both paths, before any data is read from disk.
    /// </summary>
    public static bool mbAttemptedLoad = false;
    public GUIStyle Style;
    private bool mbActive;
    public static PlayerInventory instance;
    /// <summary>
    /// Cube grid indexed [x,y]; StartNewStack treats a slot with meCubeType 0 as free.
    /// </summary>
    public PlayerInventorySlot[,] maInventory;
    /// <summary>
    /// Item grid with the same dimensions as the cube grid; null means the slot holds no item.
    /// </summary>
    public ItemBase[,] maItemInventory;
    /// <summary>
    /// Autosave countdown. It starts at 0, so the first survival Update saves at once. After each
    /// save it is parked at 999999.9 until a change sets it to 1 or 5 seconds.
    /// </summary>
    private float mrDirtyTimer;
    private GameObject Inventory_Panel;
    void Start() {
        maInventory = new PlayerInventorySlot[mnInventoryX, mnInventoryY];
        maItemInventory = new ItemBase[mnInventoryX,mnInventoryY];

        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {
                maInventory[x,y].meCubeType = (byte)0;
                maInventory[x,y].mnCount = 0;
                        }
                    }
        // Must be set before Load, because the fresh-start path in Load calls Collect through
        // PlayerInventory.instance.
        instance = this;
        Debug.Log("Player Inventory initialised");
        Load ();
        }
    void Awake() {
        // Only survival uses the panel; Unity runs Awake before Start, so the panel is found,
        // given full alpha and hidden before the first Update.
        if (WorldScript.meGameMode == eGameMode.eSurvival) {
            Inventory_Panel = GameObject.Find ("Inventory_Panel");
            Inventory_Panel.GetComponent<UIPanel>().alpha = 1.0f;
            Inventory_Panel.SetActive (false);
                }
        }
    // Update is called once per frame
    void Update () {
        // Creative mode skips all inventory handling, the autosave countdown included.
        if (WorldScript.meGameMode == eGameMode.eCreative) {
            return;
                }


        // An open console or a focused text field forces the panel shut and returns early, so
        // typing I, Q or E there does not act on the inventory, and the countdown pauses for that
        // frame.
        if (Console.IsOpen) {
            mbActive = false;
            Inventory_Panel.SetActive(mbActive);
            return;
        }

        if (UIManager.mbEditingTextField) {
            mbActive = false;
            Inventory_Panel.SetActive (mbActive);
            return;
        }

        if (Input.GetKeyDown(KeyCode.I)) {
            mbActive = !mbActive;
            Inventory_Panel.SetActive (mbActive);
            Debug.Log("Inventory Active : " + mbActive);
                }

        // Ticks the countdown described on mrDirtyTimer; a save happens on the first frame it
        // drops below zero.
        mrDirtyTimer -= Time.deltaTime;
        if (mrDirtyTimer<0) {
            Save ();
            mrDirtyTimer = 999999.9f;
        }

        if (mbActive) {
            if (Input.GetKeyDown(KeyCode.Q)) {
                // Drop whatever you can
                for (int x=0;x<mnInventoryX;x++) {
                    for (int y=0;y<mnInventoryY;y++) {
                        // Q only drops the first slot, in scan order, that holds units and whose
                        // type is neither a resource nor craftable; those two kinds are never
                        // dropped by Q.
                        if (BuildPermissionScript.IsResource(maInventory[x,y].meCubeType)) {
                            continue;
                                    }
                                    if (BuildPermissionScript.IsCraftable(maInventory[x,y].meCubeType)) {
                                        continue;
                                            }

                        if (maInventory[x,y].mnCount>0) {
                            Debug.Log ("Dropping " + maInventory[x,y].mnCount);
                                    Vector3 pos = WorldScript.instance.localPlayerInstance.mPosition + Vector3.up;
                                    // The count is not decremented per spawn; after 102 spawns those
                                    // 102 are subtracted and saved, so a stack of 250 drops 102 and
                                    // keeps 148.
                                    for (int i=0;i<maInventory[x,y].mnCount;i++) {
                                CollectableManager.instance.SpawnCollectable (pos, maInventory[x,y].meCubeType, 1, WorldScript.instance.localPlayerInstance.mForwards + Vector3.up, 2.0f);
                                                if (i>100) {
                                                    maInventory[x,y].mnCount -= i+1;
                                                    Save ();
                                                                return;
                                                        }
                                        }
                                    // After a full drop the slot is reset to type 0 so
                                    // StartNewStack can reuse it.
                                    maInventory[x,y].meCubeType = 0;
                                    maInventory[x,y].mnCount = 0;
                            // Pushing x and y past the grid size ends both loops after the break,
                            // so one press drops at most one slot.
                            x=99;
                            y=99;
                            break;
                        }

                    
                        }
                    }
                // Saves straight away instead of waiting for the countdown, whether or not
                // anything was dropped.
                Save ();
                }

            // E tries a fixed list of cube types in priority order and stops after the first one
            // that TryAndDrop actually dropped; each call drops at most 102 units.
            if (Input.GetKeyDown(KeyCode.E)) {
                // Drop Something Important (not logs, sand)

                if (TryAndDrop (87, 100)) {
                    return;
                                }
                if (TryAndDrop (5, 100)) {
                    return;
                        }
                if (TryAndDrop (46, 100)) {
                    return;
                        }
                if (TryAndDrop (14, 100)) {
                    return;
                        }
                if (TryAndDrop (80, 100)) {
                    return;
                        }


                        }


                }
         }
    /// <summary>
    /// Drops from the first slot of type lType with a positive count, spawning one collectable per
    /// unit above the player and decrementing as it goes. It stops when the slot empties or once i
    /// exceeds lnMax: with lnMax 100 and a stack of 250, spawns run for i 0 to 101, so 102 leave
    /// and 148 stay. Returns true after any drop and false when no slot of that type has units. An
    /// emptied slot keeps its type at count 0.
    /// </summary>
    bool TryAndDrop(ushort lType, int lnMax) {
        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {

                if (maInventory[x,y].meCubeType != lType) {
                    continue;
                            }
                if (maInventory[x,y].mnCount>0) {
                    Debug.Log ("Dropping " + maInventory[x,y].mnCount);
                    Vector3 pos = WorldScript.instance.localPlayerInstance.mPosition + Vector3.up;
                    int nAmount = maInventory[x,y].mnCount;
                    for (int i=0;i<nAmount;i++) {
                        CollectableManager.instance.SpawnCollectable (pos, maInventory[x,y].meCubeType, 1, WorldScript.instance.localPlayerInstance.mForwards + Vector3.up, 2.0f);
                        maInventory[x,y].mnCount --;
                        if (maInventory[x,y].mnCount<=0) {
                           
                            return true;
                                    
                                }
                        if (i>lnMax) {
                                    return true;
                                            }
                                }

                    return true;
                         }
                }
                }

        // Not there already? Lower standards!
        return false;
                
        }
    /// <summary>
    /// Writes the cube grid as 8 bytes per slot (ushort type, ushort value, int count), 640 bytes
    /// for 80 slots, in the x-outer, y-inner order Load reads. FileMode.Create replaces the
    /// previous file.
    /// </summary>
    void Save () {
        string playerDir = PlayerWorldSettings.CheckAndCreatePlayerDirectory();
        string file = playerDir + Path.DirectorySeparatorChar + INVENTORY_FILE;
        BinaryWriter bw = new BinaryWriter(new FileStream(file, FileMode.Create, FileAccess.Write));
        // Format is 16bit tID, 16bit value, 32bit count
        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {
                bw.Write (maInventory[x,y].meCubeType);
                bw.Write (maInventory[x,y].meCubeValue);
                bw.Write (maInventory[x,y].mnCount);
                            }
                }
        bw.Close ();

        playerDir = PlayerWorldSettings.CheckAndCreatePlayerDirectory();
        file = playerDir + Path.DirectorySeparatorChar + INVENTORY_ITEM_FILE;
        bw = new BinaryWriter(new FileStream(file, FileMode.Create, FileAccess.Write));

        // Version first, then items in the same slot order as the cube file.
        bw.Write (INVENTORY_VERSION);
        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {

                // Every slot is passed, null ones included; Load makes exactly one DeserialiseItem
                // call per slot in this order.
                ItemManager.instance.mItemFile.SerialiseItem (maItemInventory[x,y], bw);
                            }
                }
        bw.Close ();
        
        }
    void Load() {
        Debug.Log ("Inventory Loading");
        string playerDir = PlayerWorldSettings.CheckAndCreatePlayerDirectory();
        string file = playerDir + Path.DirectorySeparatorChar + INVENTORY_FILE;
        // With no cube file the player gets two starting stacks through Collect, and the method
        // returns before the item file, leaving the item grid all null.
        if (!System.IO.File.Exists(file)) {
            // First time in survival
            Debug.LogWarning ("Giving player free Extractor and free Power Hub! Don't spend it all in one place!");
            PlayerInventory.instance.Collect(503,2);
            PlayerInventory.instance.Collect(20,5);
                    mbFirstTimeInSurvival = true;
            mbAttemptedLoad = true;
            return;
                }
        mbAttemptedLoad = true;
        BinaryReader br = new BinaryReader(new FileStream(file, FileMode.Open, FileAccess.Read));

        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {
                // Reads must match Save's writes field for field: UInt16, UInt16, Int32.
                maInventory[x,y].meCubeType = br.ReadUInt16();
                maInventory[x,y].meCubeValue = br.ReadUInt16();
                maInventory[x,y].mnCount = br.ReadInt32();
                            }
                }
        br.Close ();

        playerDir = PlayerWorldSettings.CheckAndCreatePlayerDirectory();
        file = playerDir + Path.DirectorySeparatorChar + INVENTORY_ITEM_FILE;
        // A missing item file keeps the cube grid just loaded and leaves every item slot null.
        if (!System.IO.File.Exists(file)) {
            Debug.Log ("Failed to load " + file);
                    return;
                }
        br = new BinaryReader(new FileStream(file, FileMode.Open, FileAccess.Read));
        int nVersion = br.ReadInt32 ();
        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {
                
                
                maItemInventory[x,y] = ItemManager.instance.mItemFile.DeserialiseItem (br);
                            }
                }
        br.Close ();
    }
    /// <summary>
    /// Returns the count of the first slot of that type only, not a total: slots of 3 and 4 give 3,
    /// whereas GetCubeTypeCount gives 7. Passing type 0 returns the first free slot's count.
    /// </summary>
    public int HowMany(ushort lType) {
        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {
                if (maInventory[x,y].meCubeType != lType) {
                    continue;
                            }
                return maInventory[x,y].mnCount;
                        }
                }
        return 0;
        }
    /// <summary>
    /// Contains and Remove apply the same per-slot test, so when Contains passes, Remove finds the
    /// same first slot and subtracts from it.
    /// </summary>
    public bool AttemptToRemove(ushort lType, uint lnCount) {
        if (Contains (lType, lnCount)) {
            Remove (lType, lnCount);
            return true;
                }
        return false;
        }
    /// <summary>
    /// True only when a single slot holds at least lnCount; stacks are not combined, so slots of 3
    /// and 4 fail a request for 5. Comparing int mnCount with uint lnCount promotes both to long,
    /// so there is no unsigned wraparound.
    /// </summary>
    public bool Contains(ushort lType, uint lnCount) {
        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {
                if (maInventory[x,y].meCubeType != lType) {
                    continue;
                            }
                if (maInventory[x,y].mnCount<lnCount) {
                    continue;
                            }
                return true;
                        }
                }
        // On a miss, a null TerrainData entry for lType is logged as a diagnostic; the result is
        // still false.
        if (TerrainData.mEntries[lType] == null) {
            Debug.Log ("Why are we looking for nameless entry " + lType + "?)");
                }

        return false;
        }
    /// <summary>
    /// Subtracts from the first slot holding at least lnCount and sets the countdown to one second.
    /// A slot brought to 0 keeps its type. If no single slot suffices, nothing changes and a
    /// warning is logged.
    /// </summary>
    public void Remove(ushort lType, uint lnCount) {
        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {
                if (maInventory[x,y].meCubeType != lType) {
                    continue;
                            }
                if (maInventory[x,y].mnCount<lnCount) {
                    continue;
                            }
                maInventory[x,y].mnCount -= (int)lnCount;
                mrDirtyTimer = 1.0f;
                                return;
                        }
                }
        Debug.LogWarning("Error, inventory failed to supply expected resource!");
        return;
        }
    public void AddItem(ItemBase lItemToAdd) {
        Debug.Log ("Attempting to add item!");
        if (lItemToAdd == null) {
            Debug.Log ("Error, attempting to add null ItemBase to Inventory?");
            return;
                }
        // Null items are rejected before this point, so only real additions start the five-second
        // save countdown.
        mrDirtyTimer = 5.0f;

        // This error log does not return, so an ItemCubeStack falls through to the else branch
        // below and takes a new slot like any non-stack item.
        if (lItemToAdd.mType == ItemType.ItemCubeStack) {
            Debug.LogError("Do not add item cubes stacks yet");
            }

        // ItemStacks first merge into an existing slot with the same item ID and only open a new
        // slot when none exists.
        if (lItemToAdd.mType == ItemType.ItemStack) {
            if (AddToStack (lItemToAdd)) {
                return;
                        }
            StartNewStack (lItemToAdd);
                } else {
            StartNewStack (lItemToAdd);
                }
                
                
     }
    
    /// <summary>
    /// Sums counts over every slot of lType, skipping empty ones.
    /// </summary>
    public int GetCubeTypeCount(ushort lType) {
        int nCount = 0;
        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {
                if (maInventory[x,y].mnCount ==0) {
                    continue;
                            }
                if (maInventory[x,y].meCubeType == lType) {
                    nCount += maInventory[x,y].mnCount;
                            }
                        }
                }
        return nCount;
        }
    /// <summary>
    /// Sums mnAmount over every non-null slot with that item ID, reading each through an ItemStack
    /// cast.
    /// </summary>
    public int GetItemCount(int lnItemId) {
        int nCount = 0;
        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {
                if (maItemInventory[x,y] == null) {
                    continue;
                    }
                if (maItemInventory[x,y].mnItemID != lnItemId) {
                    continue;
                            }
                nCount += (maItemInventory[x,y] as ItemStack).mnAmount;
                        }
                }
        return nCount;
        }
    public void RemoveItem(int lnItemId, int lnCount) {
        // Assume already have the requisites
        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {
                if (maItemInventory[x,y] == null) {
                    continue;
                            }
                if (maItemInventory[x,y].mnItemID != lnItemId) {
                    continue;
                            }

                // A slot holding more than the remainder is reduced and ends the call. Otherwise
                // slots are drained in scan order: with slots of 3 and 4 and a request for 5, the
                // first gives 3, leaving 2, and the second drops to 2. Drained stacks stay in
                // place with mnAmount 0 rather than becoming null.
                if ((maItemInventory[x,y] as ItemStack).mnAmount>lnCount) {
                    (maItemInventory[x,y] as ItemStack).mnAmount -= lnCount;
                    return;
                            }
                if ((maItemInventory[x,y] as ItemStack).mnAmount>0) {
                   int lnOut = lnCount;
                   if (lnOut>(maItemInventory[x,y] as ItemStack).mnAmount) {
                        lnOut = (maItemInventory[x,y] as ItemStack).mnAmount;
                                }
                   lnCount-= lnOut;
                    (maItemInventory[x,y] as ItemStack).mnAmount -= lnOut;
                    // Reached with 0 when a slot held exactly the remainder.
                    if (lnCount==0) {
                        return;
                            }
                }
                        }
                }

        // Reached when the matching stacks together held less than requested; lnCount is then the
        // shortfall.
        Debug.LogError ("Error! Attempted to remove items from inventory, but had " + lnCount + " of item ID " + lnItemId + " left to search for!");
        }
    /// <summary>
    /// Merges into the first slot with the same item ID, with no capacity limit, by adding the
    /// incoming amount; the incoming object itself is not stored.
    /// </summary>
    bool AddToStack(ItemBase lItemToAdd) {
        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {
                if (maItemInventory[x,y] == null) {
                    continue;
                            }
                if (maItemInventory[x,y].mnItemID != lItemToAdd.mnItemID) {
                    continue;
                            }

                // Ill fit, put it in
                (maItemInventory[x,y] as ItemStack).mnAmount += (lItemToAdd as ItemStack).mnAmount;
                Debug.Log("Item Added to Inventory. Stack now " + (maItemInventory[x,y] as ItemStack).mnAmount);
                return true;
                        }
                }
    
        // Couldn't fit it in
        return false;
        }
    /// <summary>
    /// Stores the given object reference in the first null slot; returns false once all 80 slots
    /// are filled.
    /// </summary>
    bool StartNewStack(ItemBase lItemToAdd) {
        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {
                if (maItemInventory[x,y] != null) {
                    continue;
                            }

                // Fine, we'll put it here!
                maItemInventory[x,y] = lItemToAdd;
                if (maItemInventory[x,y] is ItemStack) {
                    Debug.Log ("Started new Item Stack, size now " + (maItemInventory[x,y] as ItemStack).mnAmount);
                }
                return true;
                        }
                }
        // No space for new stack
        return false;
                }
    /// <summary>
    /// Sets the countdown to five seconds. A zero count is only logged and still goes on to be
    /// added, and an existing stack of the type wins over a new slot.
    /// </summary>
    public void Collect(ushort lType, int lnCount) {
        // COLLECTES CUBES
       mrDirtyTimer = 5.0f;
        if (lnCount == 0) {
            Debug.Log("Adding zero material to inventory?" + lType + "(Probably currency)");
            }
        if (AddToStack (lType, lnCount)) {
            return;
            }

        StartNewStack (lType, lnCount);
        }
    /// <summary>
    /// The first slot whose type equals lType gets the count added with no cap, including a slot
    /// left at 0 by a drop or Remove.
    /// </summary>
    bool AddToStack(ushort lType, int lnCount) {
        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {
                if (maInventory[x,y].meCubeType != lType) {
                    continue;
                }

                // Ill fit, put it in
                maInventory[x,y].mnCount += lnCount;
                return true;
            }
        }

        // Couldn't fit it in
        return false;
    }
    /// <summary>
    /// Claims the first slot of type 0; returns false with a log when every slot has a nonzero
    /// type.
    /// </summary>
    bool StartNewStack(ushort lType, int lnCount) {
        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {
                if (maInventory[x,y].meCubeType !=0) {
                    continue;
                            }

                // Fine, we'll put it here!
                Debug.Log ("New stack " + lType + " at X:" + x + "Y:" + y);
                maInventory[x,y].meCubeType = lType;
                maInventory[x,y].mnCount += lnCount;
                return true;
            }
        }
        Debug.Log ("Player inventory full!");
        return false;
    }
    public Texture2D mHUDTex;
    public Texture2D WorkInProgress;
    public int mnBaseX;
    public int mnBaseY;
    public float mrSizeX;
    public float mrSizeY;
    public int mnGapX;
    public int mnGapY;
    public void ManualGUI() {
        if (!mbActive) {
            return;
                }
        // The full 1920 by 1080 backdrop is drawn first, so the slots appear on top of it.
        GUI.DrawTexture (new Rect (0, 0, 1920, 1080), WorkInProgress);
        for (int x=0;x<mnInventoryX;x++) {
            for (int y=0;y<mnInventoryY;y++) {
                // With mrSizeX 64, mnGapX 4 and mnBaseX 100, column 2 starts at 2*(64+4)+100 =
                // 236; rows work the same way.
                float fX = x * (mrSizeX + mnGapX) + mnBaseX;
                float fY = y * (mrSizeY + mnGapY) + mnBaseY;
                // Empty slots are still drawn, at quarter alpha.
                if (maInventory[x,y].mnCount>0) {
                    GUI.color = Color.white;
                        } else {
                    GUI.color = new Color(1,1,1,0.25f);
                        }
                Rect r =new Rect(fX,fY,mrSizeX,mrSizeY);
                // Picks this slot's cube type's sub-rectangle of the atlas mHUDTex through
                // TerrainUV.
                Rect r2 = TerrainUV.GetTerrainSideUV(maInventory[x,y].meCubeType,0);
                GUI.DrawTextureWithTexCoords (r, mHUDTex, r2); 
                
                
                if (maInventory[x,y].mnCount>0) {
                    // Draw count and name
                    GUI.color = Color.black;
                    GUI.TextArea(r,maInventory[x,y].mnCount.ToString(),Style);
                    r.x--;
                    r.y--;
                    GUI.color = Color.white;
                    GUI.TextArea(r,maInventory[x,y].mnCount.ToString(),Style);
                    r.x++;
                    r.y++;

                    r.y+= 16;
                    string name = "Unknown";

                    if (TerrainData.mEntries[maInventory[x,y].meCubeType] != null) {
                        name = TerrainData.mEntries[maInventory[x,y].meCubeType].Name;
                            }
                    GUI.color = Color.black;
                    GUI.TextArea(r,name,Style);
                    GUI.color = Color.white;
                    r.x--;
                    r.y--;
                    GUI.TextArea(r,name,Style);
                                        }
                }
                }
        }

    /// <summary>
    /// Saves on quit so changes still waiting on the countdown are written.
    /// </summary>
    void OnApplicationQuit() {
        Debug.Log("Application Quit causing Inventory AutoSave!");
        Save();
    }
}
