using UnityEngine;

/// <summary>
/// One placed instance of a dynamic design; its pose is kept here because the mesh stage has no
/// other way to receive a position.
/// </summary>
public class DynamicCustomObject
{
   //Potentially semi-transient - theres no way to pass through a position to the mesh generation stage apart from here

   //Being phased out for real meh bounds
   public Vector3 mPosition;
   public Vector3 mScale;
   public Quaternion mRotation;

   public int mnDesignId;

   public eCustomObjectLoadOrderType mType;
   public int mnSlot;

   public bool mbHasGameObject = false;
   public GameObject mGameObject;

   public bool mbDelete;

   public DynamicCustomObject()
   {

   }

   public void UnityUpdate()
   {
      Transform transform = mGameObject.transform;
      //Design may not be loaded if it was just purchased
      CustomObjectDesign design = CustomObjectManager.instance.GetDesign(mnDesignId);
      if (design == null || !design.mbHasMesh)
      {
         return;
      }
      for (int i = 0; i < design.mBehaviours.Count; i++)
      {
         CustomObjectBehaviour behav = design.mBehaviours[i];
         // Each behaviour starts from the base rotation and sets the transform, so with more than
         // one behaviour the last one wins.
         Quaternion rotation = mRotation;

         switch(behav.mBehaviour)
         {
            case eCustomObjectBehaviours.RotateCW:
            {
               // 10 degrees per second of game time about the up axis.
               Quaternion angle = Quaternion.AngleAxis(Time.time * 10.0f, Vector3.up);
               // Clockwise multiplies on the right, so it spins about the object's own up axis;
               // counter-clockwise multiplies on the left, so it spins about world up.
               rotation = rotation * angle;
            }
            break;
            case eCustomObjectBehaviours.RotateCCW:
            {
               Quaternion angle = Quaternion.AngleAxis(-Time.time * 10.0f, Vector3.up);
               rotation = angle * rotation;
            }
            break;
         }
         transform.rotation = rotation;
      }
   }
}
