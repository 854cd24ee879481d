using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

public class InjectionManager
{
    public InjectionList[] maInjectionTemplates;
    public List<InjectionEntity> maInjectionQueue;

    public InjectionManager()
    {
        // lets queue it whats up xD
        maInjectionQueue = new List<InjectionEntity>();

        // there is 6 different types of injections
        maInjectionTemplates = new InjectionList[6];

        // first spawn initialisation
        for (int i = 0; i < 6; i++)
        {
            // load each injection type in 1 by 1, with some sweet house cleaning
            maInjectionTemplates[i] = new InjectionList();
            maInjectionTemplates[i].meType = (eInjectionType)i;
        }

        LoadDefaultInjections();
    }

    // lets add some mystery to this box, by picking some sort of injection to spawn, mystery <--- lol
    public void InjectEntity(Segment segment, long lnWorldX, long lnWorldY, long lnWorldZ, float lrDensity)
    {
        // tree by default
        eInjectionType leInjectionType = eInjectionType.eTree;

        // In survival mode only trees are injected, whatever the density.
        if (WorldScript.meGameMode == eGameMode.eSurvival)
            leInjectionType = eInjectionType.eTree;
        else
        {

            // Thresholds are checked in ascending order, so each band is [previous, this). Density
            // 0.96 gives eArchWay. A density above 1.0 matches no band and keeps the eTree
            // default.
            if (lrDensity < 0.925f)
                leInjectionType = eInjectionType.eTree;
            else
                if (lrDensity < 0.95f)
                    leInjectionType = eInjectionType.eHouse;
                else
                    if (lrDensity < 0.965f)
                        leInjectionType = eInjectionType.eArchWay;
                    else
                        if (lrDensity < 0.985f)
                            leInjectionType = eInjectionType.eSciFi;
                        else
                            if (lrDensity <= 1.0f)
                                leInjectionType = eInjectionType.eTallTower;

        }
        // Trees come from WorldData.eTreeLevel.eFew up; at eNone only the other structures are injected.
        if (leInjectionType == eInjectionType.eTree && WorldData.meTreeLevel <= WorldData.eTreeLevel.eNone)
            return;
        InjectEntity(segment, lnWorldX, lnWorldY, lnWorldZ, leInjectionType);
    }

    // lets add some mystery to this box, by picking some sort of injection to spawn, mystery <--- lol
    public void InjectEntity(Segment segment, long lnWorldX, long lnWorldY, long lnWorldZ, eInjectionType leType)
    {
        InjectionEntity entity = new InjectionEntity(segment, lnWorldX, lnWorldY, lnWorldZ);

        // Each coordinate is reduced mod 65536 before summing, so the int sum stays within about
        // ±196605 and cannot overflow. For example, (70000, 10, 5) gives 4464 + 10 + 5 = 4479.
        int value = (int)(lnWorldX % (long)65536) + (int)(lnWorldY % (long)65536) + (int)(lnWorldZ % (long)65536);

        int nnCount = maInjectionTemplates[(int)leType].maEntities.Count;

        // An empty template list would make the modulo below divide by zero, so the placement is
        // dropped instead.
        if (nnCount == 0)
        {
            UnityEngine.Debug.LogError("Error, 0 entities in type " + leType.ToString() );
            return;
        }

        // Picks the template deterministically from position, so the same coordinates always give
        // the same template. If a coordinate is negative its % result is negative, the sum can be
        // negative, so the remainder is wrapped back into the list's range.
        int index = ((value % nnCount) + nnCount) % nnCount;

        entity.mInjectionType = leType;
        entity.mnCPEntryIndex = index;
        entity.mCopyPasteEntry = maInjectionTemplates[(int)leType].maEntities[index];

        entity.Prepare();

        // Shifts the placement by the template's own X/Z, which Prepare has presumably left valid,
        // so the template's reference point lands on the requested world position.
        entity.mnX -= entity.mCopyPasteEntry.mnX;
        entity.mnZ -= entity.mCopyPasteEntry.mnZ;

        segment.AddEntity(entity, false);

        // toss it into the queue, inject me babyyyz
        maInjectionQueue.Add(entity);
    }

    // give it the type of injection, the index of the palette
    public CopyPasteEntry GetCopyPasteEntry(eInjectionType type, int index)
    {
        // log error
        if ((int)type >= maInjectionTemplates.Length)
        {
            UnityEngine.Debug.Log("Copy Paste load fail, type does not exist!");
            return null;
        }

        // find list of injectable objects for the type
        List<CopyPasteEntry> list = maInjectionTemplates[(int)type].maEntities;

        // you broke it forever
        if (list == null || list.Count == 0)
        {
            return null;
        }

        // wrap the index around the list
        if (index >= list.Count)
            index %= list.Count;

        // get your pallet
        return list[index];
    }

    // necessarry for loadup
    public void RegisterLoadedInjectionEntity(InjectionEntity entity)
    {
        // Re-queues entities restored from a save without choosing or preparing a template again.
        maInjectionQueue.Add(entity);
    }

