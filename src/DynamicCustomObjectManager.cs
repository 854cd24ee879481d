/*
 * Tracks dynamic custom objects per design id and creates or destroys their GameObjects from
 * queues. AddObjectFromDesign turns a world block position into a block-centred position relative
 * to the player frustum origin. It skips the object if the segment already holds the same design
 * there; otherwise AddObject records the object, queues its GameObject and flags a meshless design
 * for rendering. UnityUpdate empties both queues, and HandleNewMesh attaches a design's first mesh
 * to objects created before that mesh existed. RemoveObject drops a design's mesh once its list is
 * empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class DynamicCustomObjectManager
{
   //Design id to list of custom objects
   public Dictionary<int, List<DynamicCustomObject>> mObjectDic;

   /// <summary>
   /// Objects waiting for a GameObject; AddObject fills it and UnityUpdate empties it.
   /// </summary>
   public Queue<DynamicCustomObject> mCreationQueue;
   /// <summary>
   /// Emptied in UnityUpdate, which destroys each queued object's GameObject.
   /// </summary>
   public Queue<DynamicCustomObject> mDeletionQueue;

   public DynamicCustomObjectManager()
   {
      mObjectDic = new Dictionary<int, List<DynamicCustomObject>>();
      mCreationQueue = new Queue<DynamicCustomObject>();
      mDeletionQueue = new Queue<DynamicCustomObject>();
   }

   public DynamicCustomObject AddObject(int id, Vector3 position, Quaternion rotation, Vector3 scale)
   {
      List<DynamicCustomObject> list;
      // Lists are created on first use, one per design id.
      if (!mObjectDic.TryGetValue(id, out list))
      {
         list = new List<DynamicCustomObject>();
         mObjectDic.Add(id, list);
      }
      DynamicCustomObject obj = new DynamicCustomObject();
      obj.mPosition = position;
      obj.mRotation = rotation;
      obj.mScale = scale;
      obj.mnDesignId = id;
      list.Add(obj);
      //We need to make one in the unity thread at some point
      mCreationQueue.Enqueue(obj);
      //this is crap, the custom maanger should take care of this stuff
      CustomObjectDesign design = CustomObjectManager.instance.GetDesign(id);
      // A design without a mesh is flagged so that the manager's UnityUpdate renders it;
      // HandleNewMesh then fills in objects created before that.
      if (design != null && !design.mbHasMesh)
      {
         design.mbDynamicMeshDirty = true;
      }
      return obj;
   }

   public void RemoveObject(DynamicCustomObject deletionObj)
   {
      List<DynamicCustomObject> list;
      if (!mObjectDic.TryGetValue(deletionObj.mnDesignId, out list))
      {
         return;
      }
      // Matches by reference and removes only the first match.
      for (int i = 0; i < list.Count; i++)
      {
         DynamicCustomObject obj = list[i];
         if (obj == deletionObj)
         {
            list.RemoveAt(i);
            break;
         }
      }
      if (list.Count == 0)
      {
         //Count empty - nuke mesh
         //This is a temp fix tho, we would want to keep one object alive incase the block gets placd again
         CustomObjectManager.instance.DropMesh(deletionObj.mnDesignId);
      }
   }

   /// <summary>
   /// Unity thread: makes the GameObjects of queued objects and destroys those queued for deletion.
   /// </summary>
   public void UnityUpdate()
   {
      while (mCreationQueue.Count > 0)
      {
         CreateGameObject(mCreationQueue.Dequeue());
      }
      while (mDeletionQueue.Count > 0)
      {
         DeleteGameObject(mDeletionQueue.Dequeue());
      }
   }

   private void CreateGameObject(DynamicCustomObject obj)
   {
      // Instantiate uses the stored position and rotation; the scale is set afterwards on the
      // transform.
      obj.mGameObject = (GameObject)GameObject.Instantiate(WorldScript.instance.dynamicCustomPrefab, obj.mPosition, obj.mRotation);
      obj.mGameObject.transform.localScale = obj.mScale;
      obj.mbHasGameObject = true;

      //Load shiet
      CustomObjectDesign design = CustomObjectManager.instance.GetDesign(obj.mnDesignId);
      // If the mesh is not ready, the GameObject starts without it, and HandleNewMesh sets it once
      // the first mesh is rendered.
      if(design != null && design.mbHasMesh)
      {
         MeshFilter filter = obj.mGameObject.GetComponent<MeshFilter>();
         filter.mesh = design.mDynamicMeshes[0];

         MeshRenderer renderer = obj.mGameObject.GetComponent<MeshRenderer>();
         renderer.material = design.mDynamicMaterials[0];
      }

      if (design != null)
      {
         obj.mGameObject.name = "Object: " + design.mName;
      }
      else
      {
         obj.mGameObject.name = "Object: " + "Unknown";
      }

   }

   private void DeleteGameObject(DynamicCustomObject obj)
   {
      if (obj.mGameObject != null)
      {
         GameObject.Destroy(obj.mGameObject);
      }
      obj.mGameObject = null;
      obj.mbHasGameObject = false;
   }

   //Yay, more hax
   public void AddObjectFromDesign(long worldX, long worldY, long worldZ, CustomObjectDesign design, byte flags, Segment segment)
   {
      WorldFrustrum frustrum = WorldScript.instance.mPlayerFrustrum;
      if (frustrum == null)
      {
         throw new AssertException("Tried to add dynamic object on dedicated server!");
      }

      // Positions are relative to the frustum origin, plus 0.5 to reach the block centre: world x
      // 105 with origin x 100 gives 5.5.
      long customX = worldX - frustrum.mOriginX;
      long customY = worldY - frustrum.mOriginY;
      long customZ = worldZ - frustrum.mOriginZ;

      Vector3 customPosition;
      customPosition.x = customX + 0.5f;
      customPosition.y = customY + 0.5f;
      customPosition.z = customZ + 0.5f;

      // Exact Vector3 equality on the computed centre detects a repeat placement of the same
      // design at the same spot in this segment.
      if (GetDynamicCustom(segment, design.mId, customPosition) != null)
      {
         //Already been placed
         return;
      }
      Quaternion customRotation = SegmentCustomRenderer.GetRotationQuaternion(flags);
      Vector3 customScale = design.GetScale();

      DynamicCustomObject customObj = AddObject(design.mId, customPosition, customRotation, customScale);
      segment.AddDynamicCustomObject(customObj);
   }

   //Generates custom objects from a custom design - also update the mesh on all previously existing obects
   public void HandleNewMesh(CustomObjectDesign design)
   {
      List<DynamicCustomObject> customs;
      // Only objects that already have a GameObject are updated; queued ones get the mesh in
      // CreateGameObject.
      if (mObjectDic.TryGetValue(design.mId, out customs) && customs != null)
      {
         for (int i = 0; i < customs.Count; i++)
         {
            DynamicCustomObject obj = customs[i];
            if (obj.mbHasGameObject)
            {
               MeshFilter filter = obj.mGameObject.GetComponent<MeshFilter>();
               filter.mesh = design.mDynamicMeshes[0];

               MeshRenderer renderer = obj.mGameObject.GetComponent<MeshRenderer>();
               renderer.material = design.mDynamicMaterials[0];
            }
         }
      }
   }

   /// <summary>
   /// Returns null when the segment has no dynamic customs, or none of this design at exactly this
   /// position.
   /// </summary>
   private DynamicCustomObject GetDynamicCustom(Segment segment, int id, Vector3 pos)
   {
      if (segment.mDynamicCustoms == null)
      {
         return null;
      }
      List<DynamicCustomObject> customs;
      if (segment.mDynamicCustoms.TryGetValue(id, out customs))
      {
         for(int i = 0; i < customs.Count; i++)
         {
            DynamicCustomObject custom = customs[i];
            if (custom.mPosition == pos)
            {
               return custom;
            }
         }
      }
      return null;
   }
}
