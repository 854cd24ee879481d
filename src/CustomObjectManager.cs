/*
 * Tracks custom object designs, maps buildable and non-buildable block slots to design ids, and
 * loads design files from a queue. Init reads the slot file and marks each slot as either not
 * loaded (0) or empty (-1). QueueLoad* calls then push load orders, and DiskUpdate drains them,
 * loading each file once and recording its id in a file-name map so that later orders for the same
 * file reuse it. DiskUpdate also saves dirty designs and rewrites the slot file, which it refuses
 * to do on a client. UnityUpdate re-renders dynamic meshes that are flagged dirty and hands a
 * design's first mesh to the dynamic manager.
 */
using System;
using System.Collections.Generic;
using Ionic.Zip;
using System.Linq;
using UnityEngine;

public class CustomObjectManager
{
   public const int OBJECT_DIM = 8;
   /// <summary>
   /// Cell count of one cube design: 8 × 8 × 8 = 512.
   /// </summary>
   public const int OBJECT_SIZE = OBJECT_DIM * OBJECT_DIM * OBJECT_DIM;
   /// <summary>
   /// Marks a slot with no design, and also a file name whose design file was found missing.
   /// </summary>
   public const int NO_DESIGN = -1;
   /// <summary>
   /// Marks a slot or file that has a design file whose design is not loaded yet; mnNextID starts
   /// at 1, so ids it hands out never equal 0 or -1.
   /// </summary>
   public const int DESIGN_NOT_LOADED = 0;
   /// <summary>
   /// Built once from the platform's invalid file-name characters; ReplaceInvalidDiskChars strips
   /// each of them.
   /// </summary>
   public static string mInvalidCharacters = new string(System.IO.Path.GetInvalidFileNameChars());
   private System.Random mRand;
   /// <summary>
   /// Set by the constructor, so the most recently built manager is the one that other classes
   /// reach.
   /// </summary>
   public static CustomObjectManager instance;
   public WorkshopManager mWorkshopManager;
   /// <summary>
   /// Guards mnNextID in GetNewDesignID so concurrent callers get distinct ids.
   /// </summary>
   public object mIdLock;

   //Next assignable id
   public int mnNextID = 1;
   public CustomObjectParser mParser;
   public CustomObjectFile mFile;
   public DynamicCustomObjectManager mDynamicManager;
   public List<CustomObjectDesign> mObjectDesigns;
   public Dictionary<int, CustomObjectDesign> mObjectDesignDict;
   /// <summary>
   /// Design id for each buildable cube type, at index cube type minus 32512. Cube type 32512 is
   /// index 0, and the 16385 entries reach type 48896. Each entry is -1, 0 or a real id.
   /// </summary>
   public int[] mBuildableSlots; //assumes that buildable slots will start from 32512
   /// <summary>
   /// Design id for each non-buildable slot, indexed by the slot number itself; 255 - 235 + 1 = 21
   /// entries, so slots 0 to 20.
   /// </summary>
   public int[] mNonBuildableSlots;
   //Free slot to assign to new designs
   public ushort mnFreeBuildableSlot = 0;

   /// <summary>
   /// Maps a design file name to its id, or to -1 once the file was found missing; DiskUpdate
   /// checks it to avoid reloading a file.
   /// </summary>
   private Dictionary<string, int> mFileIdDic;

   //FIFO list of load jobs to carry out
   public ConcurrentQueue<CustomObjectLoadOrder> mLoadQueue;
   public Queue<CustomObjectDesign> mGenerateMeshQueue;

   /// <summary>
   /// Set by MarkDesignDirty; DiskUpdate then saves each design whose own flag is set.
   /// </summary>
   public bool mbDirty = false;
   /// <summary>
   /// Set when slot assignments change and the slot file must be rewritten; DiskUpdate acts on it
   /// only on the server.
   /// </summary>
   public bool mbSlotsDirty = false;

   private bool mbInited = false;

