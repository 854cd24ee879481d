/*
 * A 100-slot block store that gathers, holds and passes on cube types. Each slot of maStorage
 * holds one cube type value. Every change goes through CountFreeSlots and MarkDirty so the
 * used/free counters and the save state stay current. LowFrequencyUpdate visits one of the six
 * neighbours per second. Depending on what it finds, it feeds a stored type to an idle
 * CentralPowerHub or PyrothermicGenerator, pulls one ore from an OreExtractor, or pushes a type
 * into a less full neighbouring hopper. UnityUpdate picks up nearby collectables into the same
 * slots and drives the light, particles and status text. Permissions are shown on the text, cycled
 * by TogglePermissions and saved.
 */
using System.IO;
using UnityEngine;

public class StorageHopper : SegmentEntity {
    /// <summary>
    /// A second store holding item objects, separate from maStorage. AddItem fills it, and
    /// CountFreeSlots sums the ItemStack amounts in it.
    /// </summary>
    public ItemBase[] maItemInventory;
    /// <summary>
    /// One cube type per slot. CountFreeSlots counts a slot as empty when it holds zero. This is
    /// the array that is saved and traded with neighbours.
    /// </summary>
    ushort[] maStorage;

    int mnMaxStorage = 100;
    public int mnStorageUsed;
    /// <summary>
    /// Derived counts, rebuilt by CountFreeSlots after every change. With all 100 slots empty they
    /// read 0 used and 100 free.
    /// </summary>
    public int mnStorageFree;

    public int mnItemStorageUsed;
    public int mnItemStorageFree;

    public float mrCurrentPower;
    float mrMaxPower = 1000.0f;
    public float mrNormalisedPower;


    public float mrExtractionTime = 15.0f;
    public float mrPowerUsage = 0.1f;
    Light WorkLight;

    long ExtractionX;
    long ExtractionY;
    long ExtractionZ;

    TextMesh mTextMesh;

    ParticleSystem mHooverPart;

    /// <summary>
    /// Name of the last stored type, shown on the status text. It is set to "Empty" when a removal
    /// leaves no slot used.
    /// </summary>
    public string mLastItemAdded;

    public enum ePermissions
    {
        AddAndRemove = 0,
        RemoveOnly,
        AddOnly,
        Locked,
        /// <summary>
        /// Count of the real values. TogglePermissions uses it to wrap back to the first.
        /// </summary>
        eNumPermissions,
    }

    public ePermissions mPermissions;

	public StorageHopper(Segment segment, long x, long y, long z, byte flags, ushort lValue) : base(eSegmentEntity.StorageHopper, x, y, z, Vector3.zero, segment)
    {
		mbNeedsLowFrequencyUpdate = true;
		mbNeedsUnityUpdate = true;

        mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.StorageHopper, x, y, z, flags);

        maStorage = new ushort[mnMaxStorage];

        for (int i = 0; i < mnMaxStorage; i++)
        {
            maStorage[i] = 0;
        }

        maItemInventory = new ItemBase[mnMaxStorage];

