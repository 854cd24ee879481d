/*
 * Finds the block at the screen centre by sampling the camera ray in coarse steps until a point
 * lands in a selectable cube. It then walks back toward the camera in finer steps to find the
 * nearest selectable block and the empty or non-selectable cell in front of it. PickBlock stores
 * both as world coordinates, segments and snapped positions, moves the markers and looks up any
 * entity in the block. UnpickBlock clears the selection when nothing is hit, and sX, sY and sZ
 * carry the block's world coordinates from the coarse search into the refinement.
 */
using UnityEngine;

public class PlayerBlockPicker
{
    public LocalPlayerScript player;

    public Segment selectBlockSegment;
    public Vector3 selectBlockPos;
    public long selectBlockX, selectBlockY, selectBlockZ;
    public ushort selectBlockType, selectBlockValue;
    
    public Segment selectFaceSegment;
    public Vector3 selectFacePos;
    public long selectFaceX, selectFaceY, selectFaceZ;
    public int selectFaceDir;

    public SegmentEntity selectedEntity;

    private long sX, sY, sZ;

    /// <summary>
    /// Ray distance covered by the last search; -1 when nothing was hit.
    /// </summary>
    public float CurrentDistance = 0;

    public PlayerBlockPicker(LocalPlayerScript player)
    {
        this.player = player;
    }

    public void BlockPicker()
    {
		
		//If worldfrustrum is shifting, dont let us pick
		if(player.mPlayerFrustrum.mbShifting)
		{
			return;
		}
		
		CurrentDistance = 0;

		Ray ray = player.playerCamera.ScreenPointToRay(new Vector3(Screen.width/2.0f,Screen.height/2.0f,0));

		// Samples span BlockPickerDistance units at 1/BlockPickerResolution spacing; with
		// resolution 10 and distance 8 that is 80 samples 0.1 apart, the last at 7.9.
		int lnNumSamples = (int)((float)player.BlockPickerResolution * (float)player.BlockPickerDistance);
		float lrDelta = 1f/((float)player.BlockPickerResolution);
		float lrDistance = 0;
		
		for (int lnS=0;lnS<lnNumSamples;lnS++)
		{
			lrDistance = lnS * lrDelta;
			Vector3 z = ray.GetPoint(lrDistance);
			// Moves negative coordinates down by one, so -0.3 becomes -1.3 and a later truncation
			// toward zero gives -1 rather than 0.
			if(z.x<0) { z.x--; };
			if(z.y<0) { z.y--; };
			if(z.z<0) { z.z--; };
            
            // Grows by one step per sample, so a hit at sample n leaves (n+1) steps.
            CurrentDistance += lrDelta;

            long segmentX, segmentY, segmentZ;

            player.mPlayerFrustrum.GetCoordsFromUnity(z, out segmentX, out segmentY, out segmentZ);

            Segment segment = player.mPlayerFrustrum.GetSegment(segmentX, segmentY, segmentZ);

            // Only generated, non-empty, live segments are read; points in any other segment are
            // passed over as open.
            if (segment != null &&
                segment.mbInitialGenerationComplete &&
                !segment.mbIsEmpty &&
				!segment.mbDestroyed)
            {
                CubeData lData;
                ushort type;

				// Masking the world coordinates with SEGMENT_WIDTH_MASK gives the cube's index
				// inside its segment.
				segment.GetCubeDataNoChecking((int)(segmentX & ChunkData.SEGMENT_WIDTH_MASK), (int)(segmentY & ChunkData.SEGMENT_WIDTH_MASK), (int)(segmentZ & ChunkData.SEGMENT_WIDTH_MASK),out type, out lData );

				if(type != TerrainDataEntry.INVALID && !CubeHelper.IsCustom(type))
				{
					// A missing table entry is only logged; the search still goes on to the
					// selectability test.
					if(TerrainData.mEntries[type] == null)
					{
						Debug.LogError("Missing terrain entry "+type+" - you might need to delete your world!");
						
					}
				}

                if (CubeHelper.IsCubeSelectable(type))
                {
                    sX = segmentX;
                    sY = segmentY;
                    sZ = segmentZ;
                    RefineSelection(ray, lrDistance, z, segment, type, lData.mValue);
                    return;
                }
            }
        }

        CurrentDistance = -1;

        UnpickBlock();
    }

