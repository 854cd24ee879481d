/*
 * Outside survival mode, with the laser drill selected, runs a schematic tool. The player marks
 * two corners with Insert and Delete, End copies the blocks between them into a CopyPasteEntry,
 * and Home builds that entry into the world at the gizmo plus an anchor offset. Before each paste,
 * CreateUndoBuffer records the blocks the paste will cover, so Backspace can build them back.
 * While an entry is ready, X, Y and Z either move the anchor or mirror the entry, R rotates it,
 * and < adds it to the selected library folder, which LoadEntries fills from disk at Start. Update
 * reads every key each frame, and ManualGUI draws hints and the library from the same shared
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using UnityEngine;

using Application = UnityEngine.Application;

public class CopyPasteManager : MonoBehaviour
{
    /// <summary>
    /// Set in Start so other code can reach the active manager.
    /// </summary>
    public static CopyPasteManager instance;
    /// <summary>
    /// GUI style shared by every ManualGUI box and label; the library list changes its alignment
    /// for a moment and sets it back.
    /// </summary>
    public GUIStyle mStyle;
    /// <summary>
    /// Chooses what X, Y and Z do while an entry is ready: eTranslate moves the anchor through
    /// UpdateAnchor, and eFlip mirrors the entry through UpdateFlip. LeftShift and LeftControl
    /// switch between them.
    /// </summary>
    private CopyPasteManager.eModMode meModMode;
    public List<string> maCategories;
    /// <summary>
    /// Library browser state: ? or / toggles the panel, mnSelectedLibrary indexes
    /// maSchematicFolders and wraps, and mnSelectedLibraryEntry indexes that folder's maSchematics,
    /// is clamped, and returns to 0 when the folder changes.
    /// </summary>
    private bool mbShowLibrary;
    private int mnSelectedLibraryEntry;
    private int mnSelectedLibrary;
    private CopyPasteManager.eState meState;
    /// <summary>
    /// Taken from the player each time F11 switches the tool on. Grab, paste and undo use it to
    /// turn Unity positions into world cube coordinates, so all three rely on that switch-on.
    /// </summary>
    private WorldFrustrum mFrustrum;
    /// <summary>
    /// Recomputed every frame while both corners are shown. Start is the smaller block coordinate
    /// on each axis and end is one past the larger, so end minus start is the size.
    /// </summary>
    private int mnStartX;
    private int mnStartY;
    private int mnStartZ;
    private int mnEndX;
    private int mnEndY;
    private int mnEndZ;
    /// <summary>
    /// Block offset added to the gizmo position for the preview and the paste. It is reset to zero
    /// when F11 switches the tool on and changes by one per key press in UpdateAnchor.
    /// </summary>
    private int mnAnchorX;
    private int mnAnchorY;
    private int mnAnchorZ;
    /// <summary>
    /// The copy being worked on. It can be a library entry itself (saved or loaded), so placing a
    /// corner or grabbing starts a new entry rather than clearing it. It is set to null when the tool
    /// is hidden or toggled off and is not recreated on toggle-on.
    /// </summary>
    private CopyPasteEntry mCurrent;
    /// <summary>
    /// Holds the world blocks the last paste covered, with their own sizes, so Backspace can build
    /// them again.
    /// </summary>
    private CopyPasteEntry mUndo;
    public List<SchematicLibraryFolder> maSchematicFolders;
    /// <summary>
    /// One preview object per cell of mCurrent, indexed like its arrays; cells of type 1 stay null.
    /// ClearCopyPasteObjects walks it using mCurrent's sizes, so it must be destroyed before
    /// mCurrent changes size.
    /// </summary>
    public GameObject[,,] maSchematicPreviewObjects;
    public GameObject OrientationGizmo;
    public GameObject Gizmo;
    /// <summary>
    /// Whether each corner's renderer is enabled serves as the flag that the corner is placed;
    /// Update and ManualGUI both test it.
    /// </summary>
    public GameObject Corner1Object;
    public GameObject Corner2Object;
    /// <summary>
    /// Moved and emitted many times each frame to draw the selection box.
    /// </summary>
    public ParticleSystem CornerParticles;
    public GameObject CopyBlock;
    /// <summary>
    /// Set when mCurrent was loaded from a library entry rather than a fresh grab; it stops the
    /// same entry from being saved again.
    /// </summary>
    private bool mbCurrentObjectIsFromLibrary;
    /// <summary>
    /// Set by CreateUndoBuffer and never cleared here, so after the first paste Backspace always
    /// has a buffer to replay.
    /// </summary>
    private bool mbUndoBufferReady;
    /// <summary>
    /// World cube coordinates of the low corner of the undo region, which is the paste position at
    /// the Home press.
    /// </summary>
    private long mnUndoAnchorX;
    private long mnUndoAnchorY;
    private long mnUndoAnchorZ;
    /// <summary>
    /// Library panel animation value from 0 to 1. ManualGUI draws the panel only above 0.1 and
    /// scales its widths by the square of this value.
    /// </summary>
    private float mrLibraryTime;
    public bool mbEnabled;
    /// <summary>
    /// Counts frames outside survival mode; Update moves the preview objects only on frames where
    /// this count is a multiple of 5.
    /// </summary>
    private int mnUpdates;
    /// <summary>
    /// Status line drawn at the bottom by ManualGUI; each action overwrites it.
    /// </summary>
    private string mLastActionString = "Custom Object Manager";

    public CopyPasteManager()
    {
    }

    /// <summary>
    /// Folder under Application.persistentDataPath with one subfolder per library folder.
    /// DEFAULT_DIR names the subfolder that receives loose files, and COPY_PASTE_EXT is the pattern
    /// used to find them.
    /// </summary>
    public static string COPY_PASTE_DIR = "Schematics";
    public static string DEFAULT_DIR = "Default";
    public static string COPY_PASTE_EXT = ".schematic";

    /// <summary>
    /// Sets the singleton and creates fresh entries before LoadEntries runs. The folder list must
    /// exist before LoadEntries appends to it.
    /// </summary>
    private void Start()
    {
        meModMode = CopyPasteManager.eModMode.eTranslate;
        CopyPasteManager.instance = this;
        this.maSchematicFolders = new List<SchematicLibraryFolder>();
        this.mCurrent = new CopyPasteEntry();
        this.mUndo = new CopyPasteEntry();
        this.LoadEntries();
    }

    /// <summary>
    /// Destroys every preview object and drops the array. The loops use mCurrent's sizes as the
    /// array bounds, so UpdateRotate calls this before it resizes mCurrent. When mCurrent is
    /// missing, this only creates an empty entry and drops the array.
    /// </summary>
    private void ClearCopyPasteObjects()
    {
        if (this.mCurrent == null)
        {
            this.mCurrent = new CopyPasteEntry();
            Debug.Log("Can't clear CP objects if we have no current!");
            this.maSchematicPreviewObjects = null;
        }
        else
        {
            for (int x = 0; x < this.mCurrent.mnX; ++x)
            {
                for (int y = 0; y < this.mCurrent.mnY; ++y)
                {
                    for (int z = 0; z < this.mCurrent.mnZ; ++z)
                    {
                        Destroy(this.maSchematicPreviewObjects[x, y, z]);
                        this.maSchematicPreviewObjects[x, y, z] = null;
                    }
                }
            }
            this.maSchematicPreviewObjects = null;
        }
    }

    /// <summary>
    /// Returns to eIdle, removes the preview and clears the library flag. Callers run it before a
    /// new entry replaces mCurrent.
    /// </summary>
    public void ResetObjects()
    {
        this.meState = CopyPasteManager.eState.eIdle;
        this.ClearCopyPasteObjects();
        this.mbCurrentObjectIsFromLibrary = false;
    }

    /// <summary>
    /// Copies the world cube type and cube data into mUndo for every cell of mCurrent's size,
    /// starting at lAnchor. It must run before the paste builds anything, or it would capture the
    /// pasted blocks. The region follows mCurrent's full size, not just the cells that will be
    /// built.
    /// </summary>
    public void CreateUndoBuffer(Vector3 lAnchor)
    {
        this.mUndo.Clear();
        this.mUndo.Prepare(this.mCurrent.mnX, this.mCurrent.mnY, this.mCurrent.mnZ);
        // The converted anchor is kept in the mnUndoAnchor fields for the Backspace replay.
        this.mFrustrum.GetCoordsFromUnity(lAnchor, out this.mnUndoAnchorX, out this.mnUndoAnchorY, out this.mnUndoAnchorZ);
        int lnSizeX = this.mCurrent.mnX;
        int lnSizeY = this.mCurrent.mnY;
        int lnSizeZ = this.mCurrent.mnZ;
        for (int x = 0; x < lnSizeX; ++x)
        {
            for (int y = 0; y < lnSizeY; ++y)
            {
                for (int z = 0; z < lnSizeZ; ++z)
                {
                    long lnX = (long) x + this.mnUndoAnchorX;
                    long lnY = (long) y + this.mnUndoAnchorY;
                    long lnZ = (long) z + this.mnUndoAnchorZ;
                    ushort lCubeType = WorldScript.instance.GetCube(lnX, lnY, lnZ);
                    Segment segment = WorldScript.instance.GetSegment(lnX, lnY, lnZ);
                    if (segment == null)
                        Debug.LogError("Missing segment in undo store?");
                    if (!segment.mbInitialGenerationComplete)
                        Debug.LogError("Initial gen imcomplete");
                    // A segment flagged as empty gets its arrays filled, so that
                    // GetCubeDataNoChecking below has something to read.
                    if (segment.maCubes == null)
                    {
                        if (segment.mbIsEmpty)
                        {
                            segment.PopulateEmptySegment();
                        }
                        else
                        {
                            Debug.LogError("Null cubes during undo prep, but segment wasn't empty?");
                        }
                        Debug.Log("PopulateEmptySegment for successful undo!");
                    }
                    // The modulo turns world coordinates into the cube's position inside its
                    // 16-per-side segment; for example, world x 37 gives local x 5.
                    CubeData lCubeData = segment.GetCubeDataNoChecking((int) (lnX % 16L), (int) (lnY % 16L), (int) (lnZ % 16L));
                    this.mUndo.maCubeData[x, y, z] = lCubeData;
                    this.mUndo.maData[x, y, z] = lCubeType;
                }
            }
        }
        this.mbUndoBufferReady = true;
        this.mLastActionString = "Undo buffer stored";
    }

    /// <summary>
    /// Performs the same teardown as switching off with F11, but without the sound, and does
    /// nothing when the tool is already off. It leaves mCurrent null.
    /// </summary>
    public void Hide()
    {
        if (!this.mbEnabled)
            return;
        this.mbEnabled = false;
        this.Corner1Object.renderer.enabled = false;
        this.Corner2Object.renderer.enabled = false;
        this.Gizmo.renderer.enabled = false;
        this.OrientationGizmo.renderer.enabled = false;
        this.ResetObjects();
        this.mCurrent = null;
        UIManager.instance.CloseCopyPastePanel();
    }

    /// <summary>
    /// Runs the whole tool each frame. It exits early, in this order, for: survival mode (before
    /// the frame counter moves), any weapon other than the laser drill, the creative manager being
    /// active while this tool is off, an open console, text editing, or pause. After that come F11
    /// toggling, undo, library browsing, corner placement and grabbing. In eReadyToPlace it then
    /// handles the transform, paste and save keys.
    /// </summary>
    private void Update()
    {
        if (WorldScript.meGameMode == eGameMode.eSurvival)
            return;
        ++this.mnUpdates;
        if (WeaponSelectScript.meActiveWeapon != eWeaponType.eLaserDrill)
            return;
        if (!this.mbEnabled && CreativeManager.instance.mbEnabled)
            return;
        if (Console.IsOpen || UIManager.mbEditingTextField || UIManager.GamePaused)
            return;
        if (Input.GetKeyDown(KeyCode.F11))
        {
            this.mbEnabled = !this.mbEnabled;
            if (this.mbEnabled)
            {
                this.meState = CopyPasteManager.eState.eIdle;
                // mFrustrum is set only here, so grab, paste and undo all use the frustrum
                // captured at the last switch-on.
                this.mFrustrum = WorldScript.instance.mPlayerFrustrum;
                this.Gizmo.renderer.enabled = true;
                this.Corner1Object.renderer.enabled = false;
                this.Corner2Object.renderer.enabled = false;
                this.OrientationGizmo.renderer.enabled = true;
                this.mnAnchorX = 0;
                this.mnAnchorY = 0;
                this.mnAnchorZ = 0;
                UIManager.instance.OpenCopyPastePanel();
            }
            else
            {
                // Switching off hides the markers, removes the preview and drops mCurrent, just as
                // Hide does.
                this.Corner1Object.renderer.enabled = false;
                this.Corner2Object.renderer.enabled = false;
                this.Gizmo.renderer.enabled = false;
                this.OrientationGizmo.renderer.enabled = false;
                this.ResetObjects();
                this.mCurrent = null;
                UIManager.instance.CloseCopyPastePanel();
            }
            // The toggle sound plays for both switching on and switching off.
            AudioHUDManager.instance.Toggle();
        }
        if (this.mbEnabled)
        {
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                // Replays mUndo at mnUndoAnchor through BuildIgnoreDuplicates. A true result
                // counts as a build and a false result as a dup, for the status line.
                if (this.mbUndoBufferReady)
                {
                    int mnX = this.mUndo.mnX;
                    int mnY = this.mUndo.mnY;
                    int mnZ = this.mUndo.mnZ;
                    int lnDupCount = 0;
                    int lnBuildCount = 0;
                    for (int x = 0; x < mnX; ++x)
                    {
                        // Sleeps 1 ms per x slice and per y row. A 10 by 10 footprint therefore
                        // blocks the frame for about 10 + 100 = 110 ms, whatever its height.
                        Thread.Sleep(1);
                        for (int y = 0; y < mnY; ++y)
                        {
                            Thread.Sleep(1);
                            for (int z = 0; z < mnZ; ++z)
                            {
                                long lnX = (long) x + this.mnUndoAnchorX;
                                long lnY = (long) y + this.mnUndoAnchorY;
                                long lnZ = (long) z + this.mnUndoAnchorZ;
                                // BuildIgnoreDuplicates returns false for a duplicate (or a segment
                                // that is not loaded) and true for a queued build.
                                if (WorldScript.instance.BuildIgnoreDuplicates(lnX, lnY, lnZ, this.mUndo.maData[x, y, z], this.mUndo.maCubeData[x, y, z].mValue))
                                    ++lnBuildCount;
                                else
                                    ++lnDupCount;
                            }
                        }
                    }
                    this.mLastActionString = "Undo completed ok (" + lnDupCount.ToString() + " dups and +" + lnBuildCount.ToString() + " builds!)";
                }
                else
                    this.mLastActionString = "Can't undo, no buffer!";
            }
            if (Input.GetKeyDown(KeyCode.Question) || Input.GetKeyDown(KeyCode.Slash))
            {
                this.mbShowLibrary = !this.mbShowLibrary;
                if (this.mbShowLibrary)
                    AudioHUDManager.instance.HUDIn();
                else
                    AudioHUDManager.instance.HUDOut();
            }
            if (this.mbShowLibrary)
            {
                // Grows by about 15 per second and is capped at 1, so the panel opens in roughly a
                // fifteenth of a second. While the panel is hidden, the value is multiplied by
                // 0.55 each frame instead.
                this.mrLibraryTime = this.mrLibraryTime + Time.deltaTime * 15f;
                if ((double) this.mrLibraryTime > 1.0)
                    this.mrLibraryTime = 1f;
                if (Input.GetKeyDown(KeyCode.DownArrow))
                {
                    ++this.mnSelectedLibraryEntry;
                    // Clamps to the last entry. In an empty folder this gives -1, and the Return
                    // check below refuses to load while the folder has no entries.
                    if (this.mnSelectedLibraryEntry >= this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Count)
                        this.mnSelectedLibraryEntry = this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Count - 1;
                }
                if (Input.GetKeyDown(KeyCode.UpArrow))
                {
                    --this.mnSelectedLibraryEntry;
                    if (this.mnSelectedLibraryEntry < 0)
                        this.mnSelectedLibraryEntry = 0;
                }
                if (Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    // Left and Right wrap around the folder list and restart at the first entry of
                    // the new folder.
                    this.mnSelectedLibraryEntry = 0;
                    --this.mnSelectedLibrary;
                    if (this.mnSelectedLibrary < 0)
                        this.mnSelectedLibrary = this.maSchematicFolders.Count - 1;
                }
                if (Input.GetKeyDown(KeyCode.RightArrow))
                {
                    this.mnSelectedLibraryEntry = 0;
                    ++this.mnSelectedLibrary;
                    if (this.mnSelectedLibrary >= this.maSchematicFolders.Count)
                        this.mnSelectedLibrary = 0;
                }
                // Loading replaces the preview and switches to eReadyToPlace. The negative-size
                // check only logs, and loading carries on.
                if (Input.GetKeyDown(KeyCode.Return) && this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Count > 0)
                {
                    Debug.Log("*** Preparing Schematic " + this.mnSelectedLibraryEntry.ToString() + "[" + this.maSchematicFolders[this.mnSelectedLibrary].maSchematics[this.mnSelectedLibraryEntry].mName + "] from library ***");
                    this.ResetObjects();
                    // mCurrent is replaced by a copy of the library entry below, so later rotates
                    // and flips leave the stored entry alone.
                    this.mCurrent = this.maSchematicFolders[this.mnSelectedLibrary].maSchematics[this.mnSelectedLibraryEntry];
                    if (this.mCurrent.mnX < 0 || this.mCurrent.mnY < 0 || this.mCurrent.mnZ < 0)
                    {
                        Debug.Log("Entry " + this.mnSelectedLibraryEntry.ToString() + " invalid, negative size?");
                        Debug.Log("X: " + this.mCurrent.mnX);
                        Debug.Log("Y: " + this.mCurrent.mnY);
                        Debug.Log("Z: " + this.mCurrent.mnZ);
                        Debug.Log("Library " + this.maSchematicFolders[this.mnSelectedLibrary].mName);
                        Debug.LogError(this.mCurrent.mName);
                    }
                    this.mCurrent = this.CopyEntry(this.mCurrent);
                    this.mbShowLibrary = false;
                    this.meState = CopyPasteManager.eState.eReadyToPlace;
                    this.InstantiateCopyObjects();
                    // Set after InstantiateCopyObjects because ResetObjects above cleared it. It
                    // makes < refuse to save this entry again.
                    this.mbCurrentObjectIsFromLibrary = true;
                }
            }
            else
                this.mrLibraryTime = this.mrLibraryTime * 0.55f;
            // Keeps the orientation gizmo 2 units ahead of the player, 2 units up and 1 unit to
            // the right.
            this.OrientationGizmo.transform.position = WorldScript.instance.localPlayerInstance.mPosition + WorldScript.instance.localPlayerInstance.mForwards * 2f + WorldScript.instance.localPlayerInstance.transform.up * 2f + WorldScript.instance.localPlayerInstance.mRight;
            if (WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockSegment != null)
            {
                // The half-block offset centres the gizmo in the picked block. The corner objects
                // copy this position, and the flooring below maps it back to that block.
                this.Gizmo.transform.position = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockPos + new Vector3(0.5f, 0.5f, 0.5f);
                // Insert and Delete each place one corner and discard the current entry and its
                // preview. Any grabbed or loaded entry is lost when a corner moves.
                if (Input.GetKeyDown(KeyCode.Insert))
                {
                    this.Corner1Object.renderer.enabled = true;
                    this.Corner1Object.transform.position = this.Gizmo.transform.position;
                    AudioHUDManager.instance.Build();
                    this.ResetObjects();
                    this.mCurrent = new CopyPasteEntry();
                    this.mLastActionString = "Placed Corner 1";
                }
                if (Input.GetKeyDown(KeyCode.Delete))
                {
                    this.Corner2Object.renderer.enabled = true;
                    this.Corner2Object.transform.position = this.Gizmo.transform.position;
                    AudioHUDManager.instance.Build();
                    this.ResetObjects();
                    this.mCurrent = new CopyPasteEntry();
                    this.mLastActionString = "Placed Corner 1";
                }
            }
            else if (Input.GetKeyDown(KeyCode.Insert))
            {
                Debug.Log("Can't start CP as you're looking at the sky");
                this.mLastActionString = "Can't - you're looking at the sky!";
            }
            // Once both corners are shown, this computes the selection box each frame and outlines
            // it with particles.
            if (this.Corner1Object.renderer.enabled && this.Corner2Object.renderer.enabled)
            {
                this.Corner1Object.transform.RotateAround(new Vector3(0.9f, 1f, 1.1f), Time.deltaTime * 1f);
                this.Corner2Object.transform.RotateAround(new Vector3(0.9f, 1f, 1.1f), Time.deltaTime * 1f);
                // Flooring maps the block-centred positions to their block: 12.5 becomes 12 and
                // -3.5 becomes -4.
                this.mnStartX = Mathf.FloorToInt(this.Corner1Object.transform.position.x);
                this.mnStartY = Mathf.FloorToInt(this.Corner1Object.transform.position.y);
                this.mnStartZ = Mathf.FloorToInt(this.Corner1Object.transform.position.z);
                this.mnEndX = Mathf.FloorToInt(this.Corner2Object.transform.position.x);
                this.mnEndY = Mathf.FloorToInt(this.Corner2Object.transform.position.y);
                this.mnEndZ = Mathf.FloorToInt(this.Corner2Object.transform.position.z);
                if (this.mnStartX > this.mnEndX)
                {
                    int lnSwap = this.mnStartX;
                    this.mnStartX = this.mnEndX;
                    this.mnEndX = lnSwap;
                }
                if (this.mnStartY > this.mnEndY)
                {
                    int lnSwap = this.mnStartY;
                    this.mnStartY = this.mnEndY;
                    this.mnEndY = lnSwap;
                }
                if (this.mnStartZ > this.mnEndZ)
                {
                    int lnSwap = this.mnStartZ;
                    this.mnStartZ = this.mnEndZ;
                    this.mnEndZ = lnSwap;
                }
                // Makes the end exclusive. Corners in blocks 12 and 14 give start 12 and end 15,
                // so the grab below copies 3 blocks along that axis.
                ++this.mnEndX;
                ++this.mnEndY;
                ++this.mnEndZ;
                Vector3 lCornerMin = new Vector3((float) this.mnStartX, (float) this.mnStartY, (float) this.mnStartZ);
                Vector3 lCornerMinXMaxYMinZ = new Vector3((float) this.mnStartX, (float) this.mnEndY, (float) this.mnStartZ);
                Vector3 lCornerMaxXMinYMaxZ = new Vector3((float) this.mnEndX, (float) this.mnStartY, (float) this.mnEndZ);
                Vector3 lCornerMax = new Vector3((float) this.mnEndX, (float) this.mnEndY, (float) this.mnEndZ);
                Vector3 lCornerMinXMinYMaxZ = new Vector3((float) this.mnStartX, (float) this.mnStartY, (float) this.mnEndZ);
                Vector3 lCornerMaxXMaxYMinZ = new Vector3((float) this.mnEndX, (float) this.mnEndY, (float) this.mnStartZ);
                Vector3 lCornerMinXMaxYMaxZ = new Vector3((float) this.mnStartX, (float) this.mnEndY, (float) this.mnEndZ);
                Vector3 lCornerMaxXMinYMinZ = new Vector3((float) this.mnEndX, (float) this.mnStartY, (float) this.mnStartZ);
                // The twelve calls trace the twelve edges of the box that joins the eight corner
                // points.
                this.DoTwoCornerParticles(lCornerMin, lCornerMinXMinYMaxZ);
                this.DoTwoCornerParticles(lCornerMin, lCornerMaxXMinYMinZ);
                this.DoTwoCornerParticles(lCornerMin, lCornerMinXMaxYMinZ);
                this.DoTwoCornerParticles(lCornerMaxXMinYMaxZ, lCornerMax);
                this.DoTwoCornerParticles(lCornerMinXMinYMaxZ, lCornerMinXMaxYMaxZ);
                this.DoTwoCornerParticles(lCornerMaxXMaxYMinZ, lCornerMaxXMinYMinZ);
                this.DoTwoCornerParticles(lCornerMaxXMinYMaxZ, lCornerMinXMinYMaxZ);
                this.DoTwoCornerParticles(lCornerMaxXMinYMaxZ, lCornerMaxXMinYMinZ);
                this.DoTwoCornerParticles(lCornerMinXMaxYMinZ, lCornerMaxXMaxYMinZ);
                this.DoTwoCornerParticles(lCornerMinXMaxYMinZ, lCornerMinXMaxYMaxZ);
                this.DoTwoCornerParticles(lCornerMax, lCornerMaxXMaxYMinZ);
                this.DoTwoCornerParticles(lCornerMax, lCornerMinXMaxYMaxZ);
                // Emits one extra particle at each of the eight corners every frame.
                this.CornerParticles.transform.position = lCornerMin;
                this.CornerParticles.Emit(1);
                this.CornerParticles.transform.position = lCornerMinXMaxYMinZ;
                this.CornerParticles.Emit(1);
                this.CornerParticles.transform.position = lCornerMaxXMinYMaxZ;
                this.CornerParticles.Emit(1);
                this.CornerParticles.transform.position = lCornerMax;
                this.CornerParticles.Emit(1);
                this.CornerParticles.transform.position = lCornerMinXMinYMaxZ;
                this.CornerParticles.Emit(1);
                this.CornerParticles.transform.position = lCornerMaxXMaxYMinZ;
                this.CornerParticles.Emit(1);
                this.CornerParticles.transform.position = lCornerMinXMaxYMaxZ;
                this.CornerParticles.Emit(1);
                this.CornerParticles.transform.position = lCornerMaxXMinYMinZ;
                this.CornerParticles.Emit(1);
                // End copies the box into a new entry sized from start and end. Each cube's type
                // and data are read from the world, starting at the box's low corner.
                if (Input.GetKeyDown(KeyCode.End))
                {
                    this.mLastActionString = "Grabbed object ok!";
                    AudioHUDManager.instance.Toggle();
                    this.mCurrent = new CopyPasteEntry();
                    int mlSizeX = this.mnEndX - this.mnStartX;
                    int mlSizeY = this.mnEndY - this.mnStartY;
                    int mlSizeZ = this.mnEndZ - this.mnStartZ;
                    this.mCurrent.Prepare(mlSizeX, mlSizeY, mlSizeZ);
                    Vector3 lGrabOrigin = lCornerMin;
                    int lnSumOfSides = mlSizeX + mlSizeY + mlSizeZ;
                    Debug.Log("CopyPaste grabbing " + lnSumOfSides.ToString() + "m3");
                    Debug.Log("X:" + mlSizeX);
                    Debug.Log("Y:" + mlSizeY);
                    Debug.Log("Z:" + mlSizeZ);
                    long lnX;
                    long lnY;
                    long lnZ;
                    this.mFrustrum.GetCoordsFromUnity(lGrabOrigin, out lnX, out lnY, out lnZ);
                    int countedSolid = 0;
                    for (int x = 0; x < mlSizeX; ++x)
                    {
                        for (int y = 0; y < mlSizeY; ++y)
                        {
                            for (int z = 0; z < mlSizeZ; ++z)
                            {
                                long lnWorldX = (long) x + lnX;
                                long lnWorldY = (long) y + lnY;
                                long lnWorldZ = (long) z + lnZ;
                                ushort lCubeType = WorldScript.instance.GetCube(lnWorldX, lnWorldY, lnWorldZ);
                                Segment segment = WorldScript.instance.GetSegment(lnWorldX, lnWorldY, lnWorldZ);
                                if (segment == null)
                                    Debug.LogError("Missing segment in copy?");
                                // An empty (all air) segment has no arrays; GetCubeData gives blank data for it.
                                CubeData lCubeData = segment.GetCubeData(lnWorldX, lnWorldY, lnWorldZ);
                                this.mCurrent.maCubeData[x, y, z] = lCubeData;
                                // Counts cells whose type is not 1; the count is used only in the
                                // log.
                                if ((int) lCubeType != 1)
                                    ++countedSolid;
                                this.mCurrent.maData[x, y, z] = lCubeType;
                            }
                        }
                    }
                    Debug.Log("Copy/Paste stored a total of " + countedSolid.ToString() + " solid blocks");
                    // After the copy, the state moves to eReadyToPlace and the preview is built at
                    // the gizmo.
                    this.meState = CopyPasteManager.eState.eReadyToPlace;
                    this.InstantiateCopyObjects();
                }
            }
            if (this.meState == CopyPasteManager.eState.eReadyToPlace)
            {
                // Paste position: the gizmo at the centre of the picked block, plus the anchor
                // offset added below.
                Vector3 position = this.Gizmo.transform.position;
                // LeftShift always selects translate mode, and holding it also makes UpdateAnchor
                // step backwards. LeftControl selects flip mode.
                if (Input.GetKeyDown(KeyCode.LeftShift))
                {
                    if (this.meModMode != CopyPasteManager.eModMode.eTranslate)
                        this.mLastActionString = "Switched to Translation Mode";
                    this.meModMode = CopyPasteManager.eModMode.eTranslate;
                }
                if (Input.GetKeyDown(KeyCode.LeftControl))
                {
                    this.mLastActionString = "Switched to Flip Mode";
                    this.meModMode = CopyPasteManager.eModMode.eFlip;
                }
                // In translate mode X, Y and Z move the anchor; in flip mode the same keys mirror
                // the entry. Only one of these runs in a frame, because the mode does not change
                // between the two checks.
                if (this.meModMode == CopyPasteManager.eModMode.eTranslate)
                    this.UpdateAnchor();
                if (this.meModMode == CopyPasteManager.eModMode.eFlip)
                    this.UpdateFlip();
                if (Input.GetKeyDown(KeyCode.R))
                    this.UpdateRotate();
                position.x += (float) this.mnAnchorX;
                position.y += (float) this.mnAnchorY;
                position.z += (float) this.mnAnchorZ;
                // Preview objects follow the gizmo and anchor only on every fifth counted frame,
                // which limits the work for large entries.
                if (this.mnUpdates % 5 == 0)
                {
                    for (int x = 0; x < this.mCurrent.mnX; ++x)
                    {
                        for (int y = 0; y < this.mCurrent.mnY; ++y)
                        {
                            for (int z = 0; z < this.mCurrent.mnZ; ++z)
                            {
                                if (!((UnityEngine.Object) this.maSchematicPreviewObjects[x, y, z] == (UnityEngine.Object) null))
                                    this.maSchematicPreviewObjects[x, y, z].transform.position = new Vector3((float) x, (float) y, (float) z) + position;
                            }
                        }
                    }
                }
                // Home pastes. It first stores the undo buffer at the same position, then builds
                // every cell except types 1 and 33, which leave the world block in place. Types
                // that use orientation are built with their flags through BuildOrientation.
                if (Input.GetKeyDown(KeyCode.Home))
                {
                    Achievements.instance.UnlockAchievement(Achievements.eAchievements.eSeeingDouble, false);
                    this.CreateUndoBuffer(position);
                    AudioHUDManager.instance.Build();
                    long lnX;
                    long lnY;
                    long lnZ;
                    this.mFrustrum.GetCoordsFromUnity(position, out lnX, out lnY, out lnZ);
                    int mnX = this.mCurrent.mnX;
                    int mnY = this.mCurrent.mnY;
                    int mnZ = this.mCurrent.mnZ;
                    int lnPastedCount = 0;
                    for (int x = 0; x < mnX; ++x)
                    {
                        for (int y = 0; y < mnY; ++y)
                        {
                            for (int z = 0; z < mnZ; ++z)
                            {
                                ushort lCubeType = this.mCurrent.maData[x, y, z];
                                if ((int) lCubeType != 1 && (int) lCubeType != 33)
                                {
                                    long lX = (long) x + lnX;
                                    long lY = (long) y + lnY;
                                    long lZ = (long) z + lnZ;
                                    CubeData cube = this.mCurrent.maCubeData[x, y, z];
                                    if (CubeHelper.UsesOrientation(lCubeType))
                                        WorldScript.instance.BuildOrientation(lX, lY, lZ, lCubeType, cube.mValue, cube.meFlags);
                                    else
                                        WorldScript.instance.BuildIgnoreDuplicates(lX, lY, lZ, lCubeType, cube.mValue);
                                    // Counts cells sent to a build call, not blocks actually
                                    // changed. The total goes to PlayerStats and to the status
                                    // line.
                                    ++lnPastedCount;
                                }
                            }
                        }
                    }
                    PlayerStats.instance.CPBuilt(lnPastedCount);
                    this.mLastActionString = "Pasted object ok! " + lnPastedCount.ToString() + " blocks!";
                }
                // < or , adds mCurrent itself to the selected folder under a randomly numbered
                // name and saves it. Entries loaded from the library are refused.
                if (Input.GetKeyDown(KeyCode.Comma) || Input.GetKeyDown(KeyCode.Less))
                {
                    if (this.mbCurrentObjectIsFromLibrary)
                    {
                        this.mLastActionString = "Object already in library!";
                    }
                    else
                    {
                        this.mCurrent.mName = "Random Named Schematic" + (object) UnityEngine.Random.Range(0, 12345678);
                        this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Add(this.mCurrent);
                        string mchDir = Application.persistentDataPath + "/Schematics";
                        int lnNewIndex = this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Count - 1;
                        this.maSchematicFolders[this.mnSelectedLibrary].maSchematics[lnNewIndex].Save(mchDir);
                        this.mLastActionString = "Saved Schematic #" + (object) this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Count + " to library ok!";
                        Achievements.instance.UnlockAchievement(Achievements.eAchievements.eSaveADesign, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns the entry a quarter turn around Y. It copies the cells to lOld, removes the preview
    /// while the old sizes still match the preview array, and reallocates mCurrent as Z by Y by X.
    /// It then fills it with new[x,y,z] = old[lastZ - z, y, x]. For example, an old size of 3×1×2
    /// becomes 2×1×3, and new[0,0,0] takes old[2,0,0]. Oriented types get their flags turned by
    /// RotateCW, so their facing follows the shape.
    /// </summary>
    private void UpdateRotate()
    {
        Debug.Log("Rotating object of " + this.mCurrent.mnX.ToString() + ":" + this.mCurrent.mnY.ToString() + ":" + this.mCurrent.mnZ.ToString());
        CopyPasteEntry lOld = new CopyPasteEntry();
        lOld.Prepare(this.mCurrent.mnX, this.mCurrent.mnY, this.mCurrent.mnZ);
        for (int x = 0; x < this.mCurrent.mnX; ++x)
        {
            for (int y = 0; y < this.mCurrent.mnY; ++y)
            {
                for (int z = 0; z < this.mCurrent.mnZ; ++z)
                {
                    lOld.maData[x, y, z] = this.mCurrent.maData[x, y, z];
                    lOld.maCubeData[x, y, z] = this.mCurrent.maCubeData[x, y, z];
                }
            }
        }
        this.ClearCopyPasteObjects();
        this.mCurrent.Clear();
        this.mCurrent.Prepare(lOld.mnZ, lOld.mnY, lOld.mnX);
        int lnLastZ = this.mCurrent.mnZ - 1;
        for (int x = 0; x < this.mCurrent.mnX; ++x)
        {
            for (int y = 0; y < this.mCurrent.mnY; ++y)
            {
                for (int z = 0; z < this.mCurrent.mnZ; ++z)
                {
                    ushort lCubeType = lOld.maData[lnLastZ - z, y, x];
                    CubeData cubeData = lOld.maCubeData[lnLastZ - z, y, x];
                    if (CubeHelper.UsesOrientation(lCubeType))
                        cubeData.meFlags = SegmentCustomRenderer.RotateCW(cubeData.meFlags);
                    this.mCurrent.maData[x, y, z] = lCubeType;
                    this.mCurrent.maCubeData[x, y, z] = cubeData;
                }
            }
        }
        this.mLastActionString = "Rotated around Y-axis";
        this.InstantiateCopyObjects();
    }

    /// <summary>
    /// Copies the name, the sizes and both cell arrays into a new entry, so later edits to the copy
    /// leave the source alone. No other fields of the entry are copied here.
    /// </summary>
    private CopyPasteEntry CopyEntry(CopyPasteEntry lSource)
    {
        CopyPasteEntry lCopy = new CopyPasteEntry();
        lCopy.Prepare(lSource.mnX, lSource.mnY, lSource.mnZ);
        lCopy.mName = lSource.mName;
        for (int x = 0; x < lSource.mnX; ++x)
        {
            for (int y = 0; y < lSource.mnY; ++y)
            {
                for (int z = 0; z < lSource.mnZ; ++z)
                {
                    lCopy.maData[x, y, z] = lSource.maData[x, y, z];
                    lCopy.maCubeData[x, y, z] = lSource.maCubeData[x, y, z];
                }
            }
        }
        return lCopy;
    }

    /// <summary>
    /// Each axis key mirrors the entry in place by swapping pairs of cells across the middle. With
    /// a size of 5, cells 0↔4 and 1↔3 swap and cell 2 stays. Swapped cells whose type passes the
    /// check have their flags mirrored on the same axis before the swap. The preview is then
    /// rebuilt; the sizes do not change.
    /// </summary>
    private void UpdateFlip()
    {
        if (Input.GetKeyDown(KeyCode.X))
        {
            // A one-wide entry has no pairs to swap along X.
            if (this.mCurrent.mnX == 1)
                return;
            Debug.Log("Flipping along X Axis...");
            for (int x = 0; x < this.mCurrent.mnX / 2; ++x)
            {
                int lnMirrorX = this.mCurrent.mnX - 1 - x;
                for (int y = 0; y < this.mCurrent.mnY; ++y)
                {
                    for (int z = 0; z < this.mCurrent.mnZ; ++z)
                    {
                        CubeData lCubeData = this.mCurrent.maCubeData[x, y, z];
                        ushort lCubeType = this.mCurrent.maData[x, y, z];
                        CubeData lMirrorCubeData = this.mCurrent.maCubeData[lnMirrorX, y, z];
                        ushort lMirrorCubeType = this.mCurrent.maData[lnMirrorX, y, z];
                        if (CubeHelper.UsesOrientation(lCubeType))
                            lCubeData.meFlags = SegmentCustomRenderer.FlipX(lCubeData.meFlags);
                        if (CubeHelper.UsesOrientation(lMirrorCubeType))
                            lMirrorCubeData.meFlags = SegmentCustomRenderer.FlipX(lMirrorCubeData.meFlags);
                        this.mCurrent.maCubeData[x, y, z] = lMirrorCubeData;
                        this.mCurrent.maData[x, y, z] = lMirrorCubeType;
                        this.mCurrent.maCubeData[lnMirrorX, y, z] = lCubeData;
                        this.mCurrent.maData[lnMirrorX, y, z] = lCubeType;
                    }
                }
            }
            this.mLastActionString = "Flipped along X-axis";
            this.ClearCopyPasteObjects();
            this.InstantiateCopyObjects();
        }
        if (Input.GetKeyDown(KeyCode.Z))
        {
            for (int z = 0; z < this.mCurrent.mnZ / 2; ++z)
            {
                int lnMirrorZ = this.mCurrent.mnZ - 1 - z;
                for (int y = 0; y < this.mCurrent.mnY; ++y)
                {
                    for (int x = 0; x < this.mCurrent.mnX; ++x)
                    {
                        CubeData lCubeData = this.mCurrent.maCubeData[x, y, z];
                        ushort lCubeType = this.mCurrent.maData[x, y, z];
                        CubeData lMirrorCubeData = this.mCurrent.maCubeData[x, y, lnMirrorZ];
                        ushort lMirrorCubeType = this.mCurrent.maData[x, y, lnMirrorZ];
                        // The Z and Y flips mirror flags only for types where CubeHelper.IsCustom
                        // is true, while the X flip tests UsesOrientation instead.
                        if (CubeHelper.IsCustom(lCubeType))
                            lCubeData.meFlags = SegmentCustomRenderer.FlipZ(lCubeData.meFlags);
                        if (CubeHelper.IsCustom(lMirrorCubeType))
                            lMirrorCubeData.meFlags = SegmentCustomRenderer.FlipZ(lMirrorCubeData.meFlags);
                        this.mCurrent.maCubeData[x, y, z] = lMirrorCubeData;
                        this.mCurrent.maData[x, y, z] = lMirrorCubeType;
                        this.mCurrent.maCubeData[x, y, lnMirrorZ] = lCubeData;
                        this.mCurrent.maData[x, y, lnMirrorZ] = lCubeType;
                    }
                }
            }
            this.mLastActionString = "Flipped along Z-axis";
            this.ClearCopyPasteObjects();
            this.InstantiateCopyObjects();
        }
        if (Input.GetKeyDown(KeyCode.Y))
        {
            for (int y = 0; y < this.mCurrent.mnY / 2; ++y)
            {
                int lnMirrorY = this.mCurrent.mnY - 1 - y;
                for (int z = 0; z < this.mCurrent.mnZ; ++z)
                {
                    for (int x = 0; x < this.mCurrent.mnX; ++x)
                    {
                        CubeData lCubeData = this.mCurrent.maCubeData[x, y, z];
                        ushort lCubeType = this.mCurrent.maData[x, y, z];
                        CubeData lMirrorCubeData = this.mCurrent.maCubeData[x, lnMirrorY, z];
                        ushort lMirrorCubeType = this.mCurrent.maData[x, lnMirrorY, z];
                        if (CubeHelper.IsCustom(lCubeType))
                            lCubeData.meFlags = SegmentCustomRenderer.FlipY(lCubeData.meFlags);
                        if (CubeHelper.IsCustom(lMirrorCubeType))
                            lMirrorCubeData.meFlags = SegmentCustomRenderer.FlipY(lMirrorCubeData.meFlags);
                        this.mCurrent.maCubeData[x, y, z] = lMirrorCubeData;
                        this.mCurrent.maData[x, y, z] = lMirrorCubeType;
                        this.mCurrent.maCubeData[x, lnMirrorY, z] = lCubeData;
                        this.mCurrent.maData[x, lnMirrorY, z] = lCubeType;
                    }
                }
            }
            this.mLastActionString = "Flipped along Y-axis";
            this.ClearCopyPasteObjects();
            this.InstantiateCopyObjects();
        }
    }

    /// <summary>
    /// Moves the anchor one block per key press; holding LeftShift steps down instead of up.
    /// </summary>
    private void UpdateAnchor()
    {
        if (Input.GetKeyDown(KeyCode.X))
        {
            if (Input.GetKey(KeyCode.LeftShift))
                --this.mnAnchorX;
            else
                ++this.mnAnchorX;
        }
        if (Input.GetKeyDown(KeyCode.Y))
        {
            if (Input.GetKey(KeyCode.LeftShift))
                --this.mnAnchorY;
            else
                ++this.mnAnchorY;
        }
        if (Input.GetKeyDown(KeyCode.Z))
        {
            if (Input.GetKey(KeyCode.LeftShift))
                --this.mnAnchorZ;
            else
                ++this.mnAnchorZ;
        }
    }

    /// <summary>
    /// Emits one particle every quarter unit from lPos1 towards lPos2. A length of 3 gives int(4×3)
    /// = 12 particles spaced 0.25 apart, with the last one 0.25 short of lPos2. A length of zero
    /// gives a count of zero, so the division by the count is never reached.
    /// </summary>
    private void DoTwoCornerParticles(Vector3 lPos1, Vector3 lPos2)
    {
        Vector3 lDirection = lPos2 - lPos1;
        float magnitude = lDirection.magnitude;
        int lnParticleCount = (int) (4.0 * (double) magnitude);
        lDirection.Normalize();
        Vector3 lPos = lPos1;
        for (int index = 0; index < lnParticleCount; ++index)
        {
            this.CornerParticles.transform.position = lPos;
            this.CornerParticles.Emit(1);
            lPos = lPos + lDirection * (magnitude / (float) lnParticleCount);
        }
    }

    /// <summary>
    /// Creates one CopyBlock clone for each cell whose type is not 1. Each clone is placed at the
    /// gizmo plus the cell offset and textured by SetUV from the cell's type and value. The anchor
    /// offset is not applied here; the every-fifth-frame pass in Update moves the clones to gizmo
    /// plus anchor. The size checks only log.
    /// </summary>
    private void InstantiateCopyObjects()
    {
        if (this.maSchematicPreviewObjects != null)
            Debug.LogError("Error, you didn't clear down the CP objects before creating a new one!");
        if (this.mCurrent.mnX <= 0)
            Debug.LogError("Error, can't instantiate Schematic with size -1?");
        if (this.mCurrent.mnY <= 0)
            Debug.LogError("Error, can't instantiate Schematic with size -1?");
        if (this.mCurrent.mnZ <= 0)
            Debug.LogError("Error, can't instantiate Schematic with size -1?");
        this.maSchematicPreviewObjects = new GameObject[this.mCurrent.mnX, this.mCurrent.mnY, this.mCurrent.mnZ];
        for (int x = 0; x < this.mCurrent.mnX; ++x)
        {
            for (int y = 0; y < this.mCurrent.mnY; ++y)
            {
                for (int z = 0; z < this.mCurrent.mnZ; ++z)
                {
                    if ((int) this.mCurrent.maData[x, y, z] != 1)
                    {
                        this.maSchematicPreviewObjects[x, y, z] = (GameObject) UnityEngine.Object.Instantiate((UnityEngine.Object) this.CopyBlock, new Vector3((float) x, (float) y, (float) z) + this.Gizmo.transform.position, Quaternion.identity);
                        SetUVOnCubeToTerrainIndex.SetUV(this.mCurrent.maData[x, y, z], this.mCurrent.maCubeData[x, y, z].mValue, this.maSchematicPreviewObjects[x, y, z]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Makes sure Schematics and Schematics/Default exist under persistentDataPath, and moves loose
    /// .schematic files from Schematics into Default. It then loads every subfolder as a
    /// SchematicLibraryFolder. Because Default is created first, the list holds at least one
    /// folder, which the library code in Update and ManualGUI relies on when indexing.
    /// </summary>
    private void LoadEntries()
    {
        string lsSchematicsDir = Application.persistentDataPath + Path.DirectorySeparatorChar.ToString() + CopyPasteManager.COPY_PASTE_DIR;
        if (!Directory.Exists(lsSchematicsDir))
        {
            Directory.CreateDirectory(lsSchematicsDir);
            Debug.Log("CopyPaste created :" + lsSchematicsDir);
        }
        string lsDefaultDir = Application.persistentDataPath + Path.DirectorySeparatorChar.ToString() + CopyPasteManager.COPY_PASTE_DIR + Path.DirectorySeparatorChar.ToString() + CopyPasteManager.DEFAULT_DIR;
        if (!Directory.Exists(lsDefaultDir))
        {
            Directory.CreateDirectory(lsDefaultDir);
            Debug.Log("Creating missing Default path!");
        }
        DirectoryInfo directoryInfo = new DirectoryInfo(lsSchematicsDir);
        foreach (FileInfo file in directoryInfo.GetFiles("*" + CopyPasteManager.COPY_PASTE_EXT))
        {
            string destFileName = lsDefaultDir + Path.DirectorySeparatorChar.ToString() + file.Name;
            Debug.Log("Moving " + file.Name + " into default folder [" + destFileName + "]");
            // When the name is already taken in Default, the loose file is not moved.
            if (File.Exists(destFileName))
                destFileName = destFileName + "Duplicate_" + UnityEngine.Random.Range(0, 99999999);
            else
                File.Move(file.FullName, destFileName);
        }
        DirectoryInfo[] directories = directoryInfo.GetDirectories();
        Debug.Log("Schematic Library Manager found " + directories.Length + " Schematic Folders");
        for (int index = 0; index < directories.Length; ++index)
        {
            SchematicLibraryFolder lFolder = new SchematicLibraryFolder();
            lFolder.Load(directories[index].FullName, directories[index].Name);
            this.maSchematicFolders.Add(lFolder);
        }
    }

    /// <summary>
    /// Draws the tool's HUD as 48-pixel rows stacked down from lrBaseY, in a 384-wide column at x
    /// 1536. The rows show key hints for the current state and mode, then the library panel and the
    /// status line. Nothing is drawn while the creative manager is active, the hot bar is hidden,
    /// or the tool is off.
    /// </summary>
    public void ManualGUI(float lrBaseY)
    {
        if (CreativeManager.instance.mbEnabled)
            return;
        if (UIManager.HotBarHidden)
            return;
        GUI.color = Color.white;
        Rect rect = new Rect(1536f, lrBaseY, 384f, 48f);
        if (!this.mbEnabled)
            return;
        GUI.Box(rect, "Schematic Manager", this.mStyle);
        string lsCorner1Text = "INS : Place Corner 1";
        if (this.Corner1Object.renderer.enabled)
            lsCorner1Text = "INS : Update Corner 1";
        rect.y += 48f;
        GUI.Box(rect, lsCorner1Text, this.mStyle);
        string lsCorner2Text = "DEL : Place Corner 2";
        if (this.Corner2Object.renderer.enabled)
            lsCorner2Text = "DEL : Update Corner 2";
        rect.y += 48f;
        GUI.Box(rect, lsCorner2Text, this.mStyle);
        string lsActionText = "Place both corners to continue!";
        if (this.Corner1Object.renderer.enabled && this.Corner2Object.renderer.enabled)
            lsActionText = "END : Grab area";
        // The eReadyToPlace hint replaces the grab hint, since the corners stay shown after a
        // grab.
        if (this.meState == CopyPasteManager.eState.eReadyToPlace)
            lsActionText = "Home : Paste area";
        rect.y += 48f;
        GUI.Box(rect, lsActionText, this.mStyle);
        if (this.meState == CopyPasteManager.eState.eReadyToPlace)
        {
            string lsXKeyText = "X: Alter Anchor X";
            string lsYKeyText = "Y: Alter Anchor Y";
            string lsZKeyText = "Z: Alter Anchor Z";
            if (this.meModMode == CopyPasteManager.eModMode.eFlip)
            {
                lsXKeyText = "X: Flip X";
                lsYKeyText = "Y: Flip Y";
                lsZKeyText = "Z: Flip Z";
            }
            rect.y += 48f;
            GUI.color = Color.red;
            GUI.Box(rect, lsXKeyText, this.mStyle);
            rect.y += 48f;
            GUI.color = Color.green;
            GUI.Box(rect, lsYKeyText, this.mStyle);
            rect.y += 48f;
            GUI.color = Color.blue;
            GUI.Box(rect, lsZKeyText, this.mStyle);
            if (this.meModMode == CopyPasteManager.eModMode.eTranslate)
            {
                string lsShiftText = "SHIFT XYZ: Alter Anchor";
                rect.y += 48f;
                GUI.color = Color.white;
                GUI.Box(rect, lsShiftText, this.mStyle);
            }
            rect.y += 48f;
            GUI.color = Color.white;
            GUI.Box(rect, "< : Save to new Library Slot", this.mStyle);
            rect.y += 48f;
            GUI.color = Color.white;
            GUI.Box(rect, "R : Rotate around Y Axis", this.mStyle);
        }
        if (this.mbShowLibrary)
        {
            rect.y += 48f;
            GUI.color = Color.white;
            GUI.Box(rect, "? : Hide Schematics Library", this.mStyle);
            rect.y += 48f;
            GUI.color = Color.white;
            GUI.Box(rect, "Enter : Load Schematic", this.mStyle);
        }
        else
        {
            rect.y += 48f;
            GUI.color = Color.white;
            GUI.Box(rect, "? : Show Schematics Library", this.mStyle);
        }
        // Panel widths grow with the square of mrLibraryTime; at 0.5 the title is 1024 × 0.25 =
        // 256 pixels wide. Boxes are centred on x 960, with Prev and Next 384 pixels to either
        // side.
        if ((double) this.mrLibraryTime > 0.100000001490116)
        {
            float lrCentreX = 960f;
            float lrTitleWidth = 1024f * (this.mrLibraryTime * this.mrLibraryTime);
            rect = new Rect(lrCentreX - lrTitleWidth / 2f, 128f, lrTitleWidth, 64f);
            rect.y = 64f;
            GUI.Box(rect, "Custom Object Library", this.mStyle);
            rect.y = 128f;
            float lrSideWidth = 256f * (this.mrLibraryTime * this.mrLibraryTime);
            float lrFolderWidth = 512f * (this.mrLibraryTime * this.mrLibraryTime);
            Rect lLeftRect = new Rect(lrCentreX - lrSideWidth / 2f - 384f, 128f, lrSideWidth, 64f);
            Rect lRightRect = new Rect(lrCentreX - lrSideWidth / 2f + 384f, 128f, lrSideWidth, 64f);
            Rect lCentreRect = new Rect(lrCentreX - lrFolderWidth / 2f, 128f, lrFolderWidth, 64f);
            GUI.Box(lLeftRect, "Prev", this.mStyle);
            GUI.Box(lCentreRect, "Folder:" + this.maSchematicFolders[this.mnSelectedLibrary].mName, this.mStyle);
            GUI.Box(lRightRect, "Next", this.mStyle);
            // lnFirstShown is worked out but not used; the list always shows entries 0 to 9, so a
            // selection past 9 is never highlighted.
            int lnFirstShown = this.mnSelectedLibraryEntry - 10;
            if (lnFirstShown < 0)
                lnFirstShown = 0;
            for (int index = 0; index < 10; ++index)
            {
                if (index == this.mnSelectedLibraryEntry)
                    GUI.color = Color.green;
                else
                    GUI.color = Color.white;
                string lsEntryName = "-";
                if (index >= this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Count)
                    lsEntryName = "-EMPTY-";
                else
                    lsEntryName = this.maSchematicFolders[this.mnSelectedLibrary].maSchematics[index].mName;
                // Pads each name with spaces to 48 characters.
                for (int length = lsEntryName.Length; length < 48; ++length)
                    lsEntryName += " ";
                lCentreRect.y += 64f;
                int lnEntryNumber = index + 1;
                // mStyle is shared by every box, so its alignment is set to left for the entry
                // label and put back to centre straight away.
                this.mStyle.alignment = TextAnchor.MiddleLeft;
                GUI.Label(lCentreRect, "   " + (object) lnEntryNumber + ":" + lsEntryName, this.mStyle);
                this.mStyle.alignment = TextAnchor.MiddleCenter;
                string lsMassText = string.Empty;
                // Mass and date appear only for rows that hold an entry.
                if (index < this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Count)
                    lsMassText = this.maSchematicFolders[this.mnSelectedLibrary].maSchematics[index].mnMass.ToString() + "m3";
                lRightRect.y += 64f;
                GUI.Label(lRightRect, lsMassText, this.mStyle);
                string lsDateText = string.Empty;
                if (index >= this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Count)
                    lsDateText = string.Empty;
                else
                    lsDateText = this.maSchematicFolders[this.mnSelectedLibrary].maSchematics[index].mCreationTime.ToShortDateString();
                lLeftRect.y += 64f;
                GUI.Label(lLeftRect, "Date:" + lsDateText, this.mStyle);
            }
        }
        // The status line is drawn at a fixed spot, whatever the number of rows above it.
        GUI.Box(new Rect(704f, 920f, 512f, 64f), this.mLastActionString, this.mStyle);
        GUI.color = Color.white;
    }

    private enum eModMode
    {
        eTranslate,
        eFlip,
        eRotate,
    }

    /// <summary>
    /// eReadyToPlace is set after a grab or a library load and enables the transform, paste and
    /// save keys. eIdle is set on switch-on and by ResetObjects.
    /// </summary>
    private enum eState
    {
        eSelectSlot,
        eIdle,
        eReadyToPlace,
    }
}
