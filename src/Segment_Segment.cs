/*
 * Core state of a segment: its base world coordinates, a 16×16×16 store of cube types and cube
 * data, entities bucketed by type, dynamic custom objects, restored game objects, a build-order
 * queue, and many lighting, loading and dirty flags. The state is split across partial files. The
 * constructor sets the coordinates and clears the flags, leaving cube arrays and entity lists to
 * be allocated lazily by other members. CleanUp tears everything down, releasing Unity objects,
 * entities, dynamic objects and the archive reference.
 */
using System.IO.Compression;
using System.Collections.Generic;
using UnityEngine;

public partial class Segment
{
    public const float SAVE_DELAY = 10.0f;

    // components
    public SegmentObjectScript gameObject;
    public List<SegmentObjectScript> childObjects;
    /// <summary>
    /// Frustrum IDs holding this segment; allocated only on the server, so it stays null elsewhere.
    /// </summary>
    public List<int> maFrustrums;
    /// <summary>
    /// ID of the frustrum whose mbChanged flag RequestSave marks.
    /// </summary>
    public int mnMasterFrustrum;
    public ZipArchive mArchive;

    // data
    public long baseX, baseY, baseZ;

    /// <summary>
    /// Cube types indexed y*256 + z*16 + x; allocated together with maCubeData by GetMemoryBlock.
    /// </summary>
    public ushort[] maCubes;
    public CubeData[] maCubeData;
    /// <summary>
    /// One list per entity type, indexed by the type's int value; AddEntity creates 29 slots.
    /// </summary>
    public List<SegmentEntity>[] mEntities;
    public Dictionary<int, List<DynamicCustomObject>> mDynamicCustoms;
    public List<GameObjectWrapper> mGameObjects;
    /// <summary>
    /// Guards maBuildOrders and mnOrderBlockID.
    /// </summary>
    public object mQueueLock;

    public int mnVersion;
    public int mnSaves;
    public float mrTimestampForLastChange;

    public bool mbProcessing;
    public bool mbDirty;
    public bool mbDoPerlin;
    public bool mbInitialGenerationComplete;
    public bool mbIsEmpty;
    public bool mbSunLit;
    public bool mbHasFaces;
    public bool mbSaveRequested;
    public bool mbLoadRequested;
    public bool mbWasLoaded;
    public bool mbDestroyed;
    public bool mbHasGameObject;
    public bool mbHasCustoms;
    public bool mbOrdersQueueing;
    public bool mbNeedsUnityUpdate;
    public bool mbNeedsLowFrequencyUpdate;
    public bool mbNeedsTimePassedUpdate;
    public bool mbIsQueuedForUpdate;

    public RingBuffer<BuildOrder> maBuildOrders;
    public int mnOrderBlockID;

    public int mnLightStatus;
    public int mnLightEdgeStatus;
    public bool mbRedoLight;
    public bool mbRedoSunLight;
    public bool mbEverHadLightingPass;

    public bool mbLightingDirty;
    public bool mbGraphicsDirty;

    public int mnDebugSegmentID;
    /// <summary>
    /// Shared by all segments; each constructor takes the next value, giving increasing IDs that
    /// appear in assertion messages.
    /// </summary>
    private static int debugSegmentCounter = 0;

    public Segment(long x, long y, long z)
    {
        if (WorldScript.instance.mbIsServer)
        {
            maFrustrums = new List<int>(64);
        }
        baseX = x;
        baseY = y;
        baseZ = z;
        mnVersion = 0;
        mnSaves = 0;

        mbDirty = false;
        mbDestroyed = false;
        mbLightingDirty = false;

        mbRedoLight = false;
        mnLightStatus = 0;
        mbSaveRequested = false;
        mbHasFaces = false;
        mbHasGameObject = false;
        mbHasCustoms = false;
        mbIsEmpty = false;
        mbOrdersQueueing = false;
        mbGraphicsDirty = false;

        mEntities = null;

        mQueueLock = new object();

        mnDebugSegmentID = debugSegmentCounter++;
    }

    public void CleanUp()
    {
        mbLoadRequested = false;
        mbDirty = false;
        mbGraphicsDirty = false;
        // Set first, so that from here on GetCube returns 0 and GetCubeData returns a default
        // value.
        mbDestroyed = true;

        // clean up extra game objects
        if (childObjects != null && childObjects.Count > 0)
        {
            for (int i = 0; i < childObjects.Count; i++)
            {
                DestroyMeshAndGameObject(childObjects[i].gameObject);
            }
            childObjects.Clear();
        }

        // clean up [inital] game object
        if (gameObject != null)
        {
            DestroyMeshAndGameObject(gameObject.gameObject);
            gameObject = null;
            mbHasGameObject = false;
        }

        // clean up cubes
        if (maCubes != null)
        {
            maCubes = null;
            maCubeData = null;
        }

        // clean up entities
        if (mEntities != null)
        {
            // 29 matches the entity array length that AddEntity allocates.
            for (int i = 0; i < 29; i++)
            {
                List<SegmentEntity> list = mEntities[i];
                if (list != null && list.Count > 0)
                {
                    for (int j = 0; j < list.Count; j++)
                    {
                        // RemoveEntity leaves null holes rather than shrinking the lists.
                        if (list[j] == null)
                            continue;
                        EntityManager.instance.CleanUpEntity(list[j]);
                    }

                    list.Clear();
                }
            }

            mEntities = null;
        }

        // clean up dynamic objects
        if (mDynamicCustoms != null)
        {
            var keys = mDynamicCustoms.Keys;
            foreach (var custom in keys)
            {
                List<DynamicCustomObject> list = mDynamicCustoms[custom];
                if (list != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        DynamicCustomObject obj = list[i];
                        if (obj.mbHasGameObject)
                        {
                            GameObject.Destroy(obj.mGameObject);
                            obj.mbHasGameObject = false;
                        }

                        // Each object is removed from the dynamic manager after its own
                        // GameObject, if it has one, is destroyed.
                        CustomObjectManager.instance.mDynamicManager.RemoveObject(obj);
                    }
                }
            }

            mDynamicCustoms = null;
        }

        // clean up restored game objects
        if (mGameObjects != null)
        {
            for (int i = 0; i < mGameObjects.Count; i++)
            {
                SpawnableObjectManagerScript.instance.ClearObject(mGameObjects[i]);
            }

            mGameObjects = null;
        }

        // The archive is released last, after all in-memory state is gone.
        mArchive.DropSegment(this);
        mArchive = null;
    }
}