    void RefineSelection(Ray ray, float distance, Vector3 point, Segment segment, ushort type, ushort val)
    {
        // Refinement steps are a tenth of the coarse step and there are resolution*30 of them, so
        // the backward walk covers at most 3 units, e.g. 300 steps of 0.01 at resolution 10, and
        // stops early at the camera.
        float refinedDelta = (1f / ((float)player.BlockPickerResolution)) * 0.1f; ;
        int numRefineSamples = (int)((float)player.BlockPickerResolution * 3f * 10f);

        for (int i = 0; i < numRefineSamples; i++)
        {
            float d = distance - (i * refinedDelta);

            if (d <= 0)
            {
                break;
            }

            Vector3 p = ray.GetPoint(d);
            if (p.x < 0) { p.x--; }
            if (p.y < 0) { p.y--; }
            if (p.z < 0) { p.z--; }

            long segmentX, segmentY, segmentZ;

            player.mPlayerFrustrum.GetCoordsFromUnity(p, out segmentX, out segmentY, out segmentZ);

            Segment newsegment = player.mPlayerFrustrum.GetSegment(segmentX, segmentY, segmentZ);

            if (newsegment != null && newsegment.mbInitialGenerationComplete && !newsegment.mbDestroyed)
            {
                // An empty segment ends the walk with this sample as the face cell, passed with a
                // fixed face type.
                if (newsegment.mbIsEmpty)
                {
                    PickBlock(segment, type, val, point, sX, sY, sZ, newsegment, 1, p, segmentX, segmentY, segmentZ);
                    return;
                }
                else
                {

                    CubeData lData;
                    ushort newType;

					newsegment.GetCubeDataNoChecking((int)(segmentX & ChunkData.SEGMENT_WIDTH_MASK), (int)(segmentY & ChunkData.SEGMENT_WIDTH_MASK), (int)(segmentZ & ChunkData.SEGMENT_WIDTH_MASK),out newType, out lData );
                    
                    // A selectable cube nearer the camera replaces the candidate block, so the
                    // walk ends on the nearest one in the run.
                    if (CubeHelper.IsCubeSelectable(newType))
                    {
                        segment = newsegment;
                        point = p;
                        type = newType;
                        val = lData.mValue;
                        sX = segmentX;
                        sY = segmentY;
                        sZ = segmentZ;
                    }
                    else
                    {
                        // The first non-selectable cube in front of the block becomes the face
                        // cell.
                        PickBlock(segment, type, val, point, sX, sY, sZ, newsegment, newType, p, segmentX, segmentY, segmentZ);
                        return;
                    }
                }
            }
            else
            {
                // An unloaded, ungenerated or destroyed segment ends the walk, and the block is
                // picked with no face.
                break;
            }
        }

        // Also reached when the walk runs out of steps; a null face segment makes PickBlock skip
        // the face marker.
        PickBlock(segment, type, val, point, sX, sY, sZ, null, 0, Vector3.zero, 0, 0, 0);
    }

    public void PickBlock(Segment blockSegment, ushort blockType, ushort blockValue, Vector3 blockPos, long blockX, long blockY, long blockZ,
                          Segment faceSegment, int faceType, Vector3 facePos, long faceX, long faceY, long faceZ)
    {
        // Truncating toward zero gives whole-block positions because the ray points were already
        // pulled down by one where negative.
        blockPos.x = (int)blockPos.x;
        blockPos.y = (int)blockPos.y;
        blockPos.z = (int)blockPos.z;
        facePos.x = (int)facePos.x;
        facePos.y = (int)facePos.y;
        facePos.z = (int)facePos.z;

        selectBlockSegment = blockSegment;
        selectBlockPos = blockPos;
        selectBlockType = blockType;
        selectBlockValue = blockValue;

        selectFaceSegment = faceSegment;
        selectFacePos = facePos;

        selectBlockX = blockX;
        selectBlockY = blockY;
        selectBlockZ = blockZ;

        selectFaceX = faceX;
        selectFaceY = faceY;
        selectFaceZ = faceZ;

        if (player.selectCube != null)
        {
            player.selectCube.gameObject.SetActive(true);
            player.selectCube.position = blockPos + new Vector3(0.5f, 0.5f, 0.5f);
        }

        if (faceSegment != null)
        {

            Vector3 m = new Vector3(0.5f, 0.5f, 0.5f); 
            Quaternion q = Quaternion.identity;

            // Both positions are whole numbers, so an adjacent face cell differs by exactly one on
            // one axis and passes the 0.5 test; x is tested first, then z, then y. If no test
            // holds, selectFaceDir keeps its earlier value and the marker sits at the cell centre
            // unrotated.
            if (facePos.x > blockPos.x + 0.5)
            {
                selectFaceDir = CubeMesh3.FACE_RIGHT;

                // The 0.05 shift sets the marker just toward the face cell along that axis.
                m = new Vector3(0.55f, 0.5f, 0.5f);
                q = Quaternion.Euler(0f, 0f, 270f);
            }
            else if (facePos.x < blockPos.x - 0.5)
            {
                selectFaceDir = CubeMesh3.FACE_LEFT;

                m = new Vector3(0.45f, 0.5f, 0.5f);
                q = Quaternion.Euler(0f, 0f, 90f);
            }
            else if (facePos.z > blockPos.z + 0.5)
            {
                selectFaceDir = CubeMesh3.FACE_FRONT;

                m = new Vector3(0.5f, 0.5f, 0.55f);
                q = Quaternion.Euler(90f, 0f, 0f);
            }
            else if (facePos.z < blockPos.z - 0.5)
            {
                selectFaceDir = CubeMesh3.FACE_BACK;

                m = new Vector3(0.5f, 0.5f, 0.45f);
                q = Quaternion.Euler(270f, 0f, 0f);
            }
            else if (facePos.y > blockPos.y + 0.5)
            {
                selectFaceDir = CubeMesh3.FACE_BASE;

                m = new Vector3(0.5f, 0.55f, 0.5f);
                q = Quaternion.identity;
            }
            else if (facePos.y < blockPos.y - 0.5)
            {
                selectFaceDir = CubeMesh3.FACE_TOP;

                m = new Vector3(0.5f, 0.45f, 0.5f);
                q = Quaternion.Euler(180f, 0f, 0f);
            }

            if (player.selectFace != null)
            {
                player.selectFace.gameObject.SetActive(true);
                player.selectFace.position = facePos + m;
                player.selectFace.rotation = q;
            }

        }

        selectedEntity = blockSegment.SearchEntity(blockX, blockY, blockZ);
        if (selectedEntity != null && selectedEntity.mbDelete)
        {
            selectedEntity = null;
        }

    }
    
    public void UnpickBlock()
    {
        HUDManager.mPickString = "None";
        
        // Both segments become null; selectFaceDir and the stored coordinates keep their last
        // values.
        selectBlockSegment = null;
        selectFaceSegment = null;

        if (player.selectCube != null)
        {
            player.selectCube.gameObject.SetActive(false);
        }

        if (player.selectFace != null)
        {
            player.selectFace.gameObject.SetActive(false);
        }
    }
}
