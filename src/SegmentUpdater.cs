using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Holds the segments that want per-frame or low-frequency updates. mbIsQueuedForUpdate stops any
/// segment from appearing twice.
/// </summary>
public class SegmentUpdater
{
    public List<Segment> updateList;

    public SegmentUpdater()
    {
        updateList = new List<Segment>();
    }

    public void AddSegment(Segment segment)
    {
        if (segment.mbIsQueuedForUpdate == true)
        {
            return;
        }

        updateList.Add(segment);
        segment.mbIsQueuedForUpdate = true;
        Debug.Log("segment added to updater, " + updateList.Count + " segments in list");
    }

    public void RemoveSegment(Segment segment)
    {
        updateList.Remove(segment);
        segment.mbIsQueuedForUpdate = false;
    }

    /// <summary>
    /// Destroyed segments stay in the list and are skipped. They are removed only through
    /// RemoveSegment.
    /// </summary>
    public void UnityUpdate()
    {
        for (int index = 0; index < updateList.Count; index++)
        {
            Segment segment = updateList[index];

            if (segment.mbDestroyed == true)
            {
                continue;
            }

            if (segment.mbNeedsUnityUpdate == true)
            {
                segment.UnityUpdate();
            }
        }
    }

    public void LowFrequencyUpdate()
    {
        for (int index = 0; index < updateList.Count; index++)
        {
            Segment segment = updateList[index];

            if (segment.mbDestroyed == true)
            {
                continue;
            }

            if (segment.mbNeedsLowFrequencyUpdate == true)
            {
                segment.LowFrequencyUpdate();
            }
        }
    }


    //There are 
    //(1) three states of entity 'permanence':
    //  pre-fetch: exists in segment entities array and not in cube map
    //  entity (when loaded): exists in segment entities, and also cube map (both slot and singleton)
    //  passthity:  none 
    //(2) two types of update required
    //  Update() function, which allows scripted tasks (lots of overhead and garbage creation)
    //  LowFrequencyUpdate() function, which allows requesting entity deletion and fetch on missing accompanying cube type
    //Entities are never Updated when passthity is in effect. There is nothing an entity
    //could sensibly do in passing mode anyway.
    public void FullSegmentEntityCheck()
    {
        UnityEngine.Debug.Log("Doing full segment entity check");

        for (int i = 0; i < WorldScript.instance.maFrustrums.Count; i++)
        {
            WorldFrustrum frustrum = WorldScript.instance.maFrustrums[i];
            if (!frustrum.mbActive || frustrum.mbDoShift)
            {
                continue;
            }

            for (int b = 0; b < frustrum.maSegments.Length; b++)
            {
                Segment segment = frustrum.maSegments[b];

                // Empty segments, unfinished segments, segments without custom blocks, and
                // segments busy on another thread are all left alone.
                if (segment == null ||
                    segment.mbDestroyed ||
                    segment.mbProcessing ||
                    !segment.mbInitialGenerationComplete ||
                    segment.mbIsEmpty ||
                    !segment.mbHasCustoms)
                {
                    continue;
                }

                if (segment.mnMasterFrustrum != frustrum.mnFrustrumID)
                {
                    continue;
                }

                SegmentEntityCheck(segment);
            }
        }
    }

    /// <summary>
    /// This runs in two passes. The first deletes slot entities whose block no longer matches. The
    /// second creates entities for blocks that have none.
    /// </summary>
    void SegmentEntityCheck(Segment segment)
    {
        //sweep through the eSegEnt lists and delete any that shouldn't be there
        //to keep caching functional
        if (segment.mEntities != null)
        {
            for (int b = 0; b < segment.mEntities.Length; b++)
            {
                List<SegmentEntity> entList = segment.mEntities[b];
                if (entList == null)
                {
                    continue;
                }

                for (int d = 0; d < entList.Count; d++)
                {
                    SegmentEntity ent = entList[d];

                    if (ent == null)
                    {
                        continue;
                    }

                    if (ent.mbDelete)
                    {
                        continue;
                    }

                    if (!EntityManager.IsEntitySlotBased(ent.mType))
                    {
                        continue;
                    }

                    // The % leaves a negative remainder for negative world coordinates, so this
                    // index is only in range when the coordinates are not negative.
                    int indX = (int)(ent.mnX % 16);
                    int indY = (int)(ent.mnY % 16);
                    int indZ = (int)(ent.mnZ % 16);
                    ushort cube = segment.GetCubeNoChecking(indX, indY, indZ);

                    if (CubeHelper.IsCustom(cube) == true)
                    {
                        CustomObjectDesign checkDesign = CustomObjectManager.instance.GetDesignFromCube(cube);
                        if (checkDesign == null)
                        {
                            continue;
                        }

                        // A custom block whose design has no entity loses its entity. It then also
                        // fails the type check below, which may delete it a second time.
                        if (checkDesign.mbHasEntity == false)
                        {
                            EntityManager.instance.DeleteEntity(ent);
                        }
                    }

                    if (EntityManager.GetEntityTypeFromBlock(cube) != ent.mType)
                    {
                        EntityManager.instance.DeleteEntity(ent);
                        continue;
                    }
                }
            }
        }

        //then sweep through the entire segment, and add any that aren't
        //there. Requires non-slot-based entities to be separately tracked.

        for (int t = 0; t < 16; t++)
        {
            for (int k = 0; k < 16; k++)
            {
                for (int j = 0; j < 16; j++)
                {
                    // The cube array is laid out y-major: index = y*256 + z*16 + x. Here t is y, k
                    // is z and j is x.
                    int cubeIndex = (t << 8) + (k << 4) + j;
                    ushort cube = segment.maCubes[cubeIndex];

                    if (CubeHelper.HasEntity(cube))
                    {
                        eSegmentEntity sentType = EntityManager.GetEntityTypeFromBlock(cube);

                        // Num means the block maps to no entity type.
                        if (sentType == eSegmentEntity.Num)
                        {
                            continue;
                        }

                        SegmentEntity testFetch = segment.FetchEntity(sentType, segment.baseX + j, segment.baseY + t, segment.baseZ + k);

                        if (testFetch == null)
                        {
                            CubeData data = segment.maCubeData[cubeIndex];
                            // This creates the missing entity from the block's stored flags and
                            // value.
                            EntityManager.instance.CreateSegmentEntityFromCube(segment, segment.baseX + j, segment.baseY + t, segment.baseZ + k, cube, data.meFlags, data.mValue, false, false);
                        }
                    }
                }
            }
        }
    }
}
