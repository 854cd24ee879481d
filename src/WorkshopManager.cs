/*
 * Keeps the registered workshops in sync with the local player and with the custom object designs
 * they edit. LowFrequencyUpdate runs each workshop's pending update and detects when the player
 * enters or leaves its box. Entering loads the design for the block the player holds, or starts a
 * new one. Leaving reads the built cubes into shared buffers and writes them, with name and
 * behaviours, into an existing or newly created design. Design ID 0 marks a design whose file is
 * not loaded yet, and -1 marks a workshop with no design. HandleNewDesignsLoaded and
 * HandleImportDesign set a flag that the next update acts on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorkshopManager
{
    public const int WORKSHOP_MINIMUM_SPACE = 2;     // to be used in lf and hf

    /// <summary>
    /// Edge length bound matching the 512-entry buffers below: 8 * 8 * 8 = 512 cells, indexed x *
    /// dim * dim + y * dim + z.
    /// </summary>
    public const int WORKSHOP_MAX_SIZE = 8;
    /// <summary>
    /// Created in the constructor and not used by any code shown here.
    /// </summary>
    public WorkshopConsole mConsole;
    /// <summary>
    /// Filled only through RegisterWorkshop and UnregisterWorkshop. DeleteWorkshop flags an entry
    /// but leaves it in the list, so loops over it skip null or flagged entries.
    /// </summary>
    public List<Workshop> mWorkshops;

    /// <summary>
    /// Filled by FetchContent in HandleLeaveWorkshop and read by CopyBuffersToDesign, so a fetch
    /// must come before each copy.
    /// </summary>
    private ushort[] cubeTypeBuffer;
    private ushort[] cubeValueBuffer;
    private byte[] cubeFlagsBuffer;

    /// <summary>
    /// A second set used only by GeneratePreviewMesh, so building a preview never overwrites the
    /// cells that CopyBuffersToDesign reads.
    /// </summary>
    private ushort[] cubeTypePreviewBuffer;
    private ushort[] cubeValuePreviewBuffer;
    private byte[] cubeFlagsPreviewBuffer;

    public WorkshopManager()
    {
        mConsole = new WorkshopConsole();
        mWorkshops = new List<Workshop>();
        // Each buffer holds one full workshop of the largest size. A smaller workshop uses only
        // the first dim^3 entries.
        cubeTypeBuffer = new ushort[512]; 
        cubeValueBuffer = new ushort[512];
        cubeFlagsBuffer = new byte [512];

        cubeTypePreviewBuffer = new ushort[512];
        cubeValuePreviewBuffer = new ushort[512];
        cubeFlagsPreviewBuffer = new byte [512];
    }

    public void RegisterWorkshop(Workshop workshop)
    {
        mWorkshops.Add(workshop);
    }

    public void UnregisterWorkshop(Workshop workshop)
    {
        mWorkshops.Remove(workshop);
    }

    /// <summary>
    /// For each live workshop, only frustrums that belong to the player do any work. Pending
    /// updates run first, then the nearby test, so a design selected this tick is already in place
    /// when enter or leave is handled.
    /// </summary>
    public void LowFrequencyUpdate()
    {
        for(int i = 0; i < mWorkshops.Count; i++)
        {
            Workshop w = mWorkshops[i];

            if(w == null || w.mbDelete)
            {
                continue;
            }
            
            for(int j = 0; j < w.mSegment.maFrustrums.Count; j++)
            {
                var frustrum = WorldScript.instance.GetFrustrum(w.mSegment.maFrustrums[j]);

                if (frustrum.mbIsPlayerFrustrum)
                {
                    // The local player instance is read just below, so the work waits until the
                    // player has spawned.
                    if(WorldScript.instance.mbPlayerSpawned == false)
                        continue;

                    var player = WorldScript.instance.localPlayerInstance;

                    // A workshop with no non-buildable slot must hold a custom buildable slot. Any
                    // other slot value is replaced with the free buildable slot, unless an update is
                    // pending: slot 0 then selects the loaded or imported design below.
                    if(w.mnNonBuildableSlot == -1 && !CubeHelper.IsCustom(w.mSlotID) && !w.mbDoUpdate)
                    {
                        w.mSlotID = CustomObjectManager.instance.mnFreeBuildableSlot;
                        Debug.Log ("Compensating for broken workshop state");
                    }
                    
                    // Set by HandleNewDesignsLoaded or HandleImportDesign. The flag is cleared
                    // here even when no slot could be selected, so a failed update is not retried.
                    if (w.mbDoUpdate)
                    {
                        if (w.mSlotID == 0)
                        {
                            HandleSlotSelect(frustrum, w, w.mSlotID);
                        }
                        else if (w.mnNonBuildableSlot != -1)
                        {
                            HandleNonBuildableSelect(frustrum, w,w.mnNonBuildableSlot);
                        }
                        else
                        {
                            Debug.Log("workshop has no slot selected, no update issued!");
                        }

                        Debug.Log("workshop updated");
                        w.mbDoUpdate = false;
                    }

                    // The test box runs from one cell before the workshop to one cell past its far
                    // edge, on each axis. For example, mnX = 100 and mnDim = 8 give 99..108
                    // inclusive.
                    bool lbNearby = false;

                    if(player.mWorldX >= w.mnX -1 && player.mWorldX <= w.mnX + w.mnDim &&
                        player.mWorldY >= w.mnY -1 && player.mWorldY <= w.mnY + w.mnDim &&
                        player.mWorldZ >= w.mnZ -1 && player.mWorldZ <= w.mnZ + w.mnDim)
                    {
                        lbNearby = true;
                        UIManager.instance.WorkshopNearby();
                    }

                    // HandleEnterWorkshop runs before player.mWorkshop is set, and only while the
                    // player holds no workshop, so the player is in at most one workshop at a
                    // time.
                    if (lbNearby && player.mWorkshop == null)
                    {
                        HandleEnterWorkshop(w, player);

                        player.mWorkshop = w;
                        player.mbWorkshopPreviewDirty = true;
                    }

                    // The link is cleared before HandleLeaveWorkshop saves the content. The dirty
                    // flag makes the preview rebuild after the change.
                    if (!lbNearby && player.mWorkshop == w)
                    {
                        player.mWorkshop = null;
                        player.mbWorkshopPreviewDirty = true;
                        HandleLeaveWorkshop(w, player);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A custom block in the player's hand selects that block's design into the workshop. Otherwise
    /// the current design is kept. A workshop with no design, or whose design is gone, is cleared
    /// and given the first free slot. When no slot is free (0), it is left as it is. While a design
    /// is still loading (ID 0), nothing changes.
    /// </summary>
    private void HandleEnterWorkshop(Workshop workshop, LocalPlayerScript player)
    {
        if (CubeHelper.IsCustom(player.mBuildType))
        {
            HandleSlotSelect(player.mPlayerFrustrum, workshop, player.mBuildType);
        }
        else
        {
            if (workshop.mnDesignID == 0)
            {
                return;
            }

            if (workshop.mnDesignID == -1 ||
                CustomObjectManager.instance.GetDesign(workshop.mnDesignID) == null)
            {
                ushort freeSlot = CustomObjectManager.instance.GetFirstFreeSlot();
                if (freeSlot == 0)
                {
                    return;
                }
                workshop.Reset();
                workshop.mSlotID = freeSlot;
                Debug.Log("LF thread - auto selected slot " + workshop.mSlotID);

                // The old cubes and behaviours are cleared so that the new design starts empty in
                // the world, and MarkDirty records the change.
                workshop.ClearContent(player.mPlayerFrustrum);
                workshop.mBehaviours.Clear();
                workshop.MarkDirty();
            }

            Debug.Log("LF thread - editing new design for slot " + workshop.mSlotID);
        }
    }

    /// <summary>
    /// Saves what the player built back into the workshop's design. It returns early when the
    /// design is still unloaded or the workshop is empty with no behaviours, so an empty workshop
    /// never creates or overwrites a design.
    /// </summary>
    private void HandleLeaveWorkshop(Workshop workshop, LocalPlayerScript player)
    {
        // restore workshops design
        if (workshop.mnDesignID == 0)
        {
            // The design may have finished loading since the last check. Once its name resolves,
            // the slot is selected again by its kind so the workshop picks the design up.
            int designID = CustomObjectManager.instance.GetDesignIDFromName(workshop.mDesignFileName);
            if (designID == 0)
            {
                // don't touch workshop, dirty hack
                // hack: say, we are in no workshop, then reenter, then leave -.-
                return;
            }

            if (workshop.mnNonBuildableSlot == -1)
            {
                HandleSlotSelect(player.mPlayerFrustrum, workshop, workshop.mSlotID);
            }
            else
            {
                HandleNonBuildableSelect(player.mPlayerFrustrum, workshop, workshop.mnNonBuildableSlot);
            }
            
            return;
        }

        // fetch content of workshop (should create new design if none is present)
        workshop.FetchContent(player.mPlayerFrustrum, cubeTypeBuffer, cubeFlagsBuffer, cubeValueBuffer);

        if (workshop.mbCurrentIsEmpty && workshop.mBehaviours.Count == 0)
        {
            // dont touch design
            return;
        }

        // Updates an existing design. Its entity type and static flag are read before any change,
        // so the comparisons further down can detect a switch.
        if(workshop.mnDesignID != -1)
        {
            // find design
            var design = CustomObjectManager.instance.GetDesign(workshop.mnDesignID);
            // GetDesign is not checked for null here. An ID other than 0 or -1 is expected to name
            // a loaded design.
            eSegmentEntity oldEntityType = design.GetEntityType();
            bool oldStatic = design.mbIsStatic;

            bool lbContentChanged = false;
            bool lbBehaviourChanged = false;

            // copy buffer contents into design
            if (CopyBuffersToDesign(design))
            {
                lbContentChanged = true;
            }


            // update design name
            if (!design.mName.Equals(workshop.mName))
            {
                design.ChangeName(workshop.mName);
                lbBehaviourChanged = true;
                workshop.mDesignFileName = design.mNewFileName;
                workshop.MarkDirty();
            }
            
            // check for behaviour change
            lbBehaviourChanged = lbBehaviourChanged || !CustomObjectBehaviour.CompareBehaviour(workshop.mBehaviours, design.mBehaviours);

            // copy behaviour from cache into design
            design.mBehaviours.Clear();
            CustomObjectBehaviour.CopyBehaviour(workshop.mBehaviours, design.mBehaviours);

            // CalcBooleans recomputes flags such as mbIsStatic from the copied cubes and
            // behaviours, so it must follow both copies and come before the checks below.
            design.CalcBooleans();

            // set new booleans in design for the current design slot
            if(workshop.mSlotID != 0)
            {
                CustomObjectManager.UpdateCubeHelperBooleans(design, workshop.mSlotID);
            }

            if (lbContentChanged || lbBehaviourChanged)
            {
                CustomObjectManager.instance.MarkDesignDirty(design);
                Debug.Log("LF Thread - Design " + design.mName + " changed!");
            }

            // Static customs are rebuilt when the static flag flipped (XOR) or anything changed.
            // The hotbar preview is refreshed, and so is the build preview if the player holds
            // this design's block.
            if (oldStatic ^ design.mbIsStatic || lbContentChanged || lbBehaviourChanged)
            {
                if (WorldScript.instance.mbHasPlayer)
                {
                    WorldScript.instance.mPlayerFrustrum.RebuildStaticCustoms();
                    HotBarManager.instance.UpdatePreview(design);

                    if (workshop.mSlotID == player.mBuildType)
                    {
                        player.mbBuildPreviewDirty = true;
                    }
                }
            }

            // A new entity type requests a full entity check from the game manager.
            if (oldEntityType != design.GetEntityType())
            {
                GameManager.instance.mbDoFullEntityCheck = true;
            }
        }
        else
        {
            // find a slot and create new object design, that is either a buildable or non buildable
            int designID = -1;
            if (workshop.mnNonBuildableSlot == -1)
            {
                if (workshop.mSlotID == 0)
                {
                    workshop.mSlotID = CustomObjectManager.instance.mnFreeBuildableSlot;
                }

                designID = CustomObjectManager.instance.CreateBuildableDesign(workshop.mSlotID, workshop.mnDim);

                // A failed creation is only logged. GetDesign below is then called with whatever
                // ID was returned.
                if (!CustomObjectManager.instance.HasDesign(workshop.mSlotID))
                {
                    Debug.LogException(new AssertException("design create fail!"));
                }
            }
            else
            {
                designID = CustomObjectManager.instance.CreateNonBuildableDesign(workshop.mnNonBuildableSlot, workshop.mnDim);
            }

            // assign id to workshop
            workshop.mnDesignID = designID;

            // copy buffer contents into design
            var design = CustomObjectManager.instance.GetDesign(designID);
            // The changed result is ignored because a new design is always marked dirty below.
            CopyBuffersToDesign(design);

            // copy behaviour from cache into design
            design.mBehaviours.Clear();
            CustomObjectBehaviour.CopyBehaviour(workshop.mBehaviours, design.mBehaviours);

            design.CalcBooleans();

            // update slots booleans
            if (workshop.mnNonBuildableSlot == -1)
            {
                CustomObjectManager.UpdateCubeHelperBooleans(design, workshop.mSlotID);
            }

            // create name
            design.ChangeName(workshop.mName);
            workshop.mDesignFileName = design.mNewFileName;
            workshop.MarkDirty();

            CustomObjectManager.instance.MarkDesignDirty(design);
            // A new design changes the slot table and the block list, so both are flagged for
            // refresh.
            CustomObjectManager.instance.mbSlotsDirty = true;
            BlockSelectPanel.instance.mbBlocksDirty = true;

            Debug.Log("LF thread - Design created");
        }
    }

    /// <summary>
    /// Copies every cell in the design's dim^3 range from the shared buffers into the design and
    /// returns true if any cube type or value differed. Flags are copied but are not compared. For
    /// example, with dim 8 the cell (1,2,3) sits at 1*64 + 2*8 + 3 = 83. mbIsEmpty is true when no
    /// copied cube is solid.
    /// </summary>
    private bool CopyBuffersToDesign(CustomObjectDesign design)
    {
        bool lbContentChanged = false;
        bool lbContainsActiveCubes = false;
        for (int x = 0; x < design.mnDim; x++)
        {
            for (int y = 0; y < design.mnDim; y++)
            {
                for (int z = 0; z < design.mnDim; z++)
                {
                    int index = x * (design.mnDim * design.mnDim) + y * (design.mnDim) + z;

                    if (design.maCubes[index] != cubeTypeBuffer[index] ||
                       design.maValues[index] != cubeValueBuffer[index])
                    {
                        lbContentChanged = true;
                    }

                    if (CubeHelper.IsCubeSolid(cubeTypeBuffer[index]))
                    {
                        lbContainsActiveCubes = true;
                    }

                    design.maCubes[index] = cubeTypeBuffer[index];
                    design.maFlags[index] = cubeFlagsBuffer[index];
                    design.maValues[index] = cubeValueBuffer[index];
                }
            }
        }

        design.mbIsEmpty = !lbContainsActiveCubes;
        return lbContentChanged;
    }

    /// <summary>
    /// GetFirstFreeSlot may return 0. HandleSlotSelect then treats slot 0 as a request to assign
    /// the workshop's design to a free slot.
    /// </summary>
    public void StartNewDesign(LocalPlayerScript player, Workshop workshop)
    {
        ushort freeSlot = CustomObjectManager.instance.GetFirstFreeSlot();
        ForceChangeDesign(player, workshop, freeSlot);
    }

    /// <summary>
    /// The leave step comes first, so the current content is saved into its design before the new
    /// slot's content replaces it in the world.
    /// </summary>
    public void ForceChangeDesign(LocalPlayerScript player, Workshop workshop, ushort customSlot)
    {
        HandleLeaveWorkshop(workshop, player);
        HandleSlotSelect(player.mPlayerFrustrum, workshop, customSlot);
    }

    /// <summary>
    /// Puts the design of a buildable slot into the workshop. Slot IDs index mBuildableSlots after
    /// the fixed offset below is subtracted. The slot's entry may be a loaded design ID, 0 for a
    /// design not loaded yet, or -1 for an empty slot.
    /// </summary>
    public void HandleSlotSelect(WorldFrustrum frustrum, Workshop workshop, ushort customSlot)
    {
        // select user free slot if a workshop was loaded
        if(customSlot == 0 && workshop.mnDesignID != -1)
        {
            // Slot 0 with a design attached, as after a load or an import, gives that design a
            // free slot and edits it there.
            customSlot = CustomObjectManager.instance.AssignToFreeSlot(workshop.mnDesignID);
        }

        var designID = CustomObjectManager.instance.mBuildableSlots[customSlot - 32512];

        // Reselecting the current design only reconciles the stored file name. mFileName is
        // preferred, and mNewFileName is the fallback while a save is in progress. A design with
        // neither name throws.
        if (designID == workshop.mnDesignID && workshop.mSlotID == customSlot)
        {
            // same design selected, to not get what's going on, we get the filename

            if (designID != -1 && designID != 0)
            {
                var design = CustomObjectManager.instance.GetDesign(designID);

                if (design != null)
                {
                    string expectedName = design.mFileName;

                    if (string.IsNullOrEmpty(expectedName))
                    {
                        // check if new filename is valid
                        if (!string.IsNullOrEmpty(design.mNewFileName))
                        {
                            // consider saving in progress, so set name
                            expectedName = design.mNewFileName;
                        }
                        else
                        {
                            throw new Exception("Design exists but has no filename assigned");
                        }
                    }

                    if (!expectedName.Equals(workshop.mDesignFileName))
                    {
                        workshop.mDesignFileName = expectedName;
                        workshop.MarkDirty();
                    }
                }
                else
                {
                    // The ID no longer resolves. The workshop falls back to the free buildable
                    // slot with empty content and a default name.
                    Debug.LogWarning("Well crud, workshop's design id is valid but design no longer exists?");
                    workshop.Reset();
                    workshop.mSlotID = CustomObjectManager.instance.mnFreeBuildableSlot;
                    workshop.ClearContent(frustrum);
                    workshop.SetDefaultName();
                    workshop.MarkDirty();
                }
            }
            
            return;
        }

        var filename = CustomObjectManager.instance.GetFileNameForBuildableSlot(customSlot);

        // An unloaded slot is resolved by file name. -1 means the named design is gone. A nonzero
        // ID means it is loaded. 0 means it is still pending and a load is requested. In that case
        // designID stays 0, or becomes -1 when the slot has no file name.
        if (designID == 0)
        {
            var designIDFromName = CustomObjectManager.instance.GetDesignIDFromName(filename);

            if (designIDFromName == -1)
            {
                designID = -1;
                UnityEngine.Debug.LogWarning("Previously stored design name doesn't exist anymore");
            }
            else if (designIDFromName != 0)
            {
                // seems we have a valid name
                designID = designIDFromName;
            }
            else if (filename == null)
            {
                designID = -1;
            }


            workshop.mnDesignID = designID;
            workshop.mSlotID = customSlot;
            workshop.mnNonBuildableSlot = -1;
            workshop.mDesignFileName = filename;
            workshop.mName = string.Empty;

            if (designIDFromName == 0)
            {
                workshop.RequestDesignLoad();
            }
        }


        // -1 starts a fresh design in this slot. The cubes and behaviours are cleared and a
        // default name is given.
        if (designID == -1)
        {
            workshop.Reset();
            workshop.ClearContent(frustrum);
            workshop.mBehaviours.Clear();
            workshop.mSlotID = customSlot;
            workshop.SetDefaultName();
        }
        else if (designID != 0) // if not loaded, we skip loading content from design  as it will happen as soon as the loading successfully completes
        {
            var design = CustomObjectManager.instance.GetDesign(designID);

            // A design is usable only if it exists and its edge length equals the workshop's.
            // Otherwise the workshop falls back to the free buildable slot, and the slot fields
            // below are not updated.
            if (design == null || design.mnDim != workshop.mnDim)
            {
                Debug.LogWarning("LF Thread - Can't select design of wrong size!");
                workshop.Reset();
                
                workshop.mSlotID = CustomObjectManager.instance.mnFreeBuildableSlot;
                workshop.ClearContent(frustrum);

                workshop.MarkDirty();
                return;
            }

            workshop.CopyDesign(frustrum, design);
            workshop.mDesignFileName = design.mFileName;
            workshop.mName = design.mName;

            
        }
        // These shared assignments run for -1, 0 and loaded IDs alike. mSlotID holds the buildable
        // slot and mnNonBuildableSlot = -1 marks the workshop as buildable.
        workshop.mnDesignID = designID;
        workshop.mSlotID = customSlot;
        workshop.mnNonBuildableSlot = -1;
        workshop.mDesignFileName = filename;
        workshop.MarkDirty();

        Debug.Log("LF Thread - selected buildable design " + designID);
    }

    /// <summary>
    /// The counterpart of HandleSlotSelect for non-buildable designs, read from mNonBuildableSlots.
    /// mSlotID = 0 together with a slot index of 0 or more marks the workshop as non-buildable. The
    /// ID resolution and loading rules match the buildable path, but reselecting the same design
    /// returns at once.
    /// </summary>
    public void HandleNonBuildableSelect(WorldFrustrum frustrum, Workshop workshop, int nonBuildableSlot)
    {
        var designID = WorldScript.instance.mCustomManager.mNonBuildableSlots[nonBuildableSlot];

        if (designID == workshop.mnDesignID && workshop.mnNonBuildableSlot == nonBuildableSlot)
        {
            // same design selected
            return;
        }

        var filename = WorldScript.instance.mCustomManager.GetFileNameForNonBuildableSlot(nonBuildableSlot);

        if (designID == 0)
        {
            var designIDFromName = CustomObjectManager.instance.GetDesignIDFromName(filename);

            if (designIDFromName == -1)
            {
                designID = -1;
                workshop.mnDesignID = designID;
            }
            else if (designIDFromName != 0)
            {
                // seems we have a valid name
                designID = designIDFromName;
                workshop.mnDesignID = designID;
            }
            else if (filename == null)
            {
                designID = -1;
            }


            workshop.mnDesignID = designID;
            workshop.mSlotID = 0;
            workshop.mnNonBuildableSlot = nonBuildableSlot;
            workshop.mDesignFileName = filename;

            if (designIDFromName == 0)
            {
                workshop.RequestDesignLoad();
            }
        }

        if (designID == -1)
        {
            // Unlike the buildable path, no Reset is done here before the content is cleared.
            workshop.ClearContent(frustrum);
            workshop.mBehaviours.Clear();
            workshop.mnNonBuildableSlot = nonBuildableSlot;
            workshop.SetDefaultName();
        }
        else if (designID != 0)
        {
            var design = CustomObjectManager.instance.GetDesign(designID);

            if (design == null || design.mnDim != workshop.mnDim)
            {
                Debug.LogWarning("LF Thread - Can't select design of wrong size!");
                workshop.Reset();
                workshop.mSlotID = CustomObjectManager.instance.mnFreeBuildableSlot;
                workshop.ClearContent(frustrum);

                workshop.MarkDirty();
                return;
            }

            workshop.CopyDesign(frustrum, design);
            workshop.mName = design.mName;
        }

        workshop.mnDesignID = designID;
        workshop.mSlotID = 0;
        workshop.mnNonBuildableSlot = nonBuildableSlot;
        workshop.mDesignFileName = filename;
        workshop.MarkDirty();

        Debug.Log("LF Thread - selected non buildable design " + designID);
    }

    /// <summary>
    /// Returns true if the proposed workshop, grown by WORKSHOP_MINIMUM_SPACE on every side, meets
    /// any registered workshop. The test uses half-open ranges. For example, base X 100 and size 8
    /// give 98..110. A workshop at X 109 overlaps, since 109 &lt; 110 and 117 &gt; 98, but one at X
    /// 110 does not. Unlike GetWorkshop, this loop does not skip entries flagged for deletion.
    /// </summary>
    public bool CheckOverlap(long lnBaseX, long lnBaseY, long lnBaseZ, int lnWorkshopSize)
    {
        // include border..


        long lnOriginX = lnBaseX - WORKSHOP_MINIMUM_SPACE;
        long lnOriginY = lnBaseY - WORKSHOP_MINIMUM_SPACE;
        long lnOriginZ = lnBaseZ - WORKSHOP_MINIMUM_SPACE;

        long lnEndX = lnBaseX + lnWorkshopSize + WORKSHOP_MINIMUM_SPACE;
        long lnEndY = lnBaseY + lnWorkshopSize + WORKSHOP_MINIMUM_SPACE;
        long lnEndZ = lnBaseZ + lnWorkshopSize + WORKSHOP_MINIMUM_SPACE;

        for (int i = 0; i < mWorkshops.Count; i++)
        {
            var w = mWorkshops[i];
            
            if (w.mnX < lnEndX && w.mnX + w.mnDim > lnOriginX &&
               w.mnY < lnEndY && w.mnY + w.mnDim > lnOriginY &&
               w.mnZ < lnEndZ && w.mnZ + w.mnDim > lnOriginZ)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Runs after a loading pass. Each workshop still waiting on its design (ID 0) is checked again
    /// by file name. A resolved name sets mbDoUpdate so that LowFrequencyUpdate selects the design.
    /// A waiting workshop with no file name gets -1 and will start a fresh design.
    /// </summary>
    public void HandleNewDesignsLoaded()
    {
        for(int i = 0; i < mWorkshops.Count; i++)
        {
            var w = mWorkshops[i];
            
            if(w.mnDesignID == 0)
            {
                if(string.IsNullOrEmpty(w.mDesignFileName))
                {
                    UnityEngine.Debug.Log("Workshop id was DESIGN_NOT_LOADED but filename was null!");
                    w.mnDesignID = -1;
                    continue;
                }

                int designID = CustomObjectManager.instance.GetDesignIDFromName(w.mDesignFileName);

                // Still unresolved, so the load is requested again. The return ends the whole
                // pass, which leaves later workshops and the preview flags below for a later call.
                if(designID == 0)
                {
                    UnityEngine.Debug.LogWarning("Design still not loaded after loading pass?");
                    w.RequestDesignLoad();
                    return;
                }

                w.mbDoUpdate = true;
                UnityEngine.Debug.Log("Design loaded");
            }
        }

        // The build and workshop previews are marked dirty so they redraw with the newly loaded
        // designs.
        if(WorldScript.instance.mbHasPlayer && WorldScript.instance.mbPlayerSpawned)
        {
            WorldScript.instance.localPlayerInstance.mbBuildPreviewDirty = true;
            WorldScript.instance.localPlayerInstance.mbWorkshopPreviewDirty = true;
        }
    }

    /// <summary>
    /// Linear search by mnID that skips null and deleted entries and returns null when nothing
    /// matches.
    /// </summary>
    public Workshop GetWorkshop(int id)
    {
        for(int i = 0; i < mWorkshops.Count; i++)
        {
            var w = mWorkshops[i];
            if(w == null || w.mbDelete)
            {
                continue;
            }

            if(w.mnID == id)
            {
                return w;
            }
        }

        return null;
    }

    /// <summary>
    /// Attaches an imported design to a workshop without touching its cubes yet. After Reset the
    /// next LowFrequencyUpdate sees the flag and hands this design ID to HandleSlotSelect, which
    /// gives it a free slot.
    /// </summary>
    public void HandleImportDesign(int workshopID, CustomObjectDesign design)
    {
        Workshop w = GetWorkshop(workshopID);

        if(w == null)
        {
            Debug.Log("Could not find workshop for import command. L2code!");
            return;
        }

        if(design == null)
        {
            Debug.Log("Design doesn't exist.");
            return;
        }

        w.Reset();
        w.mnDesignID = design.mId;
        w.mbDoUpdate = true;
    }

    /// <summary>
    /// Only flags the workshop and releases its resources. Removing it from mWorkshops is left to
    /// UnregisterWorkshop, and until then the loops here skip it.
    /// </summary>
    public void DeleteWorkshop(Workshop workshop)
    {
        workshop.mbDelete = true;
        workshop.CleanUp();
    }
    
    /// <summary>
    /// Builds the preview meshes from the workshop's current content using the preview buffers. The
    /// Unified behaviour, when present, is passed to the renderer. If FetchContent returns false,
    /// every existing mesh is cleared, so no stale preview stays on screen.
    /// </summary>
    public void GeneratePreviewMesh(WorldFrustrum frustrum, Workshop workshop, ref Mesh[] meshes, ref Material[] materials)
    {
        if(workshop.FetchContent
        (
            frustrum,
            cubeTypePreviewBuffer,
            cubeFlagsPreviewBuffer,
            cubeValuePreviewBuffer
        ))
        {
            bool unified = workshop.GetBehaviour(eCustomObjectBehaviours.Unified) != null;
            
            // render slot
            SegmentMeshCreator.instance.RenderWorkshopPreview
            (
                cubeTypePreviewBuffer,
                cubeFlagsPreviewBuffer,
                cubeValuePreviewBuffer,
                workshop.mnDim,
                unified,
                ref meshes,
                ref materials
            );
        }
        else
        {
            foreach(Mesh mesh in meshes)
            {
                if(mesh != null)
                {
                    mesh.Clear();
                }
            }
        }
        
    }
}
