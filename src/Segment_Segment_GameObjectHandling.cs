/*
 * Manages the Unity objects that draw a segment: one main object plus child objects, each tagged
 * with a renderer layer type. GetChildObject hands out the index-th object of a layer and creates
 * objects as needed. ResetObjectUsage clears inUse on all of them, and DropUnusedObjects destroys
 * any that are still unused. Whatever marks objects in use between those two calls therefore
 * decides which survive.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class Segment {
    public void CreateGameObject() {
        WorldFrustrum frustrum = WorldScript.instance.mPlayerFrustrum;
        if (frustrum == null) {
            throw new System.Exception("Tried creating game object on dedicated server!");
        }
        // Positioned relative to the player frustrum's origin, so a segment at origin + (32, 0, 0)
        // sits at (32, 0, 0).
        long x = baseX - frustrum.mOriginX;
        long y = baseY - frustrum.mOriginY;
        long z = baseZ - frustrum.mOriginZ;

        var position = new Vector3(x, y, z);
        GameObject newGameObject = Object.Instantiate(WorldScript.SegmentPrefab, position, Quaternion.identity) as GameObject;
        // Parenting and naming happen only in the Windows editor.
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            newGameObject.transform.parent = WorldScript.instance.transform;
            newGameObject.name = string.Format("Segment [{0},{1},{2}]", x, y, z);
        }
        gameObject = newGameObject.GetComponent<SegmentObjectScript>();
        HUDManager.mnNodesInstantiated++;
        mbHasGameObject = true;
    }

    public void DropGameObject() {
        if (gameObject != null) {
            DestroyMeshAndGameObject(gameObject.gameObject);
            gameObject = null;
            mbHasGameObject = false;
        }
    }

    public void ResetObjectUsage() {
        if (gameObject != null) {
            gameObject.inUse = false;
        }
        if (childObjects != null) {
            foreach (SegmentObjectScript child in childObjects) {
                child.inUse = false;
            }
        }
    }

    public void DropUnusedObjects() {
        if (childObjects != null) {
            // Walks backwards so that RemoveAt does not shift entries not yet visited.
            for (int i = childObjects.Count - 1; i >= 0; i--) {
                SegmentObjectScript child = childObjects[i];
                if (!child.inUse) {
                    DestroyMeshAndGameObject(child.gameObject);
                    childObjects.RemoveAt(i);
                }
            }
        }
        if (gameObject != null && !gameObject.inUse) {
            DestroyMeshAndGameObject(gameObject.gameObject);
            gameObject = null;
            mbHasGameObject = false;
        }
    }
    private void DestroyMeshAndGameObject(GameObject obj) {
        var filt = obj.GetComponent<MeshFilter>();
        if (filt != null) {
            // Destroying a GameObject does not free a Mesh it references, so the mesh is destroyed
            // separately.
            var mesh = filt.mesh;
            if (mesh != null) {
                GameObject.Destroy(mesh);
            }
        }
        Object.Destroy(obj);
    }

    public SegmentObjectScript GetChildObject(SegmentRendererLayerType layerType, int index) {
        int childNo = 0;

        // try to get main game object
        if (index == 0) // the first one should always try to go in the main game object
        {
            // Index 0 takes the main object when it is missing or free, creating it if missing.
            if (gameObject == null || !gameObject.inUse) {
                if (gameObject == null) {
                    CreateGameObject();
                }
                gameObject.layerType = layerType;
                return gameObject;
            }
        }

        // get a child object
        if (gameObject.layerType == layerType) {
            childNo++;
        }
        SegmentObjectScript thisChild = null;
        if (childObjects != null) {
            foreach (SegmentObjectScript child in childObjects) {
                if (child.layerType == layerType) {
                    if (childNo == index) {
                        thisChild = child;
                        break;
                    }

                    childNo++;
                }
            }
        }
        if (thisChild == null) {
            // No existing object sits at that index, so a new child is made and appended.
            thisChild = CreateChildObject(layerType);
        }

        return thisChild;
    }

    private SegmentObjectScript CreateChildObject(SegmentRendererLayerType layerType) {
        if (childObjects == null) {
            childObjects = new List<SegmentObjectScript>();
        }

        // Requires the main object to exist; the child is placed at its position.
        GameObject newChildObject = Object.Instantiate(WorldScript.SegmentPrefab, gameObject.transform.position, Quaternion.identity) as GameObject;
        newChildObject.transform.position = gameObject.transform.position;
        SegmentObjectScript child = newChildObject.GetComponent<SegmentObjectScript>();
        child.layerType = layerType;
        childObjects.Add(child);
        HUDManager.mnChildrenInstantiated++;

        return child;
    }
}