   /// <summary>
   /// Builds the sub-managers, fills both slot arrays with -1 and publishes itself as instance;
   /// nothing is read from disk until Init.
   /// </summary>
   public CustomObjectManager()
   {
      mWorkshopManager = new WorkshopManager();

      mDynamicManager = new DynamicCustomObjectManager();
      CustomObjectPreviewManager.Instantiate();

      mRand = new System.Random();
      mFile = new CustomObjectFile(this);
      mObjectDesigns = new List<CustomObjectDesign>();
      mObjectDesignDict = new Dictionary<int, CustomObjectDesign>();

      mFileIdDic = new Dictionary<string, int>();

      mParser = new CustomObjectParser(this);

      mBuildableSlots = new int[16385 /* count of buildable slots */];
      for (int i = 0; i < mBuildableSlots.Length; ++i)
      {
        mBuildableSlots[i] = NO_DESIGN;
      }
      mNonBuildableSlots = new int[255 - 235 + 1];
      for (int i = 0; i < mNonBuildableSlots.Length; ++i)
      {
        mNonBuildableSlots[i] = NO_DESIGN;
      }

      mbDirty = false;
      mbSlotsDirty = false;

      mIdLock = new object();

      mLoadQueue = new ConcurrentQueue<CustomObjectLoadOrder>();
      mGenerateMeshQueue = new Queue<CustomObjectDesign>();

      instance = this;
   }

   /// <summary>
   /// Removes each character of mInvalidCharacters from the name.
   /// </summary>
   public static string ReplaceInvalidDiskChars(string filename)
   {
      // Characters are removed, not replaced: on a platform where ':' and '/' are invalid, "a:b/c"
      // becomes "abc".
      foreach (char c in mInvalidCharacters) filename = filename.Replace(c.ToString(), string.Empty);
      return filename;
   }

   /// <summary>
   /// Must run after construction and before any slot query. It reads the slot file, then
   /// PopulateSlots turns the entries into slot ids and finds the first free buildable slot.
   /// </summary>
   public void Init()
   {
      mFile.CreateDirectories();
      mFile.LoadSlotFile();
      // Cleared right after the read so DiskUpdate does not rewrite the slot file that was just
      // loaded.
      mbSlotsDirty = false;
      PopulateSlots();
   }

   public void CleanUp()
   {
      // Calls CleanUp on every design; the list and the dictionary keep their entries.
      for (int i = 0; i < mObjectDesigns.Count; i++)
      {
         CustomObjectDesign design = mObjectDesigns[i];
         design.CleanUp();
      }
   }

   public void LowFrequencyUpdate()
   {
      mWorkshopManager.LowFrequencyUpdate();
   }

