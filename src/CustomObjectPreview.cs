/*
 * Holds one preview's design id, file name, loaded design, and transient meshes and materials.
 */
using UnityEngine;

public class CustomObjectPreview
{
   public int mnDesignID;
   public string mFilename;
   
   public CustomObjectDesign mDesign;

   public bool mbHasTransientMesh = false;
   public Mesh[] mTransientMeshes;
   public Material[] mTransientMaterials;
}