        // Both arrays have mnMaxStorage entries. This call sets the counters before any update
        // runs: 0 used and 100 free for both slots and items.
        CountFreeSlots();
	}

    void AddItem(ItemBase lItemToAdd)
    {
        CountFreeSlots();

        // The stack amount is checked against the free cube slots. The whole item then takes the
        // first null entry of maItemInventory, using one entry whatever its amount.
        if (((lItemToAdd as ItemStack)).mnAmount > mnStorageFree)
        {
            Debug.Log("Hopper doesn't have enough room to receive this item!");
            return;
        }

        for (int i = 0; i < mnMaxStorage; i++)
        {
            if (maItemInventory[i] == null)
            {
                maItemInventory[i] = lItemToAdd;
                Debug.Log("Added item to Hopper ok!");
                return;
            }
        }

        Debug.Log("Failed to add item to Storage Hopper!");
    }

    /// <summary>
    /// Recounts everything rather than tracking changes, so the counters are right after direct
    /// slot writes such as those in Read. The first pass counts nonzero slots. The second sums
    /// stack amounts, so 3 stacks of 10 give 30 used and 70 free.
    /// </summary>
    void CountFreeSlots()
    {
        mnStorageUsed = 0;

        for (int i = 0; i < mnMaxStorage; i ++)
        {
            if (maStorage[i] != 0)
            {
                mnStorageUsed++;
            }
        }

        mnStorageFree = mnMaxStorage - mnStorageUsed;

        mnItemStorageUsed = 0;

        for (int i = 0; i < mnMaxStorage; i ++)
        {
            if (maItemInventory[i] != null)
            {
                mnItemStorageUsed += (maItemInventory[i] as ItemStack).mnAmount;
            }
        }

        mnItemStorageFree = mnMaxStorage - mnItemStorageUsed;
    }



    int mnLowFrequencyUpdates;
    int mnReadouts;
    int mnUpdates;
    float mrReadoutTick;

	public override void LowFrequencyUpdate()
    {
        mnLowFrequencyUpdates ++;

 	    mrNormalisedPower = mrCurrentPower / mrMaxPower;

        mrReadoutTick -= GameManager.mrPreviousUpdateTimeStep;

        // Once per second of simulated time, one neighbour is examined.
        if (mrReadoutTick < 0.0f)
        {
            mrReadoutTick = 1.0f;

            mnReadouts++;

            long lX = mnX;
            long lY = mnY;
            long lZ = mnZ;

            // mnReadouts is incremented before this test, so the first visit has remainder 1. The
            // sweep goes +X, -Y, +Y, -Z, +Z, -X and repeats every six seconds.
            if (mnReadouts % 6 == 0)
            {
                lX -= 1;
            }

            if (mnReadouts % 6 == 1)
            {
                lX += 1;
            }

            if (mnReadouts % 6 == 2)
            {
                lY -= 1;
            }

            if (mnReadouts % 6 == 3)
            {
                lY += 1;
            }

            if (mnReadouts % 6 == 4)
            {
                lZ -= 1;
            }

            if (mnReadouts % 6 == 5)
            {
                lZ += 1;
            }

            ushort lCube = WorldScript.instance.GetCube(lX, lY, lZ);

            // When the cube there reads 502, the CentralPowerHub entity at that spot is fetched. A
            // null result skips it.
            if (lCube == 502)
            {
                CentralPowerHub lCPH = (CentralPowerHub)WorldScript.instance.GetSegment(lX, lY, lZ).FetchEntity(eSegmentEntity.CentralPowerHub, lX, lY, lZ);

                if (lCPH != null)
                {
                    // Only an idle hub is fed. The first nonzero slot's type is handed over, the
                    // slot is cleared and the counters are refreshed. The break limits this to one
                    // item per visit.
                    if (lCPH.mrTimeLeftToConsumeMaterial <= 0.0f)
                    {
                        for (int i = 0; i < mnMaxStorage; i++)
                        {
                            if (maStorage[i] != 0)
                            {
                                lCPH.AddResourceToConsume(maStorage[i]);

                                maStorage[i] = 0;

                                CountFreeSlots();

                                MarkDirty();
                                break;
                            }
                        }
                    }
                }
            }

            // The same one-item hand-off goes to a PyrothermicGenerator at a 509 cube. It is gated
            // on the burn timer, so AddResourceToConsume is not called while the generator is
            // busy.
            if (lCube == 509)
            {
                PyrothermicGenerator lPTG = (PyrothermicGenerator)WorldScript.instance.GetSegment(lX, lY, lZ).FetchEntity(eSegmentEntity.PyrothermicGenerator, lX, lY, lZ);

                if (lPTG != null)
                {
                    if (lPTG.mrTimeToConsumeMaterial <= 0.0f)
                    {
                        for (int i = 0; i < mnMaxStorage; i++)
                        {
                            if (maStorage[i] != 0)
                            {
                                lPTG.AddResourceToConsume(maStorage[i]);

                                maStorage[i] = 0;

                                CountFreeSlots();

                                MarkDirty();
                                break;
                            }
                        }
                    }
                }
            }

            // From an OreExtractor at a 503 cube, one stored ore is taken per visit while a slot
            // is free. The extractor's count is lowered before the add.
            if (lCube == 503 && mnStorageFree > 0)
            {
                OreExtractor lPL = (OreExtractor)WorldScript.instance.GetSegment(lX, lY, lZ).FetchEntity(eSegmentEntity.OreExtractor, lX, lY, lZ);

                if (lPL != null)
                {
                    if (lPL.mnStoredOre > 0)
                    {
                        lPL.mnStoredOre--;
                        AddInventoryItem(lPL.mnOreType);
                    }
                }
            }

            // Hopper-to-hopper levelling at a 505 cube. One item moves only if this hopper holds
            // more than 2, the neighbour has at least 2 free, and the neighbour holds fewer. So 10
            // against 4 moves one, leaving 9 and 5, while 5 against 5 moves nothing.
            if (lCube == 505 && mnStorageUsed > 2)
            {
                StorageHopper lSH = (StorageHopper)WorldScript.instance.GetSegment(lX, lY, lZ).FetchEntity(eSegmentEntity.StorageHopper, lX, lY, lZ);

                if (lSH != null)
                {
                    if (lSH.mnStorageFree > 1)
                    {
                        if (lSH.mnStorageUsed < mnStorageUsed)
                        {
                            ushort lTransfer = RemoveInventoryItem();
                            lSH.AddInventoryItem(lTransfer);
                        }
                    }
                }
            }
        }
    }

    float mrTimeUntilFlash;
    float mrTimeElapsed;

    public override void UnityUpdate()
    {
        mrTimeElapsed += Time.deltaTime;

        // Component lookup runs once the wrapper has its game object, and a set WorkLight marks it
        // as done. Until then the method returns every frame.
        if (WorkLight == null)
        {
            if (mWrapper.mbHasGameObject == false)
            {
                return;
            }

            if (mWrapper.mGameObjectList == null)
            {
                Debug.LogError("Ore Extractor missing game object #0?");
            }

            if (mWrapper.mGameObjectList[0].gameObject == null)
            {
                Debug.LogError("Ore Extractor missing game object #0 (GO)?");
            }

            WorkLight = mWrapper.mGameObjectList[0].gameObject.GetComponentInChildren<Light>();

            if (WorkLight == null)
            {
                Debug.LogError("Storage Hopper has missing light?");
            }


            mHooverPart = mWrapper.mGameObjectList[0].gameObject.GetComponentInChildren<ParticleSystem>();

            mTextMesh = mWrapper.mGameObjectList[0].gameObject.GetComponentInChildren<TextMesh>();
        }

        mnUpdates ++;

        // Shows the free slot count, the last stored type name and the permission setting.
        mTextMesh.text = mnStorageFree.ToString() + " free slots\n[" + mLastItemAdded + "]\n" + mPermissions;

        // The light colour eases toward green when empty, red when full and cyan otherwise. Each
        // frame it moves by a fraction equal to the frame time.
        if (mnStorageUsed == 0)
        {
            WorkLight.color = Color.Lerp(WorkLight.color, Color.green, Time.deltaTime);
        }
        else if (mnStorageFree == 0)
        {
            WorkLight.color = Color.Lerp(WorkLight.color, Color.red, Time.deltaTime);
        }
        else
        {
            WorkLight.color = Color.Lerp(WorkLight.color, Color.cyan, Time.deltaTime);
        }

        if (mnStorageFree > 0)
        {
            mHooverPart.emissionRate = 100;

            // While there is room, collection is tried every third frame around the model's
            // position. A returned collectable adds mnCount copies of its type one at a time and
            // flashes the light to range 10.
            if (mnUpdates % 3 == 0)
            {
                Vector3 lSampleVec = mWrapper.mGameObjectList[0].gameObject.transform.position;

                CollectableScript lCS = CollectableManager.instance.UpdateCollision(lSampleVec, 8.0f, 0.350f, 1.0f);

                if (lCS != null)
                {
                    for (int i = 0; i < lCS.mnCount; i ++)
                    {
                        AddInventoryItem(lCS.mType);
                    }

                    WorkLight.enabled = true;
                    WorkLight.range = 10.0f;
                }

            }
        }
        else
        {
            mHooverPart.emissionRate = 0;
        }

        // Range shrinks by 5% per frame. A flash at 10 falls under 0.1 and switches the light off
        // after about 90 frames (10 × 0.95^90 ≈ 0.099).
        WorkLight.range *= 0.95f;

        if (WorkLight.range < 0.1f)
        {
            WorkLight.enabled = false;
        }
    }

    public void AddInventoryItem(ushort lType)
    {
        // A null type is logged but not rejected.
        if (lType == eCubeTypes.Null)
        {
            Debug.LogError("Who and why is someone adding NULL to a Storage Hopper?");
        }

        // Relies on mnStorageFree being current. Every path here that changes slots keeps it
        // current through CountFreeSlots.
        if (mnStorageFree == 0)
        {
            return;
        }

        for (int i = 0; i < mnMaxStorage; i++)
        {
            // Fills the first empty slot, so slots fill from index 0 upward.
            if (maStorage[i] == eCubeTypes.Null)
            {
                maStorage[i] = lType;
                CountFreeSlots();
                MarkDirty();

                mLastItemAdded = TerrainData.mEntries[lType].Name;

                return;
            }
        }

        Debug.Log("Attempted to add to Storage Hopper and failed miserably!");
    }


    /// <summary>
    /// Counts the slots holding exactly this type. Passing 0 counts the empty slots.
    /// </summary>
    public int CountHowManyOfType(ushort lType)
    {
        int lnCount = 0;

        for (int i = 0; i < mnMaxStorage; i++)
        {
            if (maStorage[i] == lType)
            {
                lnCount ++;
            }
        }

        return lnCount;
    }

    /// <summary>
    /// With lType equal to eCubeTypes.Null, it reports the first smeltable type found in slot order
    /// through lBestChoice and returns how many slots hold that type. With a specific type, it
    /// counts matches and lBestChoice stays eCubeTypes.Null. When nothing matches, the result is 0.
    /// </summary>
    public int ContainsOre(ushort lType, out ushort lBestChoice)
    {
        int lnCount = 0;

        lBestChoice = eCubeTypes.Null;

        for (int i = 0; i < mnMaxStorage; i++)
        {
            if (maStorage[i] != eCubeTypes.Null)
            {
                if (lType == eCubeTypes.Null)
                {
                    // auto find
                    if (BuildPermissionScript.IsSmeltableOre(maStorage[i]))
                    {
                        lnCount = CountHowManyOfType(maStorage[i]);
                        lBestChoice = maStorage[i];
                        return lnCount;
                    }
                }
                else
                {
                    // specific find
                    if (maStorage[i] == lType)
                    {
                        lnCount ++;
                    }
                }
            }            
        }

        return lnCount;
    } 
    
    /// <summary>
    /// Clears the lowest-indexed slot of the given type and reports whether one was found.
    /// </summary>
    public bool RemoveInventoryCube(ushort lType)
    {
        if (mnStorageUsed == 0)
        {
            return false;
        }

        for (int i = 0; i < mnMaxStorage; i ++)
        {
            if (maStorage[i] == lType)
            {
                maStorage[i] = eCubeTypes.Null;

                  CountFreeSlots();

                MarkDirty();

                if (mnStorageUsed == 0)
                {
                    mLastItemAdded = "Empty";
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Takes the first nonempty slot and returns its type, or eCubeTypes.Null when nothing is
    /// stored. Levelling between hoppers uses this to pick what moves.
    /// </summary>
    public ushort RemoveInventoryItem()
    {
        if (mnStorageUsed == 0)
        {
            return eCubeTypes.Null;
        }

        for (int i = 0; i < mnMaxStorage; i ++)
        {
            if (maStorage[i] != eCubeTypes.Null)
            {
                ushort lTransfer = maStorage[i];

                maStorage[i] = eCubeTypes.Null;

                CountFreeSlots();

                MarkDirty();

                if (mnStorageUsed == 0)
                {
                    mLastItemAdded = "Empty";
                }

                return lTransfer;
            }
        }

        return eCubeTypes.Null;
    } 

	public override bool ShouldSave()
    {
		return true;
	}

	/// <summary>
	/// Record layout: 100 ushorts for the slots, an int for the permissions, then seven constant
	/// ints, 232 bytes in all. Read must consume exactly the same sequence. The slot count comes
	/// from mnMaxStorage, so changing it changes the layout.
	/// </summary>
	public override void Write(BinaryWriter writer)
    {
        for (int i = 0; i < mnMaxStorage; i ++)
        {
            writer.Write(maStorage[i]);
        }

        writer.Write((int)mPermissions);

        int lnDummy = -1;
        writer.Write(lnDummy);
        writer.Write(lnDummy);
        writer.Write(lnDummy);
        writer.Write(lnDummy);
        writer.Write(lnDummy);
        writer.Write(lnDummy);
        writer.Write(lnDummy);
	}

    public override void Read(BinaryReader reader, int entityVersion)
    {
        for (int i = 0; i < mnMaxStorage; i ++)
        {
            maStorage[i] = reader.ReadUInt16();
        }

        mPermissions = (ePermissions)reader.ReadInt32();

        // The seven trailing ints are read only to keep the stream aligned.
        int lnDummy = -1;
        lnDummy = reader.ReadInt32();
        lnDummy = reader.ReadInt32();
        lnDummy = reader.ReadInt32();
        lnDummy = reader.ReadInt32();
        lnDummy = reader.ReadInt32();
        lnDummy = reader.ReadInt32();
        lnDummy = reader.ReadInt32();

        // Rebuilds the used and free counters from the loaded slots, since the counters themselves
        // are not saved.
        CountFreeSlots();
    }

    /// <summary>
    /// Steps through AddAndRemove, RemoveOnly, AddOnly and Locked, then back to AddAndRemove.
    /// MarkDirty ensures the change is saved.
    /// </summary>
    public void TogglePermissions()
    {
        mPermissions ++;

        if (mPermissions == ePermissions.eNumPermissions)
        {
            mPermissions = ePermissions.AddAndRemove;
        }

        MarkDirty();
    }
}