   /// <summary>
   /// Does the disk work in a fixed order: save dirty designs, write slot changes, then drain the
   /// load queue.
   /// </summary>
   public void DiskUpdate()
   {
      //Save designs couuld be done after generating mesh is done but this is fine, just more disk usage
      if (mbDirty)
      {
         SaveDesigns();
      }
      if (mbSlotsDirty)
      {
        // Slot changes are treated as server-only, so a dirty flag on a client raises an exception
        // before anything is written.
        if (!WorldScript.instance.mbIsServer)
        {
            throw new AssertException("Can't save slots file on a client! mbSlotsDirty wrongly set to true!");
        }
        // UpdateSlotsFile copies the in-memory ids into file names first, so SaveSlotFile writes
        // the current assignments.
        UpdateSlotsFile();
        mFile.SaveSlotFile();
        mbSlotsDirty = false;
      }

      if (mLoadQueue.Count > 0)
      {
         // Drains every queued order in one call; a failed TryDequeue ends the loop early.
         while (mLoadQueue.Count > 0)
         {
            CustomObjectLoadOrder loadOrder;
            if (mLoadQueue.TryDequeue(out loadOrder))
            {
               int designID;
               // A file mapped to -1 by an earlier failed load also takes the first branch, so its
               // slot is set to -1 without another disk check, and an import gets a null design
               // from GetDesign.
               bool fileWasAlreadyMapped = mFileIdDic.TryGetValue(loadOrder.mFileName, out designID);
               if (fileWasAlreadyMapped && designID != DESIGN_NOT_LOADED)
               {
                  //The file has already been loaded for us
                  //Just need to update the slots that are using it
                  if (loadOrder.mType == eCustomObjectLoadOrderType.Buildable)
                  {
                     // Buildable orders carry the cube type, so 32512 is subtracted: slot 32514
                     // writes index 2.
                     mBuildableSlots[loadOrder.mSlot - 32512] = designID;
                  }
                  else if (loadOrder.mType == eCustomObjectLoadOrderType.NonBuildable)
                  {
                     // Non-buildable orders index the array directly.
                     mNonBuildableSlots[loadOrder.mSlot] = designID;
                  }
                  else if (loadOrder.mType == eCustomObjectLoadOrderType.Import)
                  {
                     mWorkshopManager.HandleImportDesign(loadOrder.mSlot, GetDesign(designID));
                  }
               }
               else if (!fileWasAlreadyMapped || designID == DESIGN_NOT_LOADED)
               {
                  //The file hasn't been loaded yet
                  if (!mFile.CheckDesignFile(loadOrder.mFileName))
                  {
                     //Hmmm... couldn't find designfile
                     //Remove pointer to designfile
                     FindAndClearSlot(loadOrder.mFileName);
                     //Mark the filename as invalid
                     mFileIdDic[loadOrder.mFileName] = NO_DESIGN;
                     // Import requests still get a reply, with null, so the workshop side learns
                     // that the file is missing.
                     if (loadOrder.mType == eCustomObjectLoadOrderType.Import)
                     {
                        mWorkshopManager.HandleImportDesign(loadOrder.mSlot, null);
                     }
                     Debug.LogWarning("Detail block " + loadOrder.mFileName + " does not exist");
                  }
                  else
                  {
                     CustomObjectDesign design;
                     if (loadOrder.mType == eCustomObjectLoadOrderType.Import)
                     {
                        // Imports go through ImportDesign and slot loads through LoadDesign;
                        // either way the returned design's file name is then mapped to its id.
                        design = mFile.ImportDesign(loadOrder.mFileName);
                     }
                     else
                     {
                        design = mFile.LoadDesign(loadOrder.mFileName);
                     }
                     mFileIdDic.Add(design.mFileName, design.mId);

                     if (loadOrder.mType == eCustomObjectLoadOrderType.Buildable)
                     {
                        mBuildableSlots[loadOrder.mSlot - 32512] = design.mId;
                        // Copies the design's entity flag into CubeHelper for this cube type; only
                        // buildable loads do this.
                        UpdateCubeHelperBooleans(design, (ushort)loadOrder.mSlot);
                        Debug.Log("Loaded custom " + design.mFileName + " into buildable slot " + loadOrder.mSlot);
                     }
                     else if (loadOrder.mType == eCustomObjectLoadOrderType.NonBuildable)
                     {
                        mNonBuildableSlots[loadOrder.mSlot] = design.mId;
                        Debug.Log("Loaded custom " + design.mFileName + " into non buildable slot " + loadOrder.mSlot);
                     }
                     else if (loadOrder.mType == eCustomObjectLoadOrderType.Import)
                     {
                        mWorkshopManager.HandleImportDesign(loadOrder.mSlot, design);
                        Debug.Log("Imported custom " + design.mFileName);
                     }

                  }
               }
            }
            else
            {
               break;
            }
         }

         // Runs only after a call that found orders, once the queue is empty and a local player
         // exists: static customs are rebuilt, the workshop is told, and a full entity check is
         // requested.
         if (WorldScript.instance.mbHasPlayer && mLoadQueue.Count == 0)
         {
            WorldScript.instance.mPlayerFrustrum.RebuildStaticCustoms();
            mWorkshopManager.HandleNewDesignsLoaded();
            GameManager.instance.mbDoFullEntityCheck = true;
         }
      }
   }

   /// <summary>
   /// For each design with mbDynamicMeshDirty, it renders into the design's dynamic mesh and
   /// material arrays. After the loop, the dynamic manager creates and destroys its queued
   /// GameObjects.
   /// </summary>
   public void UnityUpdate()
   {
      for (int i = 0; i < mObjectDesigns.Count; i++)
      {
         CustomObjectDesign design = mObjectDesigns[i];
         if (design == null || !design.mbDynamicMeshDirty)
         {
            continue;
         }
         // Captured before mbHasMesh is set, so HandleNewMesh runs only for a design's first mesh.
         bool firstMesh = !design.mbHasMesh;
         SegmentMeshCreator.instance.RenderCustomDesign(design, ref design.mDynamicMeshes, ref design.mDynamicMaterials);
         design.mbHasMesh = true;
         if (firstMesh)
         {
            mDynamicManager.HandleNewMesh(design);
         }
         design.mbDynamicMeshDirty = false;
         Debug.Log("Updated dynamic mesh for " + design.mName);
      }
      mDynamicManager.UnityUpdate();
   }

   public void DropMesh(int designId)
   {
      // Unknown ids and designs without a mesh are ignored.
      CustomObjectDesign design = GetDesign(designId);
      if (design != null && design.mbHasMesh == true)
      {
         design.DropMeshes();
      }
   }

