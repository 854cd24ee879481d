/*
 * Holds placed custom objects, their behaviours and the editable designs behind them, and stores
 * designs and slot lists on disk. A CustomObjectDesign keeps an mnDim-sided cube grid in three
 * parallel arrays, plus a behaviour list and dictionary that share the same instances;
 * CalcBooleans derives its cached flags from them. CustomObjectFile turns a design into one fixed,
 * shared byte buffer with run-length-encoded cubes and back-patched length fields. It then writes
 * that buffer to the server folder, the player library folder or both; loading reverses this and
 * registers the design with the manager. CreateDirectories must run before any save or load.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using System.Text.RegularExpressions;


/// <summary>
/// One placed instance: a type id, the cube coordinates it sits at (as long values) and its
/// Unity-space position; the constructor does not set mLighting.
/// </summary>
public class CustomObject
{
    public int mType;
    public long mnX, mnY, mnZ;
    

    

    public Vector3 mPosition;
    public Vector4 mLighting;
    
    public CustomObject(int type, byte flags, long lnCubeX, long lnCubeY, long lnCubeZ, Vector3 unityPos)
    {
        mType = type;
        mPosition = unityPos;
        
        
        mnX = lnCubeX;
        mnY = lnCubeY;
        mnZ = lnCubeZ;
       
    }

    public void CleanUp()
    {

    }


}



/// <summary>
/// One behaviour attached to a design: its kind plus a size and a speed value. HasSizeStat and
/// HasSpeedStat below report which of the two values a kind lists as a stat.
/// </summary>
public class CustomObjectBehaviour
{
    public eCustomObjectBehaviours mBehaviour;
    public float mSpeed;
    public float mSize;

    public CustomObjectBehaviour()
    {

    }

    /// <summary>
    /// Returns a new instance with the same three fields, so edits to the copy leave the source
    /// list untouched.
    /// </summary>
    public CustomObjectBehaviour Clone()
    {
        CustomObjectBehaviour cb = new CustomObjectBehaviour();
        cb.mBehaviour = mBehaviour;
        cb.mSize = mSize;
        cb.mSpeed = mSpeed;

        return cb;
    }

    /// <summary>
    /// Appends clones of every entry in behaviourIn to behaviourOut without clearing it first, so
    /// entries already in behaviourOut stay and two entries of one kind can appear.
    /// </summary>
    public static void CopyBehaviour(List<CustomObjectBehaviour> behaviourIn, List<CustomObjectBehaviour> behaviourOut)
    {
        for (int i = 0; i < behaviourIn.Count; i++)
        {
            behaviourOut.Add(behaviourIn[i].Clone());
        }
    }

    /// <summary>
    /// Treats the lists as unordered and keyed by behaviour kind. Counts must match, and every
    /// entry of A must find an entry of the same kind in B with equal size and speed. Example: A =
    /// [Jiggle 1/2, Big 0.5/0] and B = [Big 0.5/0, Jiggle 1/2] compare equal, while a Big size of
    /// 0.6 in B returns false at the first mismatch.
    /// </summary>
    public static bool CompareBehaviour(List<CustomObjectBehaviour> behaviourA, List<CustomObjectBehaviour> behaviourB)
    {
        if (behaviourA.Count != behaviourB.Count)
        {
            return false;
        }

        for (int a = 0; a < behaviourA.Count; a++)
        {
            CustomObjectBehaviour cbA = behaviourA[a];
            bool found = false;

            for (int b = 0; b < behaviourB.Count; b++)
            {
                CustomObjectBehaviour cbB = behaviourB[b];
                // Only the first entry in B of this kind is checked, and the floats are compared
                // with exact equality.
                if (cbB.mBehaviour == cbA.mBehaviour)
                {
                    if (cbB.mSize != cbA.mSize || cbB.mSpeed != cbA.mSpeed)
                    {
                        return (false);
                    }
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                return (false);
            }
        }

        return (true);
    }

    /// <summary>
    /// Reports whether a kind is RandomiseFacing, Small or Big; CalcBooleans does not call this and
    /// sets mbIsStatic from IsDynamic instead.
    /// </summary>
    public static bool IsStatic(eCustomObjectBehaviours b )
    {
        switch (b)
        {
            case eCustomObjectBehaviours.RandomiseFacing:
            case eCustomObjectBehaviours.Small:
            case eCustomObjectBehaviours.Big:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Kinds in this group make CalcBooleans mark a design dynamic and not static; any kind not
    /// listed, Unified, Door and Factory included, returns false.
    /// </summary>
    public static bool IsDynamic(eCustomObjectBehaviours b)
    {
        switch (b)
        {
            case eCustomObjectBehaviours.Dervish:
            case eCustomObjectBehaviours.Dangle:
            case eCustomObjectBehaviours.Jiggle:
            case eCustomObjectBehaviours.Wind:
            case eCustomObjectBehaviours.GrowShrink:
            case eCustomObjectBehaviours.RotateCCW:
            case eCustomObjectBehaviours.RotateCW:
            case eCustomObjectBehaviours.Squish:
            case eCustomObjectBehaviours.Twizzle:
            case eCustomObjectBehaviours.Piston:
            case eCustomObjectBehaviours.Orbit:
            case eCustomObjectBehaviours.Planetary:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Overlaps HasSpeedStat only in part: Small, Big, Fountain and the smoke and fire kinds have a
    /// size only, while Dervish, the rotations, SlowFall, Ladder, Conveyor and FaceForwards have a
    /// speed only.
    /// </summary>
    public static bool HasSizeStat(eCustomObjectBehaviours b)
    {
        switch (b)
        {
            case eCustomObjectBehaviours.Wind:
            case eCustomObjectBehaviours.GrowShrink:
            case eCustomObjectBehaviours.Squish:
            case eCustomObjectBehaviours.Planetary:
            case eCustomObjectBehaviours.Twizzle:
            case eCustomObjectBehaviours.Piston:
            case eCustomObjectBehaviours.Orbit:
            case eCustomObjectBehaviours.Jiggle:
            case eCustomObjectBehaviours.Dangle:
            case eCustomObjectBehaviours.Small:
            case eCustomObjectBehaviours.Big:
            case eCustomObjectBehaviours.Fountain:
            case eCustomObjectBehaviours.Smoke:
            case eCustomObjectBehaviours.Fire:
            case eCustomObjectBehaviours.GreenSmoke:
            case eCustomObjectBehaviours.JumpPad:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Counterpart of HasSizeStat for mSpeed; JumpPad and the kinds from Wind to Dangle appear in
    /// both lists.
    /// </summary>
    public static bool HasSpeedStat(eCustomObjectBehaviours b)
    {
        switch (b)
        {
            case eCustomObjectBehaviours.Wind:
            case eCustomObjectBehaviours.GrowShrink:
            case eCustomObjectBehaviours.Squish:
            case eCustomObjectBehaviours.Planetary:
            case eCustomObjectBehaviours.Twizzle:
            case eCustomObjectBehaviours.Piston:
            case eCustomObjectBehaviours.Orbit:
            case eCustomObjectBehaviours.Jiggle:
            case eCustomObjectBehaviours.Dangle:
            case eCustomObjectBehaviours.Dervish:
            case eCustomObjectBehaviours.RotateCCW:
            case eCustomObjectBehaviours.RotateCW:
            case eCustomObjectBehaviours.SlowFall:
            case eCustomObjectBehaviours.Ladder:
            case eCustomObjectBehaviours.Conveyor:
            case eCustomObjectBehaviours.JumpPad:
            case eCustomObjectBehaviours.FaceForwards:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Door and Factory are the only kinds that make CalcBooleans set mbHasEntity.
    /// </summary>
    public static bool HasEntity(eCustomObjectBehaviours b)
    {
        switch (b)
        {
            case eCustomObjectBehaviours.Door:
            case eCustomObjectBehaviours.Factory:
                return true;
        }

        return false;
    }

}



/// <summary>
/// An editable design: a cube grid of mnDim per side plus behaviours, the file-name state used by
/// saving, and cached flags and meshes.
/// </summary>
public class CustomObjectDesign
{
    public int mnDim;
    /// <summary>
    /// Three parallel arrays of mnDim³ entries; one linear index addresses a cube's type, flags and
    /// value in all of them.
    /// </summary>
    public ushort[] maCubes;
    public byte[] maFlags;
    public ushort[] maValues;
    public string mCreatorTag, mName;

    /// <summary>
    /// mBehaviours and mBehaviourDict hold the same instances, one per kind, so a change made
    /// through one is seen through the other; SetBehaviour and DeleteBehaviour re-sort the list by
    /// GetPriorityValue.
    /// </summary>
    public List<CustomObjectBehaviour> mBehaviours;
    public Dictionary<eCustomObjectBehaviours, CustomObjectBehaviour> mBehaviourDict;

    public eCustomObjectUsageState mUsageState;

    public int mId;
    /// <summary>
    /// mFileName is the name the design was last saved or loaded under; mNewFileName, set by
    /// ChangeName, is the pending name that SaveDesign writes to and then clears.
    /// </summary>
    public string mFileName, mNewFileName;

    public bool mbNewDesign, mbNameChanged, mbDirty;
    /// <summary>
    /// This class never assigns mbIsEmpty, and CalcBooleans reads it, so it must be set before that
    /// call.
    /// </summary>
    public bool mbIsEmpty;
    public bool mbHasAnyBehaviour;
    public bool mbHasEntity;
    public bool mbIsStatic;
    public bool mbIsDynamic;
    public bool mbUnifiedTexture;
    /// <summary>
    /// When set, CleanUp calls DropMeshes, which walks mDynamicMeshes, so the array must then be
    /// non-null.
    /// </summary>
    public bool mbHasMesh;
    public bool mbDynamicMeshDirty;
    public Mesh[] mDynamicMeshes;
    public Material[] mDynamicMaterials;
        
    /// <summary>
    /// Allocates dim³ entries per array; for example, dim 4 gives 64 cubes. All cubes start as type
    /// 0 with zero flags and value, and mId -1 marks a design not yet given an id.
    /// </summary>
    public CustomObjectDesign(int dim)
    {
        mId = -1;
        mnDim = dim;
        maCubes = new ushort[mnDim * mnDim * mnDim];
        maFlags = new byte[mnDim * mnDim * mnDim];
        maValues = new ushort[mnDim * mnDim * mnDim];
        mCreatorTag = string.Empty;
        mName = string.Empty;
        mBehaviours = new List<CustomObjectBehaviour>();
        mBehaviourDict = new Dictionary<eCustomObjectBehaviours, CustomObjectBehaviour>();
        mUsageState = eCustomObjectUsageState.Normal;
        mbHasEntity = false;
        mbHasAnyBehaviour = false;

    }

    /// <summary>
    /// Drops the references so the design can be collected and, when mbHasMesh is set, destroys its
    /// Unity meshes; the design cannot be used afterwards.
    /// </summary>
    public void CleanUp()
    {
        mBehaviours = null;
        mBehaviourDict = null;
        maCubes = null;
        maFlags = null;
        if (mbHasMesh)
        {
            DropMeshes();
        }
    }

    /// <summary>
    /// Destroys each non-null Unity mesh in mDynamicMeshes and clears mbHasMesh so CleanUp does not
    /// do it again; mDynamicMeshes must not be null.
    /// </summary>
    public void DropMeshes()
    {
        for (int i = 0; i < mDynamicMeshes.Length; i++)
        {
            Mesh mesh = mDynamicMeshes[i];
            if (mesh != null)
            {
                GameObject.Destroy(mesh);
            }
        }
        mbHasMesh = false;
    }

    /// <summary>
    /// The parameter hides the field, hence this.mName. The name is stored before asking the
    /// manager for a filename, so GetDesignFilename sees the new name; SaveDesign later writes to
    /// mNewFileName.
    /// </summary>
    public void ChangeName(string mName)
    {
        this.mName = mName;
        mNewFileName = CustomObjectManager.instance.GetDesignFilename(this);
        mbNameChanged = true;
    }

    /// <summary>
    /// Updates size and speed in place when the kind already exists, otherwise adds one entry to
    /// both collections. Either way the list is re-sorted, so indices into mBehaviours may change
    /// after each call.
    /// </summary>
    public void SetBehaviour(eCustomObjectBehaviours b, float size, float speed)
    {
        CustomObjectBehaviour cb;
        if (mBehaviourDict.TryGetValue(b, out cb))
        {
            cb.mSize = size;
            cb.mSpeed = speed;
        }
        else
        {
            cb = new CustomObjectBehaviour();
            cb.mBehaviour = b;
            cb.mSize = size;
            cb.mSpeed = speed;
            mBehaviours.Add(cb);
            mBehaviourDict.Add(b, cb);
        }

        mbHasAnyBehaviour = true;
        SortBehaviour();
    }

    /// <summary>
    /// Does nothing for a kind not present. Otherwise it removes the kind from the dictionary and
    /// the first list entry of that kind, clearing mbHasAnyBehaviour once the list is empty.
    /// </summary>
    public void DeleteBehaviour(eCustomObjectBehaviours b)
    {
        if (mBehaviourDict.ContainsKey(b))
        {
            mBehaviourDict.Remove(b);
            for (int i = 0; i < mBehaviours.Count; i++)
            {
                if (mBehaviours[i].mBehaviour == b)
                {
                    mBehaviours.RemoveAt(i);
                    break;
                }
            }

            if (mBehaviours.Count == 0)
            {
                mbHasAnyBehaviour = false;
            }
            SortBehaviour();
        }
    }

    internal void ClearBehaviour()
    {
        mBehaviours.Clear();
        mBehaviourDict.Clear();
    }

    /// <summary>
    /// Replaces this design's behaviours with clones of existingType's, in the same order, and
    /// copies its two behaviour flags; the clones keep later edits from reaching the other design.
    /// Two entries of one kind in the source throw, since Dictionary.Add rejects duplicate keys.
    /// </summary>
    internal void CopyBehaviour(CustomObjectDesign existingType)
    {
        mBehaviours.Clear();
        mBehaviourDict.Clear();

        // i holds the source count and j is the index.
        for (int i = existingType.mBehaviours.Count, j = 0; j < i; j++)
        {
            CustomObjectBehaviour cb = existingType.mBehaviours[j].Clone();
            mBehaviours.Add(cb);
            mBehaviourDict.Add(cb.mBehaviour, cb);
        }

        mbHasAnyBehaviour = existingType.mbHasAnyBehaviour;
        mbHasEntity = existingType.mbHasEntity;
    }

    public bool HasBehaviour(eCustomObjectBehaviours b)
    {
        return mBehaviourDict.ContainsKey(b);
    }

    /// <summary>
    /// Returns null when the kind is absent, since TryGetValue leaves cb at its default.
    /// </summary>
    public CustomObjectBehaviour GetBehaviour(eCustomObjectBehaviours b)
    {
        CustomObjectBehaviour cb = null;
        mBehaviourDict.TryGetValue(b, out cb);
        return cb;
    }

    /// <summary>
    /// List.Sort is not stable, so kinds sharing a priority, such as all the unlisted ones at
    /// 999999, may come out in any order.
    /// </summary>
    internal void SortBehaviour()
    {
        mBehaviours.Sort(new Comparison<CustomObjectBehaviour>(CompareBehaviour));
    }

    /// <summary>
    /// Subtracting priorities gives a negative, zero or positive result, and values no larger than
    /// 999999 cannot overflow. Example: RotateCW (20) against Wind (80) gives -60, so RotateCW
    /// sorts first.
    /// </summary>
    private int CompareBehaviour(CustomObjectBehaviour a, CustomObjectBehaviour b)
    {
        int pa = GetPriorityValue(a.mBehaviour);
        int pb = GetPriorityValue(b.mBehaviour);
        return pa - pb;
    }

    /// <summary>
    /// Lower values sort earlier; every kind not listed shares 999999 and sorts after all listed
    /// ones.
    /// </summary>
    private int GetPriorityValue(eCustomObjectBehaviours b)
    {
        switch (b)
        {
            case eCustomObjectBehaviours.RotateCCW: return 10;
            case eCustomObjectBehaviours.RotateCW: return 20;
            case eCustomObjectBehaviours.RandomiseFacing: return 30;
            case eCustomObjectBehaviours.Small: return 40;
            case eCustomObjectBehaviours.Big: return 50;
            case eCustomObjectBehaviours.Squish: return 60;
            case eCustomObjectBehaviours.GrowShrink: return 70;
            case eCustomObjectBehaviours.Wind: return 80;
            case eCustomObjectBehaviours.Twizzle: return 90;
            case eCustomObjectBehaviours.Jiggle: return 100;
            case eCustomObjectBehaviours.Dangle: return 110;
            case eCustomObjectBehaviours.Dervish: return 120;
            case eCustomObjectBehaviours.Piston: return 130;
            case eCustomObjectBehaviours.Orbit: return 140;
            case eCustomObjectBehaviours.Planetary: return 150;
        }

        return 999999;
    }

    /// <summary>
    /// Coordinates at or past mnDim return 0 rather than throwing, so callers must pass
    /// non-negative values. The index puts y in the slowest place: with mnDim 4, (x 1, y 2, z 3)
    /// gives 2*16 + 3*4 + 1 = 45.
    /// </summary>
    public ushort GetCube(int x, int y, int z)
    {
        if (x >= mnDim) return 0;
        if (y >= mnDim) return 0;
        if (z >= mnDim) return 0;

        return maCubes[(y * mnDim * mnDim) + z * mnDim + x];
    }

    /// <summary>
    /// Same index as GetCube but without range checks, so coordinates outside 0..mnDim-1 throw or
    /// read another cube.
    /// </summary>
    public void GetCubeData(int x, int y, int z, out ushort cubeType, out byte flags, out ushort cubeValue)
    {
        int i = (y * mnDim * mnDim) + z * mnDim + x;
        cubeType = maCubes[i];
        flags = maFlags[i];
        cubeValue = maValues[i];
    }

    public ushort GetCubeRotated(int x, int y, int z, byte rotation)
    {
        return GetCube(x, y, z);
    }

    public void GetCubeDataRotated(int x, int y, int z, byte rotation, out ushort cubeType, out byte flags, out ushort cubeValue)
    {
        GetCubeData(x, y, z, out cubeType, out flags, out cubeValue);
    }

    /// <summary>
    /// Recomputes the cached flags from mBehaviours and mbIsEmpty. A design starts static and
    /// becomes dynamic and not static once one IsDynamic kind is present; an empty design is never
    /// static. Example: Small alone gives static true and dynamic false, while Small plus Jiggle
    /// gives static false and dynamic true. mbHasAnyBehaviour is not touched here.
    /// </summary>
    public void CalcBooleans()
    {
        bool unified = false;
        bool dynamic = false;
        bool Static = true;
        bool entity = false;

        for (int i = 0; i < mBehaviours.Count; i++)
        {
            CustomObjectBehaviour cb = mBehaviours[i];
            if (CustomObjectBehaviour.IsDynamic(cb.mBehaviour))
            {
                dynamic = true;
                Static = false;
            }
            if (cb.mBehaviour == eCustomObjectBehaviours.Unified)
            {
                unified = true;
            }

            if (CustomObjectBehaviour.HasEntity(cb.mBehaviour))
            {
                entity = true;
            }
        }
        if (mbIsEmpty)
        {
            Static = false;
        }

        mbHasEntity = entity;
        mbIsStatic = Static;
        mbIsDynamic = dynamic;
        mbUnifiedTexture = unified;
    }

    /// <summary>
    /// Only a Factory behaviour maps to an entity type; every other design gets eSegmentEntity.Num.
    /// </summary>
    public eSegmentEntity GetEntityType()
    {
        if (HasBehaviour( eCustomObjectBehaviours.Factory))
        {
            return (eSegmentEntity.DoodadFactory);
        }
        return eSegmentEntity.Num;
    }

    /// <summary>
    /// Big multiplies every axis by 1 + size, so size 0.5 gives 1.5. When both kinds are present
    /// both apply, so Big 1 and Small 1 cancel to a scale of 1.
    /// </summary>
    public Vector3 GetScale()
    {
        Vector3 scale = Vector3.one;

        if (HasBehaviour(eCustomObjectBehaviours.Big))
        {
            CustomObjectBehaviour cb = GetBehaviour(eCustomObjectBehaviours.Big);
            scale *= 1.0f + cb.mSize;
        }
        if (HasBehaviour(eCustomObjectBehaviours.Small))
        {
            CustomObjectBehaviour cb = GetBehaviour(eCustomObjectBehaviours.Small);
            // A Small size of 1 halves the scale on each axis, the inverse of Big.
            scale /= 1.0f + cb.mSize;
        }
        

        return (scale);
    }
}


/// <summary>
/// Reads and writes designs and the slot file. Every design passes through one fixed buffer that
/// memStream, memWriter and memReader share, so each save or load overwrites the previous one's
/// bytes and calls must not overlap.
/// </summary>
public class CustomObjectFile
{
    public const int BEHAVIOUR_BLOCK_SIZE = 1024 + 180;
    public const int SLOT_FILE_VERSION = 1;
    public const int CUSTOM_FILE_VERSION = 1;

    public CustomObjectManager manager;

    /// <summary>
    /// The size is fixed because a MemoryStream over a supplied array cannot grow. Serialising more
    /// bytes than this throws, and loading reads no more than this many bytes of a file.
    /// </summary>
    private byte[] serializeBuffer;
    private MemoryStream memStream;
    private BinaryWriter memWriter;
    private BinaryReader memReader;
    
    public string mServerCustomPath;
    public string mCustomLibraryPath;
    public string[] mBuildableSlotFile;
    public string[] mNonBuildableSlotFile;

    public CustomObjectFile(CustomObjectManager manager)
    {
        this.manager = manager;
        serializeBuffer = new byte[4968];
        memStream = new MemoryStream(serializeBuffer);
        memWriter = new BinaryWriter(memStream);
        memReader = new BinaryReader(memStream);
        // One string per slot, null for an unused slot. These lengths must match the counts stored
        // in the slot file or LoadSlotFile throws.
        mBuildableSlotFile = new string[16385];
        mNonBuildableSlotFile = new string[21];
        // Captures the trailing run of digits of a file name, which CheckDesignFilename
        // increments.
        regex = new Regex("(\\d+)$", RegexOptions.CultureInvariant);
    }

    public static string CUSTOM_EXTENSION = ".detailBlock";
    public static string LIBRARY_DIR = "Detail Block Library";
    public static string CUSTOM_DIR = "Detail Blocks";
    public static string SLOT_FILE = "detailBlockSlots.dat";


    /// <summary>
    /// On a server, this requires the world folder to exist already, creates the custom folder
    /// beneath it and stores its path with a trailing separator. With a player, it does the same
    /// for the library folder under Unity's persistent data path. A host that is both gets both
    /// paths, and later saves write to each.
    /// </summary>
    public void CreateDirectories()
    {
        // server path
        if (WorldScript.instance.mbIsServer)
        {
            string worldPath = WorldScript.GetWorldPath();

            if (!Directory.Exists(worldPath))
            {
                throw new Exception("Initialisation order exception: world path not set when trying to read customs");
            }
            string canonicalPath = worldPath + CUSTOM_DIR;
            if (!Directory.Exists(canonicalPath))
            {
                Directory.CreateDirectory(canonicalPath);
                Debug.Log("Disk thread: created path " + canonicalPath);
            }

            mServerCustomPath = canonicalPath + Path.DirectorySeparatorChar;
        }

        // library path
        if (WorldScript.instance.mbHasPlayer)
        {
            string playerPath = Application.persistentDataPath + Path.DirectorySeparatorChar + LIBRARY_DIR;
            if (!Directory.Exists(playerPath))
            {
                Directory.CreateDirectory(playerPath);
                Debug.Log("Disk thread: created path " + playerPath);
            }

            mCustomLibraryPath = playerPath + Path.DirectorySeparatorChar;
        }
    }

    /// <summary>
    /// Slot file layout: int version, then an int count and that many length-prefixed strings for
    /// buildable slots, then the same for non-buildable slots. An empty string marks a free slot
    /// and becomes null here. A missing file is not an error; it only sets the manager's
    /// mbSlotsDirty and leaves the arrays as they are.
    /// </summary>
    public void LoadSlotFile()
    {
        string path = WorldScript.GetWorldPath();
        string filename = path + SLOT_FILE;

        if (!File.Exists(filename))
        {
            manager.mbSlotsDirty = true;
            Debug.Log("No slots file found");
            return;
        }

        FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
        BinaryReader r = new BinaryReader(fs);

        int version = r.ReadInt32();

        if (version != SLOT_FILE_VERSION)
        {
            throw new AssertException("Slot file version mismatch");
        }

        // A count differing from the array length throws. For the second section this happens
        // after the buildable slots have already been stored.
        int bsize = r.ReadInt32();
        if (bsize != mBuildableSlotFile.Length)
        {
            throw new AssertException("count mismatch, derp?");
        }
        int readCount = 0;

        for (int i = 0; i < bsize; i++)
        {
            string s = r.ReadString();
            if (s == string.Empty)
            {
                s = null;
            }
            else
            {
                readCount++;
            }
            mBuildableSlotFile[i] = s;
        }


        int nbsize = r.ReadInt32();
        if (nbsize != mNonBuildableSlotFile.Length)
        {
            throw new AssertException("count mismatch, derp?");
        }

        for (int i = 0; i < nbsize; i++)
        {
            string s = r.ReadString();
            if (s == string.Empty)
            {
                s = null;
            }
            else
            {
                readCount++;
            }
            mNonBuildableSlotFile[i] = s;
        }

        r.Close();
        Debug.Log("Loaded slots file with " + readCount + " used slots");
    }

    /// <summary>
    /// Writes the layout LoadSlotFile reads. FileMode.Create truncates any old file, and nulls
    /// become empty strings, which loading turns back into null.
    /// </summary>
    public void SaveSlotFile()
    {
        string path = WorldScript.GetWorldPath();
        string filename = path + SLOT_FILE;

        FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
        BinaryWriter w = new BinaryWriter(fs);

        w.Write(SLOT_FILE_VERSION);

        w.Write(mBuildableSlotFile.Length);
        for (int i = 0; i < mBuildableSlotFile.Length; i++)
        {
            string s = mBuildableSlotFile[i];
            if (s == null)
            {
                s = string.Empty;
            }
            w.Write(s);
        }

        w.Write(mNonBuildableSlotFile.Length);
        for (int i = 0; i < mNonBuildableSlotFile.Length; i++)
        {
            string s = mNonBuildableSlotFile[i];
            if (s == null)
            {
                s = string.Empty;
            }
            w.Write(s);
        }

        w.Close();


        Debug.Log("Slots file saved");

    }

    /// <summary>
    /// Makes filename unique across the folders this host uses by bumping a trailing number until
    /// no file of that name exists in them. Example: if "Tree 3.detailBlock" exists, the digits 3
    /// are matched and the name becomes "Tree 4.detailBlock", while "Tree.detailBlock" becomes
    /// "Tree 1.detailBlock". The directory part and extension are kept.
    /// </summary>
    public void CheckDesignFilename(ref string filename)
    {
        string pathname = Path.GetDirectoryName(filename);
        string altFilename = Path.GetFileNameWithoutExtension(filename);
        string suffix = Path.GetExtension(filename);

        bool loop = true;
        while (loop)
        {
            loop = false;

            if (WorldScript.instance.mbIsServer)
            {
                string asFilename = mServerCustomPath + filename;
                if (File.Exists(asFilename))
                {
                    loop = true;
                }
            }

            if (WorldScript.instance.mbHasPlayer)
            {
                string asFilename = mCustomLibraryPath + filename;
                if (File.Exists(asFilename))
                {
                    loop = true;
                }
            }

            if (loop)
            {
                Match m = regex.Match(altFilename);
                if (m.Success)
                {
                    string groupN = m.Groups[1].Value;
                    int nextValue = 0;

                    try
                    {
                        // Digits too large for an int make int.Parse throw; the error is logged
                        // and nextValue stays 0.
                        nextValue = int.Parse(groupN) + 1;

                    }
                    catch (System.Exception)
                    {
                        Debug.LogError("Failed to parse file sequence number after matching '" + groupN + "' successfully?");
                    }

                    // LastIndexOf finds the matched digits at the end of the name, so only the
                    // trailing number is replaced.
                    altFilename = altFilename.Substring(0, altFilename.LastIndexOf(groupN)) + nextValue;
                }
                else
                {
                    altFilename = altFilename + " 1";
                }

                filename = Path.Combine(pathname, altFilename + suffix);
            }

            Debug.Log("Filename changed to: " + filename);
        }
    }


    /// <summary>
    /// Works out which name to write to and which old file to remove. With no names at all, a fresh
    /// name comes from the manager; with only a pending name, that name becomes the target. With
    /// both names set and differing, the pending name is the target and the previous file is
    /// deleted after the write. Here oldFilename ends up as the name written, and nextFilename
    /// keeps the name held before the call.
    /// </summary>
    public void SaveDesign(CustomObjectDesign design)
    {
        string oldFilename = design.mFileName;
        bool deleteOld = false;

        if (string.IsNullOrEmpty(design.mNewFileName) && string.IsNullOrEmpty(design.mFileName))
        {
            design.mFileName = manager.GetDesignFilename(design);
            oldFilename = design.mFileName;
        }

        if (!string.IsNullOrEmpty(design.mNewFileName) && string.IsNullOrEmpty(design.mFileName))
        {
            oldFilename = design.mNewFileName;
            design.mNewFileName = null;
        }

        if (!string.IsNullOrEmpty(design.mNewFileName) && !string.IsNullOrEmpty(design.mFileName) && !design.mNewFileName.Equals(design.mFileName))
        {
            oldFilename = design.mNewFileName;
            design.mNewFileName = null;
            deleteOld = true;
        }

        string nextFilename = design.mFileName;

        
        // The target is stored before serialising, so the saved file and the design's current file
        // name agree.
        design.mFileName = oldFilename;

        // Rewinds the shared stream so the buffer holds only this design; memStream.Position
        // afterwards is the byte count written to disk.
        memStream.Seek(0, SeekOrigin.Begin);
        SerialiseDesign(design);

        if (WorldScript.instance.mbIsServer)
        {
            string filename = mServerCustomPath + oldFilename;
            FileStream fs = File.Create(filename);
            fs.Write(serializeBuffer, 0, (int)memStream.Position);
            fs.Close();
            Debug.Log("Design " + filename + " saved");
        }

        if (WorldScript.instance.mbHasPlayer)
        {
            string filename = mCustomLibraryPath + oldFilename;
            FileStream fs = File.Create(filename);
            fs.Write(serializeBuffer, 0, (int)memStream.Position);
            fs.Close();
            Debug.Log("Design " + filename + " saved");
        }

        // Only a rename deletes. It removes the previous name in each folder this host uses, after
        // the new file is written.
        if (deleteOld && !string.IsNullOrEmpty(nextFilename))
        {
            if (WorldScript.instance.mbIsServer)
            {
                string filename = mServerCustomPath + nextFilename;
                File.Delete(filename);
                Debug.Log("Design " + filename + " deleted");
            }

            if (WorldScript.instance.mbHasPlayer)
            {
                string filename = mCustomLibraryPath + nextFilename;
                File.Delete(filename);
                Debug.Log("Design " + filename + " deleted");
            }
        }

        // On a rename or a first save the manager receives the name held before this call, and
        // mbSlotsDirty is set.
        if (deleteOld || design.mbNewDesign)
        {
            manager.StoreFileName(design, nextFilename);
            manager.mbSlotsDirty = true;
        }

        design.mbNewDesign = false;
        Debug.Log("Design " + design.mFileName + " saved");
    }

    /// <summary>
    /// Writes into the shared buffer at the stream's current position. The layout is: int version,
    /// name, creator tag, usage state and dimension; then an int byte length and the cube records;
    /// then an int behaviour count and 12 bytes per behaviour (kind int, speed float, size float).
    /// </summary>
    public void SerialiseDesign(CustomObjectDesign design)
    {
        BinaryWriter w = memWriter;

        w.Write(CUSTOM_FILE_VERSION);
        w.Write(design.mName);
        w.Write(design.mCreatorTag);
        w.Write((int)design.mUsageState);
        

        w.Write(design.mnDim);

        // WRITE CUBE DATA AS 'COMPRESSED' BINARY BLOB
        long blockSizeFalsePosition = w.BaseStream.Position;
        // A zero is written now and overwritten once the record bytes are known, so the reader can
        // tell where cube data ends.
        w.Write(0); // presumptive int for blob size

        // compress cubes
        int dim = design.mnDim;
        // Run-length encoding in linear index order. A lone cube is one 5-byte record (ushort
        // type, byte flags, ushort value); a run is prefixed by ushort.MaxValue and a byte holding
        // its length minus 2. Example: five equal cubes take FFFF, 3 and then one record, 8 bytes
        // instead of 25. Because the marker is ushort.MaxValue, that type cannot be stored.
        int total = dim * dim * dim;
        int sampleCount = 0;
        int x = 0; 
        int y = 0;
        int z = 0;
        int runLength = 0;
        ushort type1, type2, val1, val2;
        byte flag1, flag2;
        int idx;

        idx = 0;
        type1 = design.maCubes[idx];
        flag1 = design.maFlags[idx];
        val1 = design.maValues[idx];

        runLength = 1;
        sampleCount = 1;

        while (sampleCount < total)
        {
            // x, y and z only count cubes visited so that going past dim³ throws; the arrays are
            // read through idx.
            x = (x + 1) % dim;
            if (x == 0)
            {
                y = (y + 1) % dim;
                if (y == 0)
                {
                    z++;
                    if (z >= dim)
                    {
                        throw new AssertException("Writing too many cubes - BUG");
                    }
                }
            }

            idx++;
            type2 = design.maCubes[idx];
            flag2 = design.maFlags[idx];
            val2 = design.maValues[idx];

            // Runs stop at 257, the most a byte of length minus 2 can hold (255 + 2).
            if (type1 == type2 && flag1 == flag2 && val1 == val2 && runLength < 257)
            {
                runLength++;
                sampleCount++;
            }
            else
            {
                // A run of one needs no prefix; the marker and count come before the record they
                // repeat.
                if (runLength > 1)
                {
                    w.Write((ushort)ushort.MaxValue);
                    w.Write((byte)(runLength - 2));
                }

                w.Write(type1);
                w.Write(flag1);
                w.Write(val1);

                if (type1 == ushort.MaxValue)
                {
                    throw new AssertException("cannot save cube type MAX");
                }

                runLength = 1;
                type1 = type2;
                flag1 = flag2;
                val1 = val2;
                sampleCount++;
            }
        }

        // The loop leaves the last run pending, so it is written here in the same way.
        if (runLength > 1)
        {
            w.Write((ushort)ushort.MaxValue);
            w.Write((byte)(runLength - 2));
        }

        w.Write(type1);
        w.Write(flag1);
        w.Write(val1);

        if (type1 == ushort.MaxValue)
        {
            throw new AssertException("cannot save cube type MAX");
        }

        // The counter must equal dim³ here; any other value throws.
        if (sampleCount != total)
        {
            throw new AssertException("compression failed. BUG! (" + sampleCount + " != " + total + ")");
        }

        long preFalsePos = w.BaseStream.Position;
        // Subtracts the 4 bytes of the length field itself, so the value counts only record bytes.
        int length = (int)(preFalsePos - blockSizeFalsePosition - 4); // length of block
        w.BaseStream.Seek(blockSizeFalsePosition, SeekOrigin.Begin);
        w.Write(length);
        w.BaseStream.Seek(preFalsePos, SeekOrigin.Begin);
        


        // WRITE BEHAVIOUR FALSE POSITION
        blockSizeFalsePosition = w.BaseStream.Position;
        // The count is patched in after the loop only when non-zero; with no behaviours, the 0
        // written here is already correct.
        w.Write(0); // presumptive int for entry count

        // WRITE BEHAVIOUR DATA
        int behaviourCount = 0;
        for (int i = 0; i < design.mBehaviours.Count; i++)
        {
            CustomObjectBehaviour cb = design.mBehaviours[i];
            w.Write((int)cb.mBehaviour);
            w.Write(cb.mSpeed);
            w.Write(cb.mSize);
            behaviourCount++;
        }

        // WRITE BEHAVIOUR ENTRY COUNT
        if (behaviourCount > 0)
        {
            preFalsePos = w.BaseStream.Position;
            w.BaseStream.Seek(blockSizeFalsePosition, SeekOrigin.Begin);
            w.Write(behaviourCount);
            w.BaseStream.Seek(preFalsePos, SeekOrigin.Begin);

            Debug.Log("Wrote " + behaviourCount + " behaviours");
        }
    }

    Regex regex;

    /// <summary>
    /// Checks only the server folder.
    /// </summary>
    public bool CheckDesignFile(string filename)
    {
        string dirpath = mServerCustomPath;
        return File.Exists(dirpath + filename);
    }

    /// <summary>
    /// Loads from the server folder; ImportDesign below does the same from the player library
    /// folder.
    /// </summary>
    public CustomObjectDesign LoadDesign(string filename)
    {
        return LoadDesign(mServerCustomPath, filename);
    }

    public CustomObjectDesign ImportDesign(string filename)
    {
        return LoadDesign(mCustomLibraryPath, filename);
    }

    /// <summary>
    /// Reads at most the buffer's length from the file and deserialises it. It then gives the
    /// design a fresh id from the manager and adds it to both of the manager's collections, so each
    /// call registers a new design even for a file already loaded. A zero-byte file throws after
    /// the stream is closed.
    /// </summary>
    public CustomObjectDesign LoadDesign(string dirPath, string filename)
    {
        FileStream fs = File.OpenRead(dirPath + filename);
        int sizeRead = fs.Read(serializeBuffer, 0, serializeBuffer.Length);

        if (sizeRead == 0)
        {
            Debug.LogWarning("Warning, read 0 bytes from " + filename);
            fs.Close();
            throw new AssertException("Empty design file " + filename);
        }
        fs.Close();
        memStream.Seek(0, SeekOrigin.Begin);
        CustomObjectDesign design = DeserialiseDesign();
        design.mId = manager.GetNewDesignID();
        design.mbNewDesign = false;
        design.mFileName = filename;
        design.CalcBooleans();

        manager.mObjectDesignDict.Add(design.mId, design);
        manager.mObjectDesigns.Add(design);

        return design;
    }

    /// <summary>
    /// Reverses SerialiseDesign from the start of the shared buffer; each layout check that fails
    /// throws an AssertException.
    /// </summary>
    private CustomObjectDesign DeserialiseDesign()
    {
        BinaryReader r = memReader;
        int version = r.ReadInt32();
        if (version != CUSTOM_FILE_VERSION)
        {
            throw new AssertException("Custom object file version mismatch!");
        }

        string name = r.ReadString();
        string creator = r.ReadString();
        eCustomObjectUsageState usageState = (eCustomObjectUsageState )r.ReadInt32();
        int dim = r.ReadInt32();

        // each run record holds at most 257 cubes, so the stream bounds how many cubes a design can have
        long maxCubes = r.BaseStream.Length * 257L;
        // BaseStream.Length here is the fixed buffer's length, not the file size. The product is
        // taken in long so a large dim cannot overflow int.
        if (dim <= 0 || (long)dim * dim * dim > maxCubes)
        {
            throw new AssertException("Corrupted file - invalid dimension " + dim);
        }

        CustomObjectDesign modelDesign = new CustomObjectDesign(dim);
        modelDesign.mName = name;
        modelDesign.mCreatorTag = creator;
        modelDesign.mUsageState = usageState;

        // CUBES
        int dataSize = r.ReadInt32();
        long startCubePos = r.BaseStream.Position;
        // The declared cube byte count must fit in what remains of the buffer.
        if (dataSize < 0 || dataSize > r.BaseStream.Length - startCubePos)
        {
            throw new AssertException("Corrupted file - invalid cube data size");
        }
        int x = 0;
        int y = 0;
        int z = 0;
        while ( r.BaseStream.Position < (startCubePos + dataSize))
        {
            ushort cubeType = r.ReadUInt16();
            ushort cubeValue;
            byte flags = r.ReadByte();
            int repeat = 1;

            // A run marker: its byte is the length minus 2 (so 3 means 5 cubes), and a full record
            // follows.
            if (cubeType == ushort.MaxValue)
            {
                repeat = flags + 2;
                cubeType = r.ReadUInt16();
                flags = r.ReadByte();
                cubeValue = r.ReadUInt16();
            }
            else
            {
                cubeValue = r.ReadUInt16();
            }
            
            // Also catches a marker directly followed by another marker.
            if (cubeType == ushort.MaxValue)
            {
                throw new AssertException("Corrupted file - found cube type MAX");
            }

            // Cubes fill in the order SerialiseDesign read them: x fastest, then y, then z, so the
            // index equals a running count. More cubes than dim³ throw.
            for (int i = 0; i < repeat; i++)
            {
                if (z >= dim)
                {
                    throw new AssertException("Corrupted file - too many cubes");
                }
                int cubeIndex = (z * dim * dim) + (y * dim) + x;
                modelDesign.maCubes[cubeIndex] = cubeType;
                modelDesign.maFlags[cubeIndex] = flags;
                modelDesign.maValues[cubeIndex] = cubeValue;

                x = (x + 1) % dim;
                if (x == 0)
                {
                    y = (y + 1) % dim;
                    if (y == 0)
                    {
                        z++;
                    }
                }
            }
        }

        if (r.BaseStream.Position < (startCubePos + dataSize))
        {
            Debug.LogError("Disk: Failed to read all block data from cubedatablock.");
        }

        // BEHAVIOURS
        int entryCount = r.ReadInt32();
        // Behaviours are added in file order without re-sorting, and a kind appearing twice throws
        // from Dictionary.Add.
        for (int i = 0; i < entryCount; i++)
        {
            CustomObjectBehaviour cb = new CustomObjectBehaviour();
            cb.mBehaviour = (eCustomObjectBehaviours)r.ReadInt32();
            cb.mSpeed = r.ReadSingle();
            cb.mSize = r.ReadSingle();
            modelDesign.mBehaviours.Add(cb);
            modelDesign.mBehaviourDict.Add(cb.mBehaviour, cb);
        }

        return modelDesign;
    }

}


/// <summary>
/// Equality covers file name, slot and type; mFileName must not be null, as Equals is called on it.
/// </summary>
public struct CustomObjectLoadOrder
{
    public string mFileName;
    public int mSlot;
    public eCustomObjectLoadOrderType mType;

    public bool Equals (CustomObjectLoadOrder other)
    {
        return mFileName.Equals(other.mFileName) && mSlot == other.mSlot && mType == other.mType;
    }
}