    // LET'S ADD SOME CRAZYNESS
    private void LoadDefaultInjections()
    {
        // where the injections are
        string FolderBuilder = "Default/Injections/";
        string customFolder = UnityEngine.Application.persistentDataPath + "/Injections/";

        if (!Directory.Exists(customFolder))
        {
            // Creates the override root so players have somewhere to drop custom templates.
            Directory.CreateDirectory(customFolder);
        }

        // Load all original types
        for (int i = 1; i < 6; i++)
        {
            // get type name
            string lTypeName = ((eInjectionType)i).ToString();
            // Drops the first character of the enum name ("eTree" becomes "Tree") to get the
            // folder name.
            lTypeName = lTypeName.Remove(0, 1);

            // set list
            string lOverrideFullPath = customFolder + lTypeName;
            DirectoryInfo ldDir = new DirectoryInfo(lOverrideFullPath);
            FileInfo[] laFiles = new FileInfo[0];

            // Override files are used only if that folder exists and holds at least one file. An
            // empty override folder falls through to the bundled templates.
            if (Directory.Exists(lOverrideFullPath))
                laFiles = ldDir.GetFiles("*" + CopyPasteManager.COPY_PASTE_EXT);

            // check if we have any files
            if (laFiles.Length > 0)
            {
                // overrides!
                UnityEngine.Debug.Log("Overriding Injections with customs from [" + lOverrideFullPath + "]");

                // load um
                LoadCopyPasteFolder(i, lOverrideFullPath, laFiles);
                // Overrides replace the bundled set for this type; they are never merged with it.
                continue;
            }
            UnityEngine.Debug.Log("Found no Injection Overrides at [" + lOverrideFullPath + "]");

            // normal version?
            string lFullPath = FolderBuilder + lTypeName;
            ldDir = new DirectoryInfo(lFullPath);

            // grab copy paste files from path
            laFiles = ldDir.GetFiles("*" + CopyPasteManager.COPY_PASTE_EXT);

            // didnt sniff nuttin?
            if (laFiles.Length == 0)
                UnityEngine.Debug.LogError("MISSING INJECTION TYPE" + lTypeName);

            LoadCopyPasteFolder(i, lFullPath, laFiles);
        }
    }

    // function for loading injections
    private void LoadCopyPasteFolder(int i, string lFullPath, FileInfo[] laFiles)
    {
        // cycle passed in number of files, strip extension and add to list
        for (int m = 0; m < laFiles.Length; m++)
        {
            // create new copypasteentry
            CopyPasteEntry lNewEntry = new CopyPasteEntry();

            lNewEntry.mName = laFiles[m].Name;
            int lnIndex = lNewEntry.mName.Length;
            // Strips the extension from the file name, so "Hut" + COPY_PASTE_EXT becomes "Hut".
            // This relies on the GetFiles filter guaranteeing the suffix is present.
            lNewEntry.mName = lNewEntry.mName.Substring(0, lnIndex - CopyPasteManager.COPY_PASTE_EXT.Length);

            // load contents
            lNewEntry.Load(lFullPath);

            // add it to injectionlist
            maInjectionTemplates[i].maEntities.Add(lNewEntry);
        }
    }

    // inject me if you can
    public void LowFrequencyUpdate()
    {
        // get counts
        HUDManager.mnInjectionsQueued = maInjectionQueue.Count;

        // goodbye little injection, goodbye my somewhat purposeless life
        for (int i = 0; i < maInjectionQueue.Count; i++)
        {
            // inject
            try
            {
                // Failed attempts stay queued and are retried on every later update until they
                // succeed.
                if (maInjectionQueue[i].AttemptInjection())
                {
                    // cleanup entity
                    InjectionEntity entity = maInjectionQueue[i];
                    EntityManager.instance.DeleteEntity(entity);

                    // Requests a save only if the segment has been saved since this entity was
                    // created, so the placed blocks reach disk.
                    if (entity.mnSaveCountAtCreation < entity.mSegment.mnSaves)
                    {
                        entity.mSegment.RequestSave();
                    }

                    // remove from list
                    maInjectionQueue[i] = null;
                    // After removal, the i-- below makes the loop revisit the same slot, which now
                    // holds the next entity.
                    maInjectionQueue.RemoveAt(i);

                    // backtrack
                    i--;

                    // success
                    HUDManager.mnInjectionsPerformed++;
                }
                else
                    HUDManager.mnInjectionsFailed++;
            }
            catch (Exception e)
            {
                // Any exception is logged and the loop carries on, so one bad entry does not stop
                // the rest of the queue.
                UnityEngine.Debug.Log("BAD ERROR! Injection Queue got altered on another thread during Injection update! Ignored for now - PLEASE FIX:" + e.Message);
            }
        }
    }

    // if we break it, we can wreck it
    public void RemoveEntity(InjectionEntity entity)
    {
        for (int i = 0; i < maInjectionQueue.Count; i++)
        {
            // Removes only the first match; a duplicate entry would stay queued.
            if (maInjectionQueue[i] == entity)
            {
                maInjectionQueue.RemoveAt(i);
                return;
            }
        }
    }

}