   public void QueueLoadBuildableSlot(int slot)
   {
      // slot is the cube type (32512 upward); a null file name means an empty slot, so nothing is
      // queued.
      string filename = GetFileNameForBuildableSlot(slot);
      if (filename == null)
      {
         return;
      }
      QueueDesignLoadJob(filename, slot, eCustomObjectLoadOrderType.Buildable);
   }

   public void QueueLoadNonBuildableSlot(int slot)
   {
      string filename = GetFileNameForNonBuildableSlot(slot);
      // An empty non-buildable slot has no file, so nothing is queued for it.
      if (filename == null)
      {
         return;
      }
      QueueDesignLoadJob(filename, slot, eCustomObjectLoadOrderType.NonBuildable);
   }

   /// <summary>
   /// Builds an order and enqueues it unless an equal order is already waiting. The order takes
   /// effect only when DiskUpdate runs.
   /// </summary>
   public void QueueDesignLoadJob(string filename, int slot, eCustomObjectLoadOrderType type)
   {
      CustomObjectLoadOrder loadOrder;
      loadOrder = new CustomObjectLoadOrder();
      loadOrder.mFileName = filename;
      loadOrder.mSlot = slot;
      loadOrder.mType = type;

      //Don't enqueue a load order for the same custom object
      if (mLoadQueue.Count > 0 && mLoadQueue.Contains(loadOrder))
      {
         return;
      }

      mLoadQueue.Enqueue(loadOrder);
      Debug.Log("Queued load job for: " + filename);
   }

   //Dirty hacks
   private void FindAndClearSlot(string filename)
   {
      // Scans every slot of both kinds and clears each match, both file name and id, so a file
      // behind several slots is cleared everywhere; the slot file is then flagged for rewriting.
      for (int i = 0; i < mBuildableSlots.Length; i++)
      {
         if (filename.Equals(mFile.mBuildableSlotFile[i]))
         {
            mFile.mBuildableSlotFile[i] = null;
            mBuildableSlots[i] = NO_DESIGN;
         }
      }
      for (int i = 0; i < mNonBuildableSlots.Length; i++)
      {
         if (filename.Equals(mFile.mNonBuildableSlotFile[i]))
         {
            mFile.mNonBuildableSlotFile[i] = null;
            mNonBuildableSlots[i] = NO_DESIGN;
         }
      }
      mbSlotsDirty = true;
   }

   public CustomObjectDesign GetDesign(int designID)
   {
      CustomObjectDesign design;
      // Returns null for any id that is not stored, so callers must check the result before use.
      if (mObjectDesignDict.TryGetValue(designID, out design))
      {
         return design;
      }
      return null;
   }

   //Returns the id of the design. If the design hasnt been
   public int GetDesignIDFromName(string fileName)
   {
      int designId;
      // A mapped name returns its stored id, which can be -1 for a missing file. An unmapped
      // non-empty name such as "Chair" gives 0, and an empty name gives -1.
      if (mFileIdDic.TryGetValue(fileName, out designId))
      {
         return designId;      
      }
      //If the fileName is there and empty, that menas the block inside it is empty

      return (!string.IsNullOrEmpty(fileName)) ? DESIGN_NOT_LOADED : NO_DESIGN;
   }

   public string GetFileNameForBuildableSlot(int slot)
   {
      // slot must be a cube type from 32512 to 48896; 32512 reads index 0.
      return mFile.mBuildableSlotFile[slot - 32512];
   }

   public string GetFileNameForNonBuildableSlot(int slot)
   {
      return mFile.mNonBuildableSlotFile[slot];
   }

   /// <summary>
   /// Points the design's current file name at its id, adding or overwriting, then drops the
   /// oldName entry so a renamed design leaves no stale mapping.
   /// </summary>
   public void StoreFileName(CustomObjectDesign design, string oldName)
   {
      string fileName = design.mFileName;
      int id;
      if (mFileIdDic.TryGetValue(fileName, out id))
      {
         mFileIdDic[fileName] = design.mId;
      }
      else
      {
         mFileIdDic.Add(fileName, design.mId);
      }

      //replace file name - if this fails then thats fine, we might be calling this from remote before the change is applied locally, 
      //so it will try to remove a none existant key. Its ok, because when we call it in SaveDesign it will remove it there
      //oldName should only ever be used for the first save of a design that has come from remote or a new file.
      if (!string.IsNullOrEmpty(oldName))
      {
         mFileIdDic.Remove(oldName);
      }
   }

