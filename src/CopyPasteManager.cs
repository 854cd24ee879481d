using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using UnityEngine;

using Application = UnityEngine.Application;

/// <summary>
/// MonoBehaviour driving the creative-mode copy/paste tool: marks two corners, grabs the box
/// between them into mCurrent, lets the copy be moved, flipped or rotated, pastes it into the world
/// and keeps a single-step undo buffer of what the paste overwrote.
/// </summary>
public class CopyPasteManager : MonoBehaviour
{
    /// <summary>
    /// Set in Start, so it is null until this component has started.
    /// </summary>
    public static CopyPasteManager instance;
    public GUIStyle mStyle;
    /// <summary>
    /// Chooses whether X/Y/Z keys move the paste anchor or flip the copy while in eReadyToPlace;
    /// LeftShift selects translate and LeftControl selects flip.
    /// </summary>
    private CopyPasteManager.eModMode meModMode;
    public List<string> maCategories;
    private bool mbShowLibrary;
    private int mnSelectedLibraryEntry;
    private int mnSelectedLibrary;
    private CopyPasteManager.eState meState;
    private WorldFrustrum mFrustrum;
    private int mnStartX;
    private int mnStartY;
    private int mnStartZ;
    private int mnEndX;
    private int mnEndY;
    private int mnEndZ;
    /// <summary>
    /// Offset in whole blocks added to the gizmo position when previewing and pasting; reset to
    /// zero each time the tool is switched on.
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
    /// Holds the blocks that the last paste overwrote, sized to match mCurrent at the moment of
    /// pasting.
    /// </summary>
    private CopyPasteEntry mUndo;
    public List<SchematicLibraryFolder> maSchematicFolders;
    /// <summary>
    /// One preview object per cell of mCurrent, indexed the same way; cells of type 1 stay null, so
    /// readers have to check for null.
    /// </summary>
    public GameObject[,,] maSchematicPreviewObjects;
    public GameObject OrientationGizmo;
    public GameObject Gizmo;
    public GameObject Corner1Object;
    public GameObject Corner2Object;
    public ParticleSystem CornerParticles;
    public GameObject CopyBlock;
    /// <summary>
    /// Set when mCurrent was loaded from a library entry rather than a fresh grab; it stops the
    /// same entry from being saved again.
    /// </summary>
    private bool mbCurrentObjectIsFromLibrary;
    private bool mbUndoBufferReady;
    /// <summary>
    /// World coordinates of the paste origin that the undo buffer was taken from; Backspace writes
    /// the stored blocks back starting here.
    /// </summary>
    private long mnUndoAnchorX;
    private long mnUndoAnchorY;
    private long mnUndoAnchorZ;
    /// <summary>
    /// Library panel open amount, eased toward 1 while the panel is shown and decayed by 0.55 per
    /// frame once hidden; the GUI draws the panel while it is above 0.1.
    /// </summary>
    private float mrLibraryTime;
    public bool mbEnabled;
    /// <summary>
    /// Frame counter, used only to throttle the preview repositioning to every fifth frame.
    /// </summary>
    private int mnUpdates;
    private string mLastActionString = "Custom Object Manager";

    public CopyPasteManager()
    {
    }

    public static string COPY_PASTE_DIR = "Schematics";
    public static string DEFAULT_DIR = "Default";
    public static string COPY_PASTE_EXT = ".schematic";

    /// <summary>
    /// Sets the default mode, publishes the singleton, allocates the buffers and scans the library
    /// folders on disk.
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
    /// Destroys every preview object and drops the array. The loops follow mCurrent's current size,
    /// so this has to run before mCurrent is resized, or the loops will index past the array or
    /// leave objects behind.
    /// </summary>
    private void ClearCopyPasteObjects()
    {
        // With no current entry the preview array's size cannot be known, so the array is dropped
        // without destroying its objects and a blank entry is created to replace mCurrent.
        if ((CopyPasteEntry) this.mCurrent == null)
        {
            this.mCurrent = new CopyPasteEntry();
            Debug.Log((object) "Can't clear CP objects if we have no current!");
            this.maSchematicPreviewObjects = (GameObject[,,]) null;
        }
        else
        {
            for (int index1 = 0; index1 < this.mCurrent.mnX; ++index1)
            {
                for (int index2 = 0; index2 < this.mCurrent.mnY; ++index2)
                {
                    for (int index3 = 0; index3 < this.mCurrent.mnZ; ++index3)
                    {
                        Destroy(this.maSchematicPreviewObjects[index1, index2, index3]);
                        this.maSchematicPreviewObjects[index1, index2, index3] = (GameObject) null;
                    }
                }
            }
            this.maSchematicPreviewObjects = (GameObject[,,]) null;
        }
    }

    /// <summary>
    /// Returns to idle and removes the preview, and clears the library flag so that the next copy
    /// counts as new and can be saved.
    /// </summary>
    public void ResetObjects()
    {
        this.meState = CopyPasteManager.eState.eIdle;
        this.ClearCopyPasteObjects();
        this.mbCurrentObjectIsFromLibrary = false;
    }

