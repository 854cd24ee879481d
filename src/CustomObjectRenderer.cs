/*
 * Holds the manager passed to its constructor and the AO_FACTOR constant 0.7; PopulateMesh takes a
 * mesh and a design.
 */
using UnityEngine;

public class CustomObjectRenderer
{
   public const float AO_FACTOR = 0.7f;

   private CustomObjectManager mManager;
   private CustomObjectDesign mType;

    public CustomObjectRenderer(CustomObjectManager lManager)
    {
        mManager = lManager;
    }

    public void PopulateMesh(Mesh mesh, CustomObjectDesign design)
    {
    }
}