   //Fetch the id of the design from the slot.
   public int GetDesignIDFromNonBuildableSlot(int slot)
   {
      return mNonBuildableSlots[slot];
   }
 
   public int GetDesignIDFromCube(ushort cubeType)
   {
      // cubeType must lie in 32512..48896; 32512 reads index 0.
      return mBuildableSlots[cubeType - 32512];
   }

   //fetch the design from the slot.
   public CustomObjectDesign GetDesignFromCube(ushort cubeType)
   {
      return GetDesign(mBuildableSlots[cubeType - 32512]);
   }

   //Returns the first free UNASSIGNED slot in the free range
   //or 0 if it doesn't exist
   public ushort GetFirstFreeSlot()
   {
      // Linear scan for the first -1 entry; slots holding 0 (file known, not loaded) count as
      // taken. If index 3 is the first free one, 32515 is returned. The result 0 means no slot is
      // free.
      for (int i = 0; i < mBuildableSlots.Length; i++)
      {
         if (mBuildableSlots[i] == NO_DESIGN)
         {
            ushort freeSlot = (ushort)(i + 32512);
            return freeSlot;
         }
      }
      return 0;
   }

   private string GenerateRandomName()
   {
      // mRand.Next() is a non-negative int, so names look like "Design 123456".
      return "Design " + mRand.Next();
   }

   public int GetNewDesignID()
   {
      // The lock keeps two callers from getting the same id; the post-increment returns the value
      // before the increment, so the first call yields 1.
      System.Threading.Monitor.Enter(mIdLock);
      try
      {
        return mnNextID++;
      }
      finally
      {
        System.Threading.Monitor.Exit(mIdLock);
      }
   }

   //Creates a dummy design. We dont want to allow the creation of actual designs from the design mode, this method
   //is used as an easy way of setting up a blank mDesign object
   private CustomObjectDesign CreateDummyDesign(int dim)
   {
      // The design gets a random name and a fresh id, is flagged new, and is registered in both
      // the list and the id dictionary so GetDesign finds it.
      CustomObjectDesign design = new CustomObjectDesign(dim);
      design.mName = GenerateRandomName();
      design.mId = GetNewDesignID();
      design.mbNewDesign = true;
      mObjectDesigns.Add(design);
      mObjectDesignDict.Add(design.mId, design);
      return design;
   }

   //Assigns a new design to a buildable slot and generates the dummy design we edit from it
   public int CreateBuildableDesign(ushort lSlotID, int dim)
   {
      // Overwrites whatever id the slot held, then recomputes the cached free slot, since this
      // slot may have been the cached one.
      CustomObjectDesign design = CreateDummyDesign(dim);
      mBuildableSlots[lSlotID - 32512] = design.mId;
      mnFreeBuildableSlot = GetFirstFreeSlot();
      return design.mId;
   }

   public ushort AssignToFreeSlot(int designID)
   {
      // Uses the cached free slot instead of scanning, so mnFreeBuildableSlot must be current. A
      // cached 0 means every buildable slot is taken, and 0 is returned without assigning.
      ushort slot = mnFreeBuildableSlot;
      if (slot == 0)
      {
         Debug.Log("Player ran out of slots?");
         return 0;
      }
      mBuildableSlots[slot - 32512] = designID;
      mnFreeBuildableSlot = GetFirstFreeSlot();
      return slot;
   }

   public int CreateNonBuildableDesign(int lnNonBuildableSlot, int dim)
   {
      // lnNonBuildableSlot indexes the array directly (0..20); the free-slot cache is left alone
      // because it covers buildable slots only.
      CustomObjectDesign design = CreateDummyDesign(dim);
      mNonBuildableSlots[lnNonBuildableSlot] = design.mId;
      return design.mId;
   }

   /// <summary>
   /// Sets the design flag, which SaveDesigns checks, and the manager flag, which DiskUpdate
   /// checks. A dynamic design is also re-rendered on the next UnityUpdate.
   /// </summary>
   public void MarkDesignDirty(CustomObjectDesign design)
   {
      design.mbDirty = true;
      mbDirty = true;
      if (design.mbIsDynamic)
      {
         design.mbDynamicMeshDirty = true;
      }
   }
   
   //Checks if the slot has been assigned a design
   public bool HasDesign(ushort newBlock)
   {
      // Only -1 means empty; a slot holding 0 (not yet loaded) counts as having a design.
      return !(mBuildableSlots[newBlock - 32512] == -1);
   }

