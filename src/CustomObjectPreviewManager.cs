/*
 * Builds throwaway preview meshes for designs, either from a design id the manager already holds
 * or from a file on disk. GetPreview returns a preview object at once and queues the work. File
 * previews go to a load queue that DiskUpdate drains one at a time, loading the design and moving
 * the preview to the creation queue. UnityUpdate renders at most one queued preview per call and
 * destroys every preview handed to ClearPreview. A preview whose design cannot be found gets id -1
 * and a null file name.
 */
using System;
using Ionic.Zip;
using UnityEngine;

public class CustomObjectPreviewManager
{
   public static CustomObjectPreviewManager instance;

   //Fifo queue of orders to create new transient meshes - transients will be consumed by ui elements
   private ConcurrentQueue<CustomObjectPreview> mCreationQueue;

   private ConcurrentQueue<CustomObjectPreview> mLoadQueue;

   private ConcurrentQueue<CustomObjectPreview> mDeleteQueue;
   
   /// <summary>
   /// Protected, so instances come through Instantiate, which keeps one shared instance.
   /// </summary>
   protected CustomObjectPreviewManager()
   {
      mCreationQueue = new ConcurrentQueue<CustomObjectPreview>();
      mLoadQueue = new ConcurrentQueue<CustomObjectPreview>();
      mDeleteQueue = new ConcurrentQueue<CustomObjectPreview>();
   }

   public static void Instantiate()
   {
      if (instance == null)
      {
         instance = new CustomObjectPreviewManager();
      }
   }

   public CustomObjectPreview GetPreview(int designID)
   {
      CustomObjectDesign design = CustomObjectManager.instance.GetDesign(designID);
      if (design == null)
      {
         return null;
      }

      CustomObjectPreview preview = new CustomObjectPreview();
      preview.mnDesignID = designID;
      preview.mDesign = design;

      // A transient render is queued only for a design without a mesh; otherwise the preview just
      // carries the design.
      if (!design.mbHasMesh)
      {
         mCreationQueue.Enqueue(preview);
      }

      return preview;
   }

   public CustomObjectPreview GetPreview(string filename)
   {
      CustomObjectPreview preview = new CustomObjectPreview();
      // 0 marks the id as unknown; DestroyPreview relies on it to clean up the design loaded for
      // this preview.
      preview.mnDesignID = CustomObjectManager.DESIGN_NOT_LOADED;
      preview.mFilename = filename;

      mLoadQueue.Enqueue(preview);
      // Wakes the disk thread so that DiskUpdate picks up the new load order.
      WorldScript.instance.mDiskThread.KickDiskThread();

      return preview;
   }

   public void ClearPreview(CustomObjectPreview preview)
   {
      mDeleteQueue.Enqueue(preview);
   }

   private void DestroyPreview(CustomObjectPreview preview)
   {

      if (preview.mbHasTransientMesh)
      {
         preview.mbHasTransientMesh = false;
         foreach (Mesh mesh in preview.mTransientMeshes)
         {
            UnityEngine.Object.Destroy(mesh);
         }
         preview.mTransientMeshes = null;
         preview.mTransientMaterials = null;
      }

      // Only designs loaded for the preview itself (id -1 or 0) are cleaned up; a preview built
      // from a managed design id leaves that shared design alone.
      if (preview.mnDesignID == CustomObjectManager.NO_DESIGN || preview.mnDesignID == CustomObjectManager.DESIGN_NOT_LOADED)
      {
         if (preview.mDesign != null)
         {
            preview.mDesign.CleanUp();
            preview.mDesign = null;
         }
      }
   }

   public void UnityUpdate()
   {
      //Create disposable meshes for previewing custom designs
      CustomObjectPreview preview;
      // At most one preview is rendered per call, while the delete queue below is emptied in full.
      if (mCreationQueue.Count > 0)
      {
         if (mCreationQueue.TryDequeue(out preview))
         {
            CreatePreview(preview);
         }
      }

      while (mDeleteQueue.Count > 0)
      {
         if (mDeleteQueue.TryDequeue(out preview))
         {
            DestroyPreview(preview);
            preview.mDesign = null;
         }
         else
         {
            break;
         }
      }
   }

   private void CreatePreview(CustomObjectPreview preview)
   {
      if (preview.mDesign == null)
      {
         preview.mnDesignID = CustomObjectManager.NO_DESIGN;
         preview.mFilename = null;
         return;
      }

      // The arrays are created with one entry each and reused by later renders until ForceRender
      // or DestroyPreview nulls them.
      if (preview.mTransientMeshes == null)
      {
         preview.mTransientMeshes = new Mesh[1];
         preview.mTransientMaterials = new Material[1];
      }

      SegmentMeshCreator.instance.mMeshRenderer.RenderCustomDesign(preview.mDesign, ref preview.mTransientMeshes, ref preview.mTransientMaterials);
      preview.mbHasTransientMesh = true;
   }

   /// <summary>
   /// Destroys the existing transient meshes and nulls the arrays, so CreatePreview allocates fresh
   /// ones and renders again.
   /// </summary>
   public void ForceRender(CustomObjectPreview preview)
   {
      if (preview.mbHasTransientMesh)
      {
         preview.mbHasTransientMesh = false;
         foreach (Mesh mesh in preview.mTransientMeshes)
         {
            UnityEngine.Object.Destroy(mesh);
         }
         preview.mTransientMeshes = null;
         preview.mTransientMaterials = null;
      }
      CreatePreview(preview);
   }
   
   public bool DiskUpdate()
   {
      // Loads at most one preview per call and returns true whenever the queue was non-empty, so
      // the caller can tell that work was pending.
      if (mLoadQueue.Count > 0)
      {
         CustomObjectPreview preview;
         if (mLoadQueue.TryDequeue(out preview))
         {
            LoadPreview(preview);
         }
         return true;
      }
      return false;
   }

   private void LoadPreview(CustomObjectPreview preview)
   {
      preview.mDesign = CustomObjectManager.instance.mFile.LoadDesign(preview.mFilename);
      // A null design marks the preview as failed (-1, no file name) instead of queueing a render.
      if (preview.mDesign != null)
      {
         mCreationQueue.Enqueue(preview);
      }
      else
      {
         preview.mnDesignID = CustomObjectManager.NO_DESIGN;
         preview.mFilename = null;
      }
   }

}