    /// <summary>
    /// Copies the world blocks under the box mCurrent will cover, starting at lAnchor, so that
    /// Backspace can put them back. It has to be called before the paste writes anything.
    /// </summary>
    public void CreateUndoBuffer(Vector3 lAnchor)
    {
        // Prepare uses mCurrent's size, so the undo box always matches the footprint of the paste
        // that follows.
        this.mUndo.Clear();
        this.mUndo.Prepare(this.mCurrent.mnX, this.mCurrent.mnY, this.mCurrent.mnZ);
        this.mFrustrum.GetCoordsFromUnity(lAnchor, out this.mnUndoAnchorX, out this.mnUndoAnchorY, out this.mnUndoAnchorZ);
        int num1 = this.mCurrent.mnX;
        int num2 = this.mCurrent.mnY;
        int num3 = this.mCurrent.mnZ;
        for (int index1 = 0; index1 < num1; ++index1)
        {
            for (int index2 = 0; index2 < num2; ++index2)
            {
                for (int index3 = 0; index3 < num3; ++index3)
                {
                    long lnX1 = (long) index1 + this.mnUndoAnchorX;
                    long lnY1 = (long) index2 + this.mnUndoAnchorY;
                    long lnZ = (long) index3 + this.mnUndoAnchorZ;
                    ushort Cube = WorldScript.instance.GetCube(lnX1, lnY1, lnZ);
                    Segment segment = WorldScript.instance.GetSegment(lnX1, lnY1, lnZ);
                    // These checks only log; a null segment on the following lines will still
                    // throw.
                    if ((Segment) segment == null)
                        Debug.LogError((object) "Missing segment in undo store?");
                    if (!segment.mbInitialGenerationComplete)
                        Debug.LogError((object) "Initial gen imcomplete");
                    // An empty segment may not have its cube array allocated; filling it lets
                    // GetCubeDataNoChecking read from it.
                    if (segment.maCubes == null)
                    {
                        if (segment.mbIsEmpty)
                        {
                            segment.PopulateEmptySegment();
                        }
                        else
                        {
                            Debug.LogError((object) "Null cubes during undo prep, but segment wasn't empty?");
                        }
                        Debug.Log((object) "PopulateEmptySegment for successful undo!");
                    }
                    // The % 16 turns a world coordinate into a local index within a 16-block
                    // segment, for example 37 % 16 = 5. This assumes the coordinate is not
                    // negative, because a negative value would give a negative index.
                    CubeData cubeDataNoChecking = segment.GetCubeDataNoChecking((int) (lnX1 % 16L), (int) (lnY1 % 16L), (int) (lnZ % 16L));
                    this.mUndo.maCubeData[index1, index2, index3] = cubeDataNoChecking;
                    this.mUndo.maData[index1, index2, index3] = Cube;
                }
            }
        }
        this.mbUndoBufferReady = true;
        this.mLastActionString = "Undo buffer stored";
    }