   /// <summary>
   /// A design with no name first gets a random one, stored back on the design. Invalid characters
   /// are stripped, the name is cut to 24 characters and the extension is added, and
   /// CheckDesignFilename may then change it through ref. For example, a 30-character name keeps
   /// its first 24 characters.
   /// </summary>
   public string GetDesignFilename(CustomObjectDesign design)
   {
      if (string.IsNullOrEmpty(design.mName))
      {
         design.mName = GenerateRandomName();
      }

      string name = ReplaceInvalidDiskChars(design.mName);

      if (name.Length > 24)
      {
         name = name.Substring(0, 24);
      }

      string filename = name + CustomObjectFile.CUSTOM_EXTENSION;
      mFile.CheckDesignFilename(ref filename);
      return filename;
   }


   /// <summary>
   /// Marks each slot that has a file as 0 (load pending) and every other slot as -1. Actual
   /// loading happens later through the QueueLoad* methods and DiskUpdate.
   /// </summary>
   private void PopulateSlots()
   {
      for (int i = 0; i < mBuildableSlots.Length; i++)
      {
         if (mFile.mBuildableSlotFile[i] != null)
         {
            mBuildableSlots[i] = 0;
         }
         else
         {
            mBuildableSlots[i] = -1;
         }
      }
      for (int i = 0; i < mNonBuildableSlots.Length; i++)
      {
         if (mFile.mNonBuildableSlotFile[i] != null)
         {
            mNonBuildableSlots[i] = 0;
         }
         else
         {
            mNonBuildableSlots[i] = -1;
         }
      }
      mnFreeBuildableSlot = GetFirstFreeSlot();
   }

   /// <summary>
   /// Writes the in-memory ids back into the file-name arrays before the save: -1 clears the name,
   /// and a real id writes its design's current file name.
   /// </summary>
   private void UpdateSlotsFile()
   {
      for (int i = 0; i < mBuildableSlots.Length; i++)
      {
         int lnDesignId = mBuildableSlots[i];
         if (lnDesignId == NO_DESIGN)
         {
            if (mFile.mBuildableSlotFile[i] != null)
            {
               mFile.mBuildableSlotFile[i] = null;
            }
         }
         else if (lnDesignId == DESIGN_NOT_LOADED)
         {
            // A not-loaded slot keeps the file name that was read from disk, since there is no
            // design to take a name from.
            continue;
         }
         else
         {
            CustomObjectDesign design = GetDesign(lnDesignId);
            //If the design doesn't exist for that id then we should refrain from trying to save it
            if (design == null)
            {
               mFile.mBuildableSlotFile[i] = null;
               mBuildableSlots[i] = NO_DESIGN;
            }
            else
            {
               mFile.mBuildableSlotFile[i] = design.mFileName;
            }
         }
      }
      for (int i = 0; i < mNonBuildableSlots.Length; i++)
      {
         int lnDesignId = mNonBuildableSlots[i];
         if (lnDesignId == NO_DESIGN)
         {
            if (mFile.mNonBuildableSlotFile[i] != null)
            {
               mFile.mNonBuildableSlotFile[i] = null;
            }
         }
         else if (lnDesignId == DESIGN_NOT_LOADED)
         {
            continue;
         }
         else
         {
            CustomObjectDesign design = GetDesign(lnDesignId);
            mFile.mNonBuildableSlotFile[i] = design.mFileName;
         }
      }
   }

   public void SaveDesigns()
   {
      // Saves each design whose own flag is set; only the manager-level flag is cleared here.
      for (int i = 0; i < mObjectDesigns.Count; i++)
      {
         CustomObjectDesign design = mObjectDesigns[i];
         if (design.mbDirty)
         {
            mFile.SaveDesign(design);
         }
      }
      mbDirty = false;
   }

   public static void UpdateCubeHelperBooleans(CustomObjectDesign design, ushort mSlotID)
   {
      // 0, which AssignToFreeSlot returns when no slot is free, and 65535 are skipped; any other
      // value indexes CubeHelper.mabHasEntity directly.
      if (mSlotID == 0 || mSlotID == ushort.MaxValue)
      {
         return;
      }
      CubeHelper.mabHasEntity[mSlotID] = design.mbHasEntity;
      Debug.Log("Updated cube helper booleans for slot " + mSlotID);
   }
}
