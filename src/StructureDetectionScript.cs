/*
 * Reacts to placed blocks: when a workshop-type block goes down, it looks at the same height for
 * another workshop block on an exact diagonal up to seven cells away. It turns the pair into a
 * square walled room whose side is the diagonal distance plus one, with its corner at the lower X
 * and Z of the pair. The first pair that does not overlap an existing workshop is used. After the
 * floor, walls and interior are carved, EntityManager is asked to create the workshop there.
 */
using System;
using UnityEngine;

//automatically watch for sets of blocks being built

public class StructureDetectionScript {
  public static StructureDetectionScript instance;

  const ushort CUBE_TYPE_WORKSHOP = 32511;

  public StructureDetectionScript() {
    instance = this;
  }

  public void VoxelBuilt(WorldFrustrum frustrum, Vector3 lPos, ushort lType) {
    // Converts frustum-local coordinates to world coordinates by adding the frustum origin; the
    // long casts truncate fractions toward zero.
    long lnX = frustrum.mOriginX + (long)lPos.x;
    long lnY = frustrum.mOriginY + (long)lPos.y;
    long lnZ = frustrum.mOriginZ + (long)lPos.z;
    VoxelBuilt(frustrum, lnX, lnY, lnZ, lType);
  }

  public void VoxelBuilt(WorldFrustrum frustrum, long x, long y, long z, ushort lType) {
    // detect workshop build
    if (lType == CUBE_TYPE_WORKSHOP)
      CheckForWorkshopBuild(frustrum, x, y, z);
  }


  void CheckForWorkshopBuild(WorldFrustrum frustrum, long lnX, long lnY, long lnZ) {
    ushort lOtherType;

    // a workshoppy build must have another one diagonal
    // not on the same axis. so in one dimension it is a big
    // jump and in the other, it is 1.

    for (int i=-7;i<8;i++) {
      for (int j=-7;j<8;j++) {
        if (i==0&&j==0) continue;
        // Only cells with |i| equal to |j| pass, 28 cells over the four diagonals, so the size
        // runs from 2 to 8.
        if (Math.Abs(i)!=Math.Abs(j)) continue;

        long lnX2 = i+lnX;
        long lnZ2 = j+lnZ;

        lOtherType = frustrum.GetCube(lnX2, lnY, lnZ2);
        if (lOtherType == CUBE_TYPE_WORKSHOP) {
          // size = distance diagonally + 1.
          int lnSize = Math.Abs(i)+1;
          if (lnSize>8) {
            // this is impossible
            throw new Exception("impossible workshop created: size "+lnSize);
          }
          Debug.Log("Creating workshop of size "+lnSize);
          // The achievement is reported before the overlap test, so it is reported for a pair even
          // when that pair is then skipped.
          Achievements.instance.BuiltWorkShop(lnSize);

          // Example: a block at X 10, Z 10 paired with one at i -3, j 3, which is X 7, Z 13, gives
          // size 4 and corner X 7, Z 10. The floor then covers X 7 to 10 and Z 10 to 13, one level
          // below.
          long lnMinX = lnX;
          long lnMinZ = lnZ;
          if (lnX2<lnMinX) lnMinX = lnX2;
          if (lnZ2<lnMinZ) lnMinZ = lnZ2;

          // check collisions are ok.
          if (CustomObjectManager.instance.mWorkshopManager.CheckOverlap(lnMinX, lnY, lnMinZ, lnSize)) {
            // skip this
            continue;
          }

          const ushort lkAir = 1;
          const ushort lkFloor = 22;
          const ushort lkWall = 22;
          const int weepholeSize = 2;
          const ushort lkDoorway = 11;

          // Clear out some space.
          WorldScript.instance.Build(lnX, lnY, lnZ, lkAir, (ushort)0);
          WorldScript.instance.Build(lnX2, lnY, lnZ2, lkAir, (ushort)0);
          for (int ii = 0; ii < lnSize; ii++) {
            for (int jj = 0; jj < lnSize; jj++) {
              long x = lnMinX + ii;
              long z = lnMinZ + jj;

              WorldScript.instance.Build(x, lnY-1, z, lkFloor, (ushort)0);
            }
          }
          // walls
          long cornerWallX1 = lnMinX-1;
          for (int jj = 0; jj < lnSize; jj++) {
            long z = lnMinZ + jj;
            for (int level = 0; level < lnSize; level ++) {
              if (jj > 0 && jj < lnSize-1 && level < weepholeSize) {
                WorldScript.instance.Build(cornerWallX1, lnY + level, z, lkAir, (ushort)0);
                WorldScript.instance.Build(cornerWallX1 + lnSize+1, lnY + level, z, lkAir, (ushort)0);
              }
              else {
                WorldScript.instance.Build(cornerWallX1, lnY + level, z, lkWall, (ushort)0);
                WorldScript.instance.Build(cornerWallX1 + lnSize+1, lnY + level, z, lkWall, (ushort)0); // size+1, because x,y = 0,0 
              }
            }
          }
          // Along Z, the low side (Z 9 in the example) is built from the doorway type and the high
          // side (Z 14) from the wall type, with the same openings. Neither loop builds the four
          // outer corner columns.
          long cornerWallZ1 = lnMinZ-1;
          for (int ii = 0; ii < lnSize; ii++) {
            long x = lnMinX + ii;
            long cornerWallZ2 = cornerWallZ1;
            for (int level = 0; level < lnSize; level ++) {
              if (ii > 0 && ii < lnSize-1 && level < weepholeSize) {
                WorldScript.instance.Build(x, lnY + level, cornerWallZ1 + lnSize+1, lkAir, (ushort)0);
                WorldScript.instance.Build(x, lnY + level, cornerWallZ2, lkAir, (ushort)0);
              }
              else {
                WorldScript.instance.Build(x, lnY + level, cornerWallZ1 + lnSize+1, lkWall, (ushort)0);
                WorldScript.instance.Build(x, lnY + level, cornerWallZ2, lkDoorway, (ushort)0);
              }
            }
          }
          // clear the interior
          for (int ii = 0; ii < lnSize; ii++) {
            for (int jj = 0; jj < lnSize; jj++) {
              for (int level = 0; level < lnSize; level ++) {
                WorldScript.instance.Build(lnMinX + ii, lnY + level, lnMinZ + jj, lkAir, (ushort)0);
              }
            }
          }

          // place the creator and all the workbenches.
          EntityManager.instance.CreateWorkshop(frustrum, lnMinX, lnY, lnMinZ, lnSize, 4);
          // Stops after the first workshop is created; pairs that overlapped let the search
          // continue.
          return;
        }
      }
    }
  }


}
