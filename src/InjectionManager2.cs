using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// An injection folder is a list of schematics/copypaste entries all in the same
/// folder at the given path.
/// Injection folders are looked up by name, and are loaded from the custom folder
/// if present, otherwise from the default folder.
/// </summary>
public class InjectionManager2
{
    // list of Injections belonging to a tag
    public Dictionary<string, InjectionFolder> mInjectionList;

    // all injections are loaded as Schematics
    public Dictionary<InjectionData, CopyPasteEntry> mLoadedSchematics;

    // the injections that need to be successfully injected (depending on rules)
    public List<InjectionEntity> maInjectionQueue;

	public InjectionManager2()
	{
		// lets queue it whats up xD
		maInjectionQueue = new List<InjectionEntity>();

        // list of loaded injections
        mInjectionList = new Dictionary<string, InjectionFolder>();

        // a dict of loaded schematics
        mLoadedSchematics = new Dictionary<InjectionData, CopyPasteEntry>();
	}

	// lets add some mystery to this box, by picking some sort of injection to spawn, mystery <--- lol
	public void InjectEntity(Segment segment, long lnWorldX, long lnWorldY, long lnWorldZ, string folderName)
	{
        // look up the folder
        InjectionFolder entryFolder;
        if (mInjectionList.TryGetValue(folderName, out entryFolder) == false)
        {
            UnityEngine.Debug.LogError("foldername " + folderName + " not found");
            return;
        }

        InjectionData entryData;

        // The entry folder chooses at random, unlike the position-based choice in
        // InjectionManager, so the same spot may get a different template.
        int index = entryFolder.GetRandomEntry(out entryData);

        // A null entry means the folder holds no entries, and nothing is injected.
        if (entryData == null)
        {
            UnityEngine.Debug.LogError("could not inject from empty folder " + folderName);
            return;
        }

		InjectionEntity entity = new InjectionEntity(segment, lnWorldX, lnWorldY, lnWorldZ);
		// Only the index is set here. Prepare is expected to resolve mCopyPasteEntry from it,
		// because the next lines read that entry's offsets.
		entity.mnCPEntryIndex = index;
		entity.Prepare();

		// Offsets by the template's X/Z so its reference point lands on the requested position.
		entity.mnX -= entity.mCopyPasteEntry.mnX;
		entity.mnZ -= entity.mCopyPasteEntry.mnZ;

		segment.AddEntity(entity, false);

		// toss it into the queue, inject me babyyyz
		maInjectionQueue.Add(entity);
	}


	// necessary for loadup
	public void RegisterLoadedInjectionEntity(InjectionEntity entity)
	{
		// Queues entities loaded from saves directly, with no template selection.
		maInjectionQueue.Add(entity);
	}

	
    // add a injection folder given a folder name and template available in the biome category
    private void LoadInjectionCategory(BiomeInjectionCategoryEntry categoryEntry, string baseFolder)
	{
        string DEFAULT = "Default" + Path.DirectorySeparatorChar
            + "Injections" + Path.DirectorySeparatorChar
            + baseFolder + Path.DirectorySeparatorChar;

        // Both paths end with a separator, so the folder name can be appended directly.
        string customFolder = Application.persistentDataPath + Path.DirectorySeparatorChar
            + "Injections" + Path.DirectorySeparatorChar
            + baseFolder + Path.DirectorySeparatorChar;

        // Load all injection folders of the given category
        foreach (string injectionFolder in categoryEntry.injections)
        {
            // check if we already have loaded this template
            InjectionFolder entry;
            // Folders are keyed by name alone, so a name already loaded under another base folder
            // is reused rather than loaded again.
            if (mInjectionList.TryGetValue(injectionFolder, out entry))
            {
                continue;
            }

            string lOverrideFullPath = customFolder + injectionFolder;
            // A custom folder wins whenever its directory exists, even if it is empty.
            if (Directory.Exists(lOverrideFullPath))
            {
                // load the Injection entry
                entry = new InjectionFolder(injectionFolder, lOverrideFullPath);
                mInjectionList.Add(injectionFolder, entry);
                continue;
            }

            // normal version?
            string lFullPath = DEFAULT + injectionFolder;
            
            if (Directory.Exists(lFullPath))
            {
                // load the Injection entry from the default folder
                entry = new InjectionFolder(injectionFolder, lFullPath);
                mInjectionList.Add(injectionFolder, entry);
                continue;
            }
            else
            {
                // A folder found in neither place is only logged. Later injections naming it fail
                // the lookup in InjectEntity.
                UnityEngine.Debug.LogError("Injection folder: " + injectionFolder + " not found in "+ baseFolder + "!");
            }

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
                InjectionEntity injectionEntity = maInjectionQueue[i];
				// Entities that fail remain queued and are retried on the next update.
				if (injectionEntity.AttemptInjection())
				{
					// cleanup entity
					EntityManager.instance.DeleteEntity(injectionEntity);

					// Saves again only if the segment was saved after this entity was queued, so
					// the injected result is persisted.
					if (injectionEntity.mnSaveCountAtCreation < injectionEntity.mSegment.mnSaves)
					{
						injectionEntity.mSegment.RequestSave();
					}

					// remove from list
					maInjectionQueue[i] = null;
					// The i-- after removal keeps the loop from skipping the entry that shifts
					// into this slot.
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
				// Exceptions are swallowed per entry, and the queue keeps processing.
				UnityEngine.Debug.Log("BAD ERROR! Injection Queue got altered on another thread during Injection update! Ignored for now - PLEASE FIX:" + e.Message);
			}
		}
	}

	// if we break it, we can wreck it
	public void RemoveEntity(InjectionEntity entity)
	{
		for (int i = 0; i < maInjectionQueue.Count; i++)
		{
			if (maInjectionQueue[i] == entity)
			{
				// Only the first matching entry is removed.
				maInjectionQueue.RemoveAt(i);
				return;
			}
		}
	}

}