    /// <summary>
    /// Switches the tool off from outside. It does the same teardown as toggling off with F11, and
    /// leaves mCurrent null.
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
        this.mCurrent = (CopyPasteEntry) null;
        UIManager.instance.CloseCopyPastePanel();
    }

    /// <summary>
    /// Per-frame input handling. It only runs outside survival mode, with the laser drill selected,
    /// and with no console, text field or pause active.
    /// </summary>
    private void Update()
    {
        if (WorldScript.meGameMode == eGameMode.eSurvival)
            return;
        ++this.mnUpdates;
        if (WeaponSelectScript.meActiveWeapon != eWeaponType.eLaserDrill)
            return;
        // When the creative manager is in use and this tool is off, this tool keeps out of the
        // way.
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
                this.Corner1Object.renderer.enabled = false;
                this.Corner2Object.renderer.enabled = false;
                this.Gizmo.renderer.enabled = false;
                this.OrientationGizmo.renderer.enabled = false;
                this.ResetObjects();
                this.mCurrent = (CopyPasteEntry) null;
                UIManager.instance.CloseCopyPastePanel();
            }
            AudioHUDManager.instance.Toggle();
        }
        if (this.mbEnabled)
        {
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                // Writes the saved blocks back over the last paste area. The buffer is never
                // cleared, so pressing Backspace again rewrites the same blocks.
                if (this.mbUndoBufferReady)
                {
                    int mnX = this.mUndo.mnX;
                    int mnY = this.mUndo.mnY;
                    int mnZ = this.mUndo.mnZ;
                    int num1 = 0;
                    int num2 = 0;
                    for (int index1 = 0; index1 < mnX; ++index1)
                    {
                        // Sleeps of 1 ms for each X and Y step stall the main thread; a 10x10 undo
                        // waits at least 110 ms.
                        Thread.Sleep(1);
                        for (int index2 = 0; index2 < mnY; ++index2)
                        {
                            Thread.Sleep(1);
                            for (int index3 = 0; index3 < mnZ; ++index3)
                            {
                                long lnX = (long) index1 + this.mnUndoAnchorX;
                                long lnY = (long) index2 + this.mnUndoAnchorY;
                                long lnZ = (long) index3 + this.mnUndoAnchorZ;
                                // The count names look swapped: num2 counts the calls that
                                // returned true and num1 counts the ones that returned false, and
                                // the message reports them in that order.
                                if (WorldScript.instance.BuildIgnoreDuplicates(lnX, lnY, lnZ, this.mUndo.maData[index1, index2, index3], this.mUndo.maCubeData[index1, index2, index3].mValue))
                                    ++num2;
                                else
                                    ++num1;
                            }
                        }
                    }
                    this.mLastActionString = "Undo completed ok (" + num1.ToString() + " dups and +" + num2.ToString() + " builds!)";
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
                // Multiplying by 15 makes the panel fully open in about 1/15 of a second; the
                // value is clamped at 1.
                this.mrLibraryTime = this.mrLibraryTime + Time.deltaTime * 15f;
                if ((double) this.mrLibraryTime > 1.0)
                    this.mrLibraryTime = 1f;
                if (Input.GetKeyDown(KeyCode.DownArrow))
                {
                    ++this.mnSelectedLibraryEntry;
                    // An empty folder gives a Count of 0, so the index is clamped to -1; the
                    // Return check below stops it from being used.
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
                    this.mnSelectedLibraryEntry = 0;
                    --this.mnSelectedLibrary;
                    // Left and Right wrap around the folder list, and the entry selection resets
                    // to the top each time.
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
                if (Input.GetKeyDown(KeyCode.Return) && this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Count > 0)
                {
                    Debug.Log((object) ("*** Preparing Schematic " + this.mnSelectedLibraryEntry.ToString() + "[" + this.maSchematicFolders[this.mnSelectedLibrary].maSchematics[this.mnSelectedLibraryEntry].mName + "] from library ***"));
                    this.ResetObjects();
                    // mCurrent is replaced by a copy of the library entry below, so later rotates
                    // and flips leave the stored entry alone.
                    this.mCurrent = this.maSchematicFolders[this.mnSelectedLibrary].maSchematics[this.mnSelectedLibraryEntry];
                    if (this.mCurrent.mnX < 0 || this.mCurrent.mnY < 0 || this.mCurrent.mnZ < 0)
                    {
                        Debug.Log((object) ("Entry " + this.mnSelectedLibraryEntry.ToString() + " invalid, negative size?"));
                        Debug.Log((object) ("X: " + (object) this.mCurrent.mnX));
                        Debug.Log((object) ("Y: " + (object) this.mCurrent.mnY));
                        Debug.Log((object) ("Z: " + (object) this.mCurrent.mnZ));
                        Debug.Log((object) ("Library " + this.maSchematicFolders[this.mnSelectedLibrary].mName));
                        Debug.LogError((object) this.mCurrent.mName);
                    }
                    this.mCurrent = this.CopyEntry(this.mCurrent);
                    this.mbShowLibrary = false;
                    this.meState = CopyPasteManager.eState.eReadyToPlace;
                    this.InstantiateCopyObjects();
                    this.mbCurrentObjectIsFromLibrary = true;
                }
            }
            else
                this.mrLibraryTime = this.mrLibraryTime * 0.55f;
            // Keeps the orientation gizmo floating in front of the player: 2 units forward, 2
            // units up and 1 unit to the right.
            this.OrientationGizmo.transform.position = WorldScript.instance.localPlayerInstance.mPosition + WorldScript.instance.localPlayerInstance.mForwards * 2f + WorldScript.instance.localPlayerInstance.transform.up * 2f + WorldScript.instance.localPlayerInstance.mRight;
            if ((Segment) WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockSegment != null)
            {
                // The +0.5 centres the gizmo on the block selected by the picker; the corner
                // objects copy this centred position.
                this.Gizmo.transform.position = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockPos + new Vector3(0.5f, 0.5f, 0.5f);
                if (Input.GetKeyDown(KeyCode.Insert))
                {
                    this.Corner1Object.renderer.enabled = true;
                    this.Corner1Object.transform.position = this.Gizmo.transform.position;
                    AudioHUDManager.instance.Build();
                    // Moving either corner throws away any grabbed copy and its preview, so the
                    // next End grab starts fresh.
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
                Debug.Log((object) "Can't start CP as you're looking at the sky");
                this.mLastActionString = "Can't - you're looking at the sky!";
            }
            if (this.Corner1Object.renderer.enabled && this.Corner2Object.renderer.enabled)
            {
                // RotateAround spins the markers visually; the int casts below take only the
                // position, so the spin does not shift the box.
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
                // Sorting each axis means the corners can be placed in either order; Start always
                // ends up at or below End.
                if (this.mnStartX > this.mnEndX)
                {
                    int num = this.mnStartX;
                    this.mnStartX = this.mnEndX;
                    this.mnEndX = num;
                }
                if (this.mnStartY > this.mnEndY)
                {
                    int num = this.mnStartY;
                    this.mnStartY = this.mnEndY;
                    this.mnEndY = num;
                }
                if (this.mnStartZ > this.mnEndZ)
                {
                    int num = this.mnStartZ;
                    this.mnStartZ = this.mnEndZ;
                    this.mnEndZ = num;
                }
                // End becomes exclusive so that the size includes both corner blocks. Corners at 3
                // and 5 give a size of 6 - 3 = 3.
                ++this.mnEndX;
                ++this.mnEndY;
                ++this.mnEndZ;
                // These eight points are the box corners. The twelve particle lines below draw its
                // edges.
                Vector3 pos1 = new Vector3((float) this.mnStartX, (float) this.mnStartY, (float) this.mnStartZ);
                Vector3 pos1_1 = new Vector3((float) this.mnStartX, (float) this.mnEndY, (float) this.mnStartZ);
                Vector3 pos1_2 = new Vector3((float) this.mnEndX, (float) this.mnStartY, (float) this.mnEndZ);
                Vector3 pos1_3 = new Vector3((float) this.mnEndX, (float) this.mnEndY, (float) this.mnEndZ);
                Vector3 pos1_4 = new Vector3((float) this.mnStartX, (float) this.mnStartY, (float) this.mnEndZ);
                Vector3 pos1_5 = new Vector3((float) this.mnEndX, (float) this.mnEndY, (float) this.mnStartZ);
                Vector3 pos1_6 = new Vector3((float) this.mnStartX, (float) this.mnEndY, (float) this.mnEndZ);
                Vector3 pos1_7 = new Vector3((float) this.mnEndX, (float) this.mnStartY, (float) this.mnStartZ);
                this.DoTwoCornerParticles(pos1, pos1_4);
                this.DoTwoCornerParticles(pos1, pos1_7);
                this.DoTwoCornerParticles(pos1, pos1_1);
                this.DoTwoCornerParticles(pos1_2, pos1_3);
                this.DoTwoCornerParticles(pos1_4, pos1_6);
                this.DoTwoCornerParticles(pos1_5, pos1_7);
                this.DoTwoCornerParticles(pos1_2, pos1_4);
                this.DoTwoCornerParticles(pos1_2, pos1_7);
                this.DoTwoCornerParticles(pos1_1, pos1_5);
                this.DoTwoCornerParticles(pos1_1, pos1_6);
                this.DoTwoCornerParticles(pos1_3, pos1_5);
                this.DoTwoCornerParticles(pos1_3, pos1_6);
                this.CornerParticles.transform.position = pos1;
                this.CornerParticles.Emit(1);
                this.CornerParticles.transform.position = pos1_1;
                this.CornerParticles.Emit(1);
                this.CornerParticles.transform.position = pos1_2;
                this.CornerParticles.Emit(1);
                this.CornerParticles.transform.position = pos1_3;
                this.CornerParticles.Emit(1);
                this.CornerParticles.transform.position = pos1_4;
                this.CornerParticles.Emit(1);
                this.CornerParticles.transform.position = pos1_5;
                this.CornerParticles.Emit(1);
                this.CornerParticles.transform.position = pos1_6;
                this.CornerParticles.Emit(1);
                this.CornerParticles.transform.position = pos1_7;
                this.CornerParticles.Emit(1);
                if (Input.GetKeyDown(KeyCode.End))
                {
                    this.mLastActionString = "Grabbed object ok!";
                    AudioHUDManager.instance.Toggle();
                    this.mCurrent = new CopyPasteEntry();
                    int mlSizeX = this.mnEndX - this.mnStartX;
                    int mlSizeY = this.mnEndY - this.mnStartY;
                    int mlSizeZ = this.mnEndZ - this.mnStartZ;
                    this.mCurrent.Prepare(mlSizeX, mlSizeY, mlSizeZ);
                    Vector3 pos2 = pos1;
                    // This is the sum of the sides rather than the product. A 2x3x4 box logs 9
                    // rather than 24 m3.
                    int num = mlSizeX + mlSizeY + mlSizeZ;
                    Debug.Log((object) ("CopyPaste grabbing " + num.ToString() + "m3"));
                    Debug.Log((object) ("X:" + (object) mlSizeX));
                    Debug.Log((object) ("Y:" + (object) mlSizeY));
                    Debug.Log((object) ("Z:" + (object) mlSizeZ));
                    long lnX;
                    long lnY;
                    long lnZ;
                    this.mFrustrum.GetCoordsFromUnity(pos2, out lnX, out lnY, out lnZ);
                    int countedSolid = 0;
                    for (int x = 0; x < mlSizeX; ++x)
                    {
                        for (int y = 0; y < mlSizeY; ++y)
                        {
                            for (int z = 0; z < mlSizeZ; ++z)
                            {
                                long lnX1 = (long) x + lnX;
                                long lnY1 = (long) y + lnY;
                                long lnZ1 = (long) z + lnZ;
                                ushort Cube = WorldScript.instance.GetCube(lnX1, lnY1, lnZ1);
                                Segment segment = WorldScript.instance.GetSegment(lnX1, lnY1, lnZ1);
                                if ((Segment) segment == null)
                                    Debug.LogError((object) "Missing segment in copy?");
                                // An empty (all air) segment has no arrays; GetCubeData gives blank data for it.
                                CubeData cubeDataNoChecking = segment.GetCubeData(lnX1, lnY1, lnZ1);
                                this.mCurrent.maCubeData[x, y, z] = cubeDataNoChecking;
                                // Type 1 is treated as empty throughout: it is not counted, not
                                // previewed, and skipped when pasting.
                                if ((int) Cube != 1)
                                    ++countedSolid;
                                this.mCurrent.maData[x, y, z] = Cube;
                            }
                        }
                    }
                    Debug.Log((object) ("Copy/Paste stored a total of " + countedSolid.ToString() + " solid blocks"));
                    this.meState = CopyPasteManager.eState.eReadyToPlace;
                    this.InstantiateCopyObjects();
                }
            }
            if (this.meState == CopyPasteManager.eState.eReadyToPlace)
            {
                // The paste origin is the gizmo (the block in view) plus the anchor offset, worked
                // out again every frame.
                Vector3 position = this.Gizmo.transform.position;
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
                if (this.meModMode == CopyPasteManager.eModMode.eTranslate)
                    this.UpdateAnchor();
                if (this.meModMode == CopyPasteManager.eModMode.eFlip)
                    this.UpdateFlip();
                if (Input.GetKeyDown(KeyCode.R))
                    this.UpdateRotate();
                position.x += (float) this.mnAnchorX;
                position.y += (float) this.mnAnchorY;
                position.z += (float) this.mnAnchorZ;
                // The preview is only moved every fifth frame to cut down the per-object transform
                // writes; this can make it lag behind the gizmo briefly.
                if (this.mnUpdates % 5 == 0)
                {
                    for (int index1 = 0; index1 < this.mCurrent.mnX; ++index1)
                    {
                        for (int index2 = 0; index2 < this.mCurrent.mnY; ++index2)
                        {
                            for (int index3 = 0; index3 < this.mCurrent.mnZ; ++index3)
                            {
                                if (!((UnityEngine.Object) this.maSchematicPreviewObjects[index1, index2, index3] == (UnityEngine.Object) null))
                                    this.maSchematicPreviewObjects[index1, index2, index3].transform.position = new Vector3((float) index1, (float) index2, (float) index3) + position;
                            }
                        }
                    }
                }
                if (Input.GetKeyDown(KeyCode.Home))
                {
                    Achievements.instance.UnlockAchievement(Achievements.eAchievements.eSeeingDouble, false);
                    // The undo snapshot is taken at the same position as the paste, before any
                    // block is written, so that it holds the pre-paste world.
                    this.CreateUndoBuffer(position);
                    AudioHUDManager.instance.Build();
                    long lnX;
                    long lnY;
                    long lnZ;
                    this.mFrustrum.GetCoordsFromUnity(position, out lnX, out lnY, out lnZ);
                    int mnX = this.mCurrent.mnX;
                    int mnY = this.mCurrent.mnY;
                    int mnZ = this.mCurrent.mnZ;
                    int num = 0;
                    for (int index1 = 0; index1 < mnX; ++index1)
                    {
                        for (int index2 = 0; index2 < mnY; ++index2)
                        {
                            for (int index3 = 0; index3 < mnZ; ++index3)
                            {
                                ushort lCubeType = this.mCurrent.maData[index1, index2, index3];
                                // Types 1 and 33 are never written, so the world keeps whatever
                                // blocks are already in those cells instead of having them
                                // cleared.
                                if ((int) lCubeType != 1 && (int) lCubeType != 33)
                                {
                                    long lX = (long) index1 + lnX;
                                    long lY = (long) index2 + lnY;
                                    long lZ = (long) index3 + lnZ;
                                    CubeData cube = this.mCurrent.maCubeData[index1, index2, index3];
                                    // Oriented blocks go through BuildOrientation so that their
                                    // flags, including any changes from flip or rotate, are kept.
                                    if (CubeHelper.UsesOrientation(lCubeType))
                                        WorldScript.instance.BuildOrientation(lX, lY, lZ, lCubeType, cube.mValue, cube.meFlags);
                                    else
                                        WorldScript.instance.BuildIgnoreDuplicates(lX, lY, lZ, lCubeType, cube.mValue);
                                    ++num;
                                }
                            }
                        }
                    }
                    PlayerStats.instance.CPBuilt(num);
                    this.mLastActionString = "Pasted object ok! " + num.ToString() + " blocks!";
                }
                if (Input.GetKeyDown(KeyCode.Comma) || Input.GetKeyDown(KeyCode.Less))
                {
                    if (this.mbCurrentObjectIsFromLibrary)
                    {
                        this.mLastActionString = "Object already in library!";
                    }
                    else
                    {
                        // The name is random, so two saves could collide in name.
                        this.mCurrent.mName = "Random Named Schematic" + (object) UnityEngine.Random.Range(0, 12345678);
                        this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Add(this.mCurrent);
                        // The save path is built with a "/" and does not include a folder name,
                        // while loading reads from subfolders of Schematics; new saves are also
                        // added to the selected folder's list in memory.
                        string mchDir = Application.persistentDataPath + "/Schematics";
                        int index = this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Count - 1;
                        this.maSchematicFolders[this.mnSelectedLibrary].maSchematics[index].Save(mchDir);
                        this.mLastActionString = "Saved Schematic #" + (object) this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Count + " to library ok!";
                        Achievements.instance.UnlockAchievement(Achievements.eAchievements.eSaveADesign, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rotates the copy a quarter turn about Y. The X and Z sizes swap, so the preview is rebuilt
    /// from scratch.
    /// </summary>
    private void UpdateRotate()
    {
        Debug.Log((object) ("Rotating object of " + this.mCurrent.mnX.ToString() + ":" + this.mCurrent.mnY.ToString() + ":" + this.mCurrent.mnZ.ToString()));
        // A temporary copy is needed because the rotation reads cells that it would otherwise have
        // already overwritten.
        CopyPasteEntry copyPasteEntry = new CopyPasteEntry();
        copyPasteEntry.Prepare(this.mCurrent.mnX, this.mCurrent.mnY, this.mCurrent.mnZ);
        for (int index1 = 0; index1 < this.mCurrent.mnX; ++index1)
        {
            for (int index2 = 0; index2 < this.mCurrent.mnY; ++index2)
            {
                for (int index3 = 0; index3 < this.mCurrent.mnZ; ++index3)
                {
                    copyPasteEntry.maData[index1, index2, index3] = this.mCurrent.maData[index1, index2, index3];
                    copyPasteEntry.maCubeData[index1, index2, index3] = this.mCurrent.maCubeData[index1, index2, index3];
                }
            }
        }
        // This has to happen before Clear and Prepare change the size, because
        // ClearCopyPasteObjects loops over mCurrent's dimensions.
        this.ClearCopyPasteObjects();
        this.mCurrent.Clear();
        this.mCurrent.Prepare(copyPasteEntry.mnZ, copyPasteEntry.mnY, copyPasteEntry.mnX);
        int num = this.mCurrent.mnZ - 1;
        for (int index1 = 0; index1 < this.mCurrent.mnX; ++index1)
        {
            for (int index2 = 0; index2 < this.mCurrent.mnY; ++index2)
            {
                for (int index3 = 0; index3 < this.mCurrent.mnZ; ++index3)
                {
                    // The new cell (x, y, z) comes from the old cell (Z-1-z, y, x). For a 3x1x2
                    // copy, new (0,0,0) reads old (1,0,0).
                    ushort num1 = copyPasteEntry.maData[num - index3, index2, index1];
                    CubeData cubeData = copyPasteEntry.maCubeData[num - index3, index2, index1];
                    if (CubeHelper.UsesOrientation(num1))
                        cubeData.meFlags = SegmentCustomRenderer.RotateCW(cubeData.meFlags);
                    this.mCurrent.maData[index1, index2, index3] = num1;
                    this.mCurrent.maCubeData[index1, index2, index3] = cubeData;
                }
            }
        }
        this.mLastActionString = "Rotated around Y-axis";
        this.InstantiateCopyObjects();
    }

    private CopyPasteEntry CopyEntry(CopyPasteEntry lSource)
    {
        CopyPasteEntry lCopy = new CopyPasteEntry();
        lCopy.Prepare(lSource.mnX, lSource.mnY, lSource.mnZ);
        lCopy.mName = lSource.mName;
        for (int index1 = 0; index1 < lSource.mnX; ++index1)
        {
            for (int index2 = 0; index2 < lSource.mnY; ++index2)
            {
                for (int index3 = 0; index3 < lSource.mnZ; ++index3)
                {
                    lCopy.maData[index1, index2, index3] = lSource.maData[index1, index2, index3];
                    lCopy.maCubeData[index1, index2, index3] = lSource.maCubeData[index1, index2, index3];
                }
            }
        }
        return lCopy;
    }

    /// <summary>
    /// Mirrors the copy along one axis by swapping the two halves in place; an odd middle slice
    /// stays where it is.
    /// </summary>
    private void UpdateFlip()
    {
        if (Input.GetKeyDown(KeyCode.X))
        {
            // A copy one block wide has nothing to swap, so it returns early. This also skips the
            // Z and Y checks for this frame.
            if (this.mCurrent.mnX == 1)
                return;
            Debug.Log((object) "Flipping along X Axis...");
            for (int index1 = 0; index1 < this.mCurrent.mnX / 2; ++index1)
            {
                int index3 = this.mCurrent.mnX - 1 - index1;
                for (int index2 = 0; index2 < this.mCurrent.mnY; ++index2)
                {
                    for (int index4 = 0; index4 < this.mCurrent.mnZ; ++index4)
                    {
                        CubeData cubeData1 = this.mCurrent.maCubeData[index1, index2, index4];
                        ushort mlCubeType1 = this.mCurrent.maData[index1, index2, index4];
                        CubeData cubeData2 = this.mCurrent.maCubeData[index3, index2, index4];
                        ushort mlCubeType2 = this.mCurrent.maData[index3, index2, index4];
                        // The X flip rewrites flags on blocks that use orientation, but the Y and
                        // Z flips test IsCustom instead, so the two sets of blocks may differ.
                        if (CubeHelper.UsesOrientation(mlCubeType1))
                            cubeData1.meFlags = SegmentCustomRenderer.FlipX(cubeData1.meFlags);
                        if (CubeHelper.UsesOrientation(mlCubeType2))
                            cubeData2.meFlags = SegmentCustomRenderer.FlipX(cubeData2.meFlags);
                        this.mCurrent.maCubeData[index1, index2, index4] = cubeData2;
                        this.mCurrent.maData[index1, index2, index4] = mlCubeType2;
                        this.mCurrent.maCubeData[index3, index2, index4] = cubeData1;
                        this.mCurrent.maData[index3, index2, index4] = mlCubeType1;
                    }
                }
            }
            this.mLastActionString = "Flipped along X-axis";
            // The preview is rebuilt after the flip; the size does not change, so clearing it
            // after the data edit is fine.
            this.ClearCopyPasteObjects();
            this.InstantiateCopyObjects();
        }
        if (Input.GetKeyDown(KeyCode.Z))
        {
            for (int index1 = 0; index1 < this.mCurrent.mnZ / 2; ++index1)
            {
                int index3 = this.mCurrent.mnZ - 1 - index1;
                for (int index2 = 0; index2 < this.mCurrent.mnY; ++index2)
                {
                    for (int index4 = 0; index4 < this.mCurrent.mnX; ++index4)
                    {
                        CubeData cubeData1 = this.mCurrent.maCubeData[index4, index2, index1];
                        ushort mlCubeType1 = this.mCurrent.maData[index4, index2, index1];
                        CubeData cubeData2 = this.mCurrent.maCubeData[index4, index2, index3];
                        ushort mlCubeType2 = this.mCurrent.maData[index4, index2, index3];
                        if (CubeHelper.IsCustom(mlCubeType1))
                            cubeData1.meFlags = SegmentCustomRenderer.FlipZ(cubeData1.meFlags);
                        if (CubeHelper.IsCustom(mlCubeType2))
                            cubeData2.meFlags = SegmentCustomRenderer.FlipZ(cubeData2.meFlags);
                        this.mCurrent.maCubeData[index4, index2, index1] = cubeData2;
                        this.mCurrent.maData[index4, index2, index1] = mlCubeType2;
                        this.mCurrent.maCubeData[index4, index2, index3] = cubeData1;
                        this.mCurrent.maData[index4, index2, index3] = mlCubeType1;
                    }
                }
            }
            this.mLastActionString = "Flipped along Z-axis";
            this.ClearCopyPasteObjects();
            this.InstantiateCopyObjects();
        }
        if (Input.GetKeyDown(KeyCode.Y))
        {
            for (int index1 = 0; index1 < this.mCurrent.mnY / 2; ++index1)
            {
                int index3 = this.mCurrent.mnY - 1 - index1;
                for (int index2 = 0; index2 < this.mCurrent.mnZ; ++index2)
                {
                    for (int index4 = 0; index4 < this.mCurrent.mnX; ++index4)
                    {
                        CubeData cubeData1 = this.mCurrent.maCubeData[index4, index1, index2];
                        ushort mlCubeType1 = this.mCurrent.maData[index4, index1, index2];
                        CubeData cubeData2 = this.mCurrent.maCubeData[index4, index3, index2];
                        ushort mlCubeType2 = this.mCurrent.maData[index4, index3, index2];
                        if (CubeHelper.IsCustom(mlCubeType1))
                            cubeData1.meFlags = SegmentCustomRenderer.FlipY(cubeData1.meFlags);
                        if (CubeHelper.IsCustom(mlCubeType2))
                            cubeData2.meFlags = SegmentCustomRenderer.FlipY(cubeData2.meFlags);
                        this.mCurrent.maCubeData[index4, index1, index2] = cubeData2;
                        this.mCurrent.maData[index4, index1, index2] = mlCubeType2;
                        this.mCurrent.maCubeData[index4, index3, index2] = cubeData1;
                        this.mCurrent.maData[index4, index3, index2] = mlCubeType1;
                    }
                }
            }
            this.mLastActionString = "Flipped along Y-axis";
            this.ClearCopyPasteObjects();
            this.InstantiateCopyObjects();
        }
    }

    /// <summary>
    /// Each key press moves the paste anchor by one block; holding LeftShift moves it the other
    /// way.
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
    /// Sprinkles particles along a line, about four per unit of length. A 3-unit edge emits 12,
    /// starting at lPos1 and stopping short of lPos2.
    /// </summary>
    private void DoTwoCornerParticles(Vector3 lPos1, Vector3 lPos2)
    {
        Vector3 vector3 = lPos2 - lPos1;
        float magnitude = vector3.magnitude;
        int num = (int) (4.0 * (double) magnitude);
        vector3.Normalize();
        Vector3 vector31 = lPos1;
        for (int index = 0; index < num; ++index)
        {
            this.CornerParticles.transform.position = vector31;
            this.CornerParticles.Emit(1);
            vector31 = vector31 + vector3 * (magnitude / (float) num);
        }
    }

    /// <summary>
    /// Builds one preview cube for each non-empty cell, placed at the gizmo position. The preview
    /// array must already be null, or the objects it holds are left behind.
    /// </summary>
    private void InstantiateCopyObjects()
    {
        if (this.maSchematicPreviewObjects != null)
            Debug.LogError((object) "Error, you didn't clear down the CP objects before creating a new one!");
        // These checks only log; a negative size will still throw when the array is allocated.
        if (this.mCurrent.mnX <= 0)
            Debug.LogError((object) "Error, can't instantiate Schematic with size -1?");
        if (this.mCurrent.mnY <= 0)
            Debug.LogError((object) "Error, can't instantiate Schematic with size -1?");
        if (this.mCurrent.mnZ <= 0)
            Debug.LogError((object) "Error, can't instantiate Schematic with size -1?");
        this.maSchematicPreviewObjects = new GameObject[this.mCurrent.mnX, this.mCurrent.mnY, this.mCurrent.mnZ];
        for (int index1 = 0; index1 < this.mCurrent.mnX; ++index1)
        {
            for (int index2 = 0; index2 < this.mCurrent.mnY; ++index2)
            {
                for (int index3 = 0; index3 < this.mCurrent.mnZ; ++index3)
                {
                    if ((int) this.mCurrent.maData[index1, index2, index3] != 1)
                    {
                        this.maSchematicPreviewObjects[index1, index2, index3] = (GameObject) UnityEngine.Object.Instantiate((UnityEngine.Object) this.CopyBlock, new Vector3((float) index1, (float) index2, (float) index3) + this.Gizmo.transform.position, Quaternion.identity);
                        SetUVOnCubeToTerrainIndex.SetUV(this.mCurrent.maData[index1, index2, index3], this.mCurrent.maCubeData[index1, index2, index3].mValue, this.maSchematicPreviewObjects[index1, index2, index3]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Makes sure Schematics/Default exists, moves any loose .schematic files from the root into
    /// Default, then loads each subfolder as a library folder.
    /// </summary>
    private void LoadEntries()
    {
        string str1 = Application.persistentDataPath + Path.DirectorySeparatorChar.ToString() + CopyPasteManager.COPY_PASTE_DIR;
        if (!Directory.Exists(str1))
        {
            Directory.CreateDirectory(str1);
            Debug.Log((object) ("CopyPaste created :" + str1));
        }
        string str2 = Application.persistentDataPath + Path.DirectorySeparatorChar.ToString() + CopyPasteManager.COPY_PASTE_DIR + Path.DirectorySeparatorChar.ToString() + CopyPasteManager.DEFAULT_DIR;
        if (!Directory.Exists(str2))
        {
            Directory.CreateDirectory(str2);
            Debug.Log((object) "Creating missing Default path!");
        }
        DirectoryInfo directoryInfo = new DirectoryInfo(str1);
        foreach (FileInfo file in directoryInfo.GetFiles("*" + CopyPasteManager.COPY_PASTE_EXT))
        {
            string destFileName = str2 + Path.DirectorySeparatorChar.ToString() + file.Name;
            Debug.Log((object) ("Moving " + file.Name + " into default folder [" + destFileName + "]"));
            // When the name is already taken in Default, the file stays in the root and the
            // changed name is never used, so the file is scanned again at the next start.
            if (File.Exists(destFileName))
                destFileName = destFileName + "Duplicate_" + UnityEngine.Random.Range(0, 99999999);
            else
                File.Move(file.FullName, destFileName);
        }
        DirectoryInfo[] directories = directoryInfo.GetDirectories();
        Debug.Log((object) ("Schematic Library Manager found " + (object) directories.Length + " Schematic Folders"));
        for (int index = 0; index < directories.Length; ++index)
        {
            SchematicLibraryFolder instance = new SchematicLibraryFolder();
            instance.Load(directories[index].FullName, directories[index].Name);
            this.maSchematicFolders.Add(instance);
        }
    }

    /// <summary>
    /// Draws the help panel and the library overlay. Every row is 48 px tall and positioned in a
    /// fixed 1920x1080 layout.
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
        string lsText1 = "INS : Place Corner 1";
        if (this.Corner1Object.renderer.enabled)
            lsText1 = "INS : Update Corner 1";
        rect.y += 48f;
        GUI.Box(rect, lsText1, this.mStyle);
        string lsText2 = "DEL : Place Corner 2";
        if (this.Corner2Object.renderer.enabled)
            lsText2 = "DEL : Update Corner 2";
        rect.y += 48f;
        GUI.Box(rect, lsText2, this.mStyle);
        string lsText3 = "Place both corners to continue!";
        if (this.Corner1Object.renderer.enabled && this.Corner2Object.renderer.enabled)
            lsText3 = "END : Grab area";
        if (this.meState == CopyPasteManager.eState.eReadyToPlace)
            lsText3 = "Home : Paste area";
        rect.y += 48f;
        GUI.Box(rect, lsText3, this.mStyle);
        if (this.meState == CopyPasteManager.eState.eReadyToPlace)
        {
            string lsText4 = "X: Alter Anchor X";
            string lsText5 = "Y: Alter Anchor Y";
            string lsText6 = "Z: Alter Anchor Z";
            if (this.meModMode == CopyPasteManager.eModMode.eFlip)
            {
                lsText4 = "X: Flip X";
                lsText5 = "Y: Flip Y";
                lsText6 = "Z: Flip Z";
            }
            rect.y += 48f;
            GUI.color = Color.red;
            GUI.Box(rect, lsText4, this.mStyle);
            rect.y += 48f;
            GUI.color = Color.green;
            GUI.Box(rect, lsText5, this.mStyle);
            rect.y += 48f;
            GUI.color = Color.blue;
            GUI.Box(rect, lsText6, this.mStyle);
            if (this.meModMode == CopyPasteManager.eModMode.eTranslate)
            {
                string lsText7 = "SHIFT XYZ: Alter Anchor";
                rect.y += 48f;
                GUI.color = Color.white;
                GUI.Box(rect, lsText7, this.mStyle);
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
        if ((double) this.mrLibraryTime > 0.100000001490116)
        {
            float x = 960f;
            // Sizes grow with the square of mrLibraryTime, so the panel opens slowly at first and
            // then fast; at 0.5 it is a quarter of its width.
            float num1 = 1024f * (this.mrLibraryTime * this.mrLibraryTime);
            rect = new Rect(x - num1 / 2f, 128f, num1, 64f);
            rect.y = 64f;
            GUI.Box(rect, "Custom Object Library", this.mStyle);
            rect.y = 128f;
            float num2 = 256f * (this.mrLibraryTime * this.mrLibraryTime);
            float num3 = 512f * (this.mrLibraryTime * this.mrLibraryTime);
            Rect position1 = new Rect(x - num2 / 2f - 384f, 128f, num2, 64f);
            Rect position2 = new Rect(x - num2 / 2f + 384f, 128f, num2, 64f);
            Rect rect1 = new Rect(x - num3 / 2f, 128f, num3, 64f);
            GUI.Box(position1, "Prev", this.mStyle);
            GUI.Box(rect1, "Folder:" + this.maSchematicFolders[this.mnSelectedLibrary].mName, this.mStyle);
            GUI.Box(position2, "Next", this.mStyle);
            // num4 is worked out but not used; the list always shows entries 0 to 9, so a
            // selection past 9 is never highlighted.
            int num4 = this.mnSelectedLibraryEntry - 10;
            if (num4 < 0)
                num4 = 0;
            for (int index = 0; index < 10; ++index)
            {
                if (index == this.mnSelectedLibraryEntry)
                    GUI.color = Color.green;
                else
                    GUI.color = Color.white;
                string text = "-";
                if (index >= this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Count)
                    text = "-EMPTY-";
                else
                    text = this.maSchematicFolders[this.mnSelectedLibrary].maSchematics[index].mName;
                // Padding the names to 48 characters keeps the left-aligned labels at a steady
                // width.
                for (int length = text.Length; length < 48; ++length)
                    text += " ";
                rect1.y += 64f;
                int num5 = index + 1;
                // The alignment is shared style state, so it is put back to centred right after
                // the label.
                this.mStyle.alignment = TextAnchor.MiddleLeft;
                GUI.Label(rect1, "   " + (object) num5 + ":" + text, this.mStyle);
                this.mStyle.alignment = TextAnchor.MiddleCenter;
                string text1 = string.Empty;
                if (index < this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Count)
                    text1 = this.maSchematicFolders[this.mnSelectedLibrary].maSchematics[index].mnMass.ToString() + "m3";
                position2.y += 64f;
                GUI.Label(position2, text1, this.mStyle);
                string text2 = string.Empty;
                if (index >= this.maSchematicFolders[this.mnSelectedLibrary].maSchematics.Count)
                    text2 = string.Empty;
                else
                    text2 = this.maSchematicFolders[this.mnSelectedLibrary].maSchematics[index].mCreationTime.ToShortDateString();
                position1.y += 64f;
                GUI.Label(position1, "Date:" + text2, this.mStyle);
            }
        }
        GUI.Box(new Rect(704f, 920f, 512f, 64f), this.mLastActionString, this.mStyle);
        GUI.color = Color.white;
    }

    private enum eModMode
    {
        eTranslate,
        eFlip,
        eRotate,
    }

    private enum eState
    {
        eSelectSlot,
        eIdle,
        eReadyToPlace,
    }
}
