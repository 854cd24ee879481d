/*
 * Registers dynamic custom objects, grouped by design ID, and game object wrappers, both in lazily
 * created collections. Also removes whatever occupies a given position.
 */
using System.Collections.Generic;

public partial class Segment {

    public void AddDynamicCustomObject(DynamicCustomObject obj) {
        if (mDynamicCustoms == null) {
            mDynamicCustoms = new Dictionary<int, List<DynamicCustomObject>>();
        }

        List<DynamicCustomObject> obs;
        // Objects that share a design ID share one list.
        if (!mDynamicCustoms.TryGetValue(obj.mnDesignId, out obs)) {
            obs = new List<DynamicCustomObject>();
            mDynamicCustoms.Add(obj.mnDesignId, obs);
        }

        obs.Add(obj);
    }

    public void RemoveDynamicCustomObject(int x, int y, int z) {
    }

    public void AddGameObjectWrapper(GameObjectWrapper wrapper) {
        if (mGameObjects == null) {
            mGameObjects = new List<GameObjectWrapper>();
        }

        mGameObjects.Add(wrapper);
    }


    public void RemoveObjectsAt(long x, long y, long z) {
        if (mEntities != null) {
            SegmentEntity entity = SearchEntity(x, y, z);

            // A slot-based entity at the position is deleted and nothing else is touched.
            if (entity != null && EntityManager.IsEntitySlotBased(entity.mType)) {
                UnityEngine.Debug.Log("Removing Entity Type " + entity.mType);
                EntityManager.instance.DeleteEntity(entity);
                return;
            }
        }

        if (mGameObjects != null) {
            for (int i = 0; i < mGameObjects.Count; i++) {
                GameObjectWrapper wrapper = mGameObjects[i];

                // Every wrapper at the position is removed, not just the first.
                if (wrapper.mnX == x && wrapper.mnY == y && wrapper.mnZ == z) {
                    UnityEngine.Debug.Log("Removing game object " + wrapper.mType);
                    mGameObjects.RemoveAt(i);
                    // Steps back so the element that RemoveAt shifted into slot i is still
                    // checked.
                    i--;
                    SpawnableObjectManagerScript.instance.ClearObject(wrapper);
                }
            }
        }
    }
}
