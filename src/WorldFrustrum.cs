/*
 * Keeps a cube of loadDim×loadDim×loadDim terrain segments, each covering 16 world units per axis,
 * around a movable array offset, and maps world and Unity coordinates to segments and cubes. Spawn
 * checks and other callers request a move with PrepShift, which only records a target; a later
 * call to Shift remaps or drops the held segments under mArrayLock. CreateOrFindSegment fills
 * empty slots, first reusing a segment the world already holds and otherwise building a new one.
 * Segments record which frustrums hold them through AddFrustrum and ClearFrustrum.
 */
using System.Threading;
using UnityEngine;

public class WorldFrustrum
{
    /// <summary>
    /// Number of segments along each axis; the array holds its cube.
    /// </summary>
    public int mnLoadDim;
    public int mnLoadDimSquare;
    /// <summary>
    /// Flat segment array indexed y-major as y*mnLoadDimSquare + z*mnLoadDim + x; empty slots are
    /// null.
    /// </summary>
    public Segment[] maSegments;
    /// <summary>
    /// Spare array of the same size that Shift fills and then swaps with maSegments; it is kept all
    /// null between shifts so stale references are not carried over.
    /// </summary>
    private Segment[] shiftSegments;

    public bool mbIsPlayerFrustrum;

    public bool mbSegmentsLoaded;
    public bool mbSegmentsGenerated;

    public bool mbChanged;

    /// <summary>
    /// World position that Unity coordinate zero maps to; only the constructor sets it, so it stays
    /// put while the array offset moves.
    /// </summary>
    public long mOriginX;
    public long mOriginY;
    public long mOriginZ;

    /// <summary>
    /// World coordinate of the lower corner of array slot (0,0,0); Shift changes it.
    /// </summary>
    public long mArrayOffsetX;
    public long mArrayOffsetY;
    public long mArrayOffsetZ;

    /// <summary>
    /// Offsets stored by PrepShift and applied by the next Shift.
    /// </summary>
    private long mTargetOffsetX;
    private long mTargetOffsetY;
    private long mTargetOffsetZ;

    /// <summary>
    /// mbDoShift marks a pending shift request and mbShifting marks a shift in progress;
    /// GetEligibleSpawnSegment returns nothing while either is set.
    /// </summary>
    public bool mbDoShift;
    public bool mbShifting;

    /// <summary>
    /// Guards maSegments and the array offsets during Shift and segment creation.
    /// </summary>
    public object mArrayLock;

    public int mnFrustrumID;
    public bool mbActive;
    public WorldFrustrum(int loadDim, int frustrumID, long startOffsetX, long startOffsetY, long startOffsetZ)
    {
        Debug.Log("Creating world frustrum at X" + startOffsetX +".Y" + startOffsetY + ".Z" + startOffsetZ);
        mbActive = true;
        mnLoadDim = loadDim;
        mnFrustrumID = frustrumID;
        mArrayOffsetX = startOffsetX;
        mArrayOffsetY = startOffsetY;
        mArrayOffsetZ = startOffsetZ;

        mOriginX = startOffsetX;
        mOriginY = startOffsetY;
        mOriginZ = startOffsetZ;

        maSegments = new Segment[mnLoadDim * mnLoadDim * mnLoadDim];
        shiftSegments = new Segment[mnLoadDim * mnLoadDim * mnLoadDim];

        mnLoadDimSquare = mnLoadDim * mnLoadDim;

        mbSegmentsLoaded = false;
        mbSegmentsGenerated = true;

        mbChanged = false;

        mbShifting = false;
        mbDoShift = false;

        mArrayLock = new object();

    }
    public Segment GetSegment( long worldX, long worldY, long worldZ)
    {
        // The world position is made relative to the array corner, then shifted right by 4 so each
        // 16-unit span picks one slot; with offset 32, worldX 70 gives 38 and slot 2.
        int arrayX = (int)(worldX - mArrayOffsetX);
        int arrayY = (int)(worldY - mArrayOffsetY);
        int arrayZ = (int)(worldZ - mArrayOffsetZ);

        // The arithmetic shift floors negative values, so worldX 20 with offset 32 gives -12 and
        // slot -1, which GetSegmentLocal rejects instead of returning slot 0.
        return GetSegmentLocal(arrayX >> 4, arrayY >> 4, arrayZ >> 4);

    }
    public Segment GetSegmentLocal(int x, int y, int z)
    {
        if (x < 0 || x >= mnLoadDim || y < 0 || y >= mnLoadDim || z < 0 || z >= mnLoadDim)
        {
            return null;
        }

        return maSegments[(y * mnLoadDimSquare) + (z * mnLoadDim) + x];

    }
    /// <summary>
    /// Skips the range check, so callers must pass local coordinates in 0..mnLoadDim-1 or the index
    /// may hit the wrong slot or leave the array.
    /// </summary>
    public Segment GetSegmentLocalNoChecking(int x, int y, int z)
    {

        return maSegments[(y * mnLoadDimSquare) + (z * mnLoadDim) + x];
    }


    public ushort GetCube( long x, long y, long z)
    {

        // Returns cube type 0 when the position lies outside the frustrum or the slot is empty.
        Segment mySeg = GetSegment(x, y, z);

        if (mySeg == null)
        {
            return 0;
        }

        int segX =(int) (x % 16);
        int segY = (int)(y % 16);
        int segZ = (int)(z % 16);

        return mySeg.GetCubeNoChecking(segX, segY, segZ);

    }

    public CubeData GetCubeData( long x, long y, long z)
    {

        Segment mySeg = GetSegment(x, y, z);

        if (mySeg == null)
        {
            // Returns a default CubeData when no segment covers the position.
            return new CubeData();
        }

        int segX = (int)(x % 16);
        int segY = (int)(y % 16);
        int segZ = (int)(z % 16);

        return mySeg.GetCubeDataNoChecking(segX, segY, segZ);

    }

    /// <summary>
    /// The Unity position is truncated to whole units and moved from origin-relative to world
    /// space.
    /// </summary>
    public void GetCoordsFromUnity(Vector3 point, out long x, out long y, out long z)
    {
        x = (long)point.x + mOriginX;
        y = (long)point.y + mOriginY;
        z = (long)point.z + mOriginZ;
    }
    public Vector3 GetCoordsToUnity(long x, long y, long z)
    {
        Vector3 point = new Vector3((float)(x - mOriginX), (float)(y - mOriginY), (float)(z - mOriginZ));
        return point;
    }

    public Segment GetEligibleSpawnSegment()
    {

        // No spawn point is reported while a shift is queued or running, because the array
        // contents are about to move.
        if (mbDoShift || mbShifting)
        {
            return null;
        }

        //look for a segment in the middle of the frustrum that has content
        int centerPoint = mnLoadDim >> 1;

        //first check the top is empty

        Segment mTopCheck = GetSegmentLocal(centerPoint, mnLoadDim-1, centerPoint);

        // The segment at the top of the centre column must finish generating before the column is
        // searched; until then the answer is null.
        if(mTopCheck == null || !mTopCheck.mbInitialGenerationComplete)
        {
            return null;
        }

        if (!mTopCheck.mbIsEmpty)
        {
            Debug.Log("Top of frustrum has content, shifting upwards");
            // Raises the array by half the load size; with mnLoadDim 4 the centre is 2 and the
            // offset moves up 32 world units.
            PrepShift(mArrayOffsetX , mArrayOffsetY + centerPoint*16 , mArrayOffsetZ);
            return null;
        }

        // Scans the centre column from just below the top down to the bottom and returns the first
        // generated segment that has content and faces; any ungenerated segment stops the search
        // with null.
        for (int y = mnLoadDim - 2; y >= 0; y--)
        {

            Segment mSeg = GetSegmentLocal(centerPoint, y, centerPoint);

            if (mSeg == null || !mSeg.mbInitialGenerationComplete)
            {
                return null;
            }

            if (!mSeg.mbIsEmpty && mSeg.mbHasFaces)
            {
                Debug.Log("Found eligible segment at " + y + "");
                return mSeg;
            }

        }
        Debug.Log("Frustrum center is empty, shifting downwards");
        // No solid segment was found, so the whole array moves down by its full height; with
        // mnLoadDim 4 that is 64 world units.
        PrepShift(mArrayOffsetX , mArrayOffsetY - mnLoadDim*16, mArrayOffsetZ);

        return null;


    }
    public void Shift()
    {
        mbShifting = true;
        long newOffsetX = mTargetOffsetX;
        long newOffsetY = mTargetOffsetY;
        long newOffsetZ = mTargetOffsetZ;



        // The request flag is cleared before locking, so a PrepShift made during this shift is
        // ignored while mbShifting is set.
        mbDoShift = false;
        Monitor.Enter(mArrayLock);
        try
        {
            //if this shift is more than the current loaded dims than we can just drop segments instead
            long xDiff = (newOffsetX - mArrayOffsetX) / 16;
            long yDiff = (newOffsetY - mArrayOffsetY) / 16;
            long zDiff = (newOffsetZ - mArrayOffsetZ) / 16;

            // Diffs are in segments; if every axis moves less than the load size some segments
            // overlap and are remapped, otherwise all are dropped.
            if (xDiff > -mnLoadDim && xDiff < mnLoadDim && yDiff > -mnLoadDim && yDiff < mnLoadDim && zDiff > -mnLoadDim && zDiff < mnLoadDim)
            {
                //we can shift safely
                //loop over the current segments
                for (int i = 0; i < maSegments.Length; i++)
                {

                    Segment mSeg = maSegments[i];

                    if (mSeg != null)
                    {
                        // Recovers x, z and y from the flat index, matching the y-major layout of
                        // GetSegmentLocal.
                        int oldSegX = i % mnLoadDim;
                        int oldSegZ = (i / mnLoadDim) % mnLoadDim;
                        int oldSegY = i / mnLoadDimSquare;

                        // Moving the offset up by yDiff moves contents down; with mnLoadDim 4 and
                        // yDiff 2, row 3 goes to row 1 and row 0 goes to -2 and is dropped.
                        int newSegX = oldSegX - (int)xDiff;
                        int newSegZ = oldSegZ - (int)zDiff;
                        int newSegY = oldSegY - (int)yDiff;

                        // Segments leaving the array are told this frustrum no longer holds them.
                        if (newSegX < 0 || newSegX >= mnLoadDim || newSegY < 0 || newSegY >= mnLoadDim || newSegZ < 0 || newSegZ >= mnLoadDim)
                        {
                            //fall outside the array
                            mSeg.ClearFrustrum(mnFrustrumID);

                        }
                        else
                        {
                            shiftSegments[(newSegY * mnLoadDimSquare) + (newSegZ * mnLoadDim) + newSegX] = mSeg;

                        }
                    }



                }

                //swap the arrays
                Segment[] temp = shiftSegments;
                // After the swap the old array becomes the spare and is nulled below, keeping the
                // all-null rule for the next shift.
                shiftSegments = maSegments;
                maSegments = temp;

                mArrayOffsetX = newOffsetX;
                mArrayOffsetY = newOffsetY;
                mArrayOffsetZ = newOffsetZ;

                //the new array will need to load some segments, set this flag to true
                mbSegmentsLoaded = false;

                for (int i = 0; i < shiftSegments.Length; i++)
                {
                    shiftSegments[i] = null;
                }


                Debug.Log(string.Format("Frustrum shifted by {0}, {1}, {2}", xDiff, yDiff, zDiff));
                //done!


            }
            else
            {
                //shift completely now
                //just map the segments to null..
                for (int i = 0; i < maSegments.Length; i++)
                {
                    // Nothing overlaps, so every held segment is released and every slot emptied;
                    // shiftSegments stays all null.
                    Segment mSeg = maSegments[i];

                    if (mSeg != null)
                    {
                        mSeg.ClearFrustrum(mnFrustrumID);
                    }

                    maSegments[i] = null;
                }


                mArrayOffsetX = newOffsetX;
                mArrayOffsetY = newOffsetY;
                mArrayOffsetZ = newOffsetZ;
                mbSegmentsLoaded = false;

                return;

            }



        }
        finally
        {
            Monitor.Exit(mArrayLock);

            // Reset in finally so a shift that fails still allows later PrepShift calls.
            mbShifting = false;

        }

    }
    public void PrepShift(long x, long y, long z)
    {
        // Requests made during a running shift are dropped, not queued.
        if (mbShifting)
        {
            return;
        }

        if (mbDoShift)
        {
            mbDoShift = false;
        }

        mTargetOffsetX = x;
        mTargetOffsetY = y;
        mTargetOffsetZ = z;

        mbDoShift = true;

        // On a server the segment manager thread is woken so the shift is handled promptly.
        if (WorldScript.instance.mbIsServer)
        {
            SegmentManagerThread.instance.KickThread();
        }


    }


    public Segment CreateOrFindSegment(int x, int y, int z)
    {
        // Local slot coordinates are turned back into the world position of the segment's corner.
        Monitor.Enter(mArrayLock);
        try
        {
            //convert to world coords
            long worldX = x * 16 + mArrayOffsetX;
            long worldY = y * 16 + mArrayOffsetY;
            long worldZ = z * 16 + mArrayOffsetZ;

            //this should be extremely fast if it is already in another frustrum
            Segment foundSegment = WorldScript.instance.GetSegment(worldX,worldY,worldZ);

            // A segment already held elsewhere is reused and registered for this frustrum rather
            // than built twice.
            if (foundSegment != null)
            {
                Debug.LogError("Found segment in another frustrum? wait what?");
                maSegments[(y * mnLoadDimSquare) + (z * mnLoadDim) + x] = foundSegment;
                foundSegment.AddFrustrum(mnFrustrumID);
                
                return foundSegment;
            }

        }
        finally
        {
            Monitor.Exit(mArrayLock);
        }


        // The lock is released before this call; CreateSegment takes it again on its own.
        return CreateSegment(x, y, z);

    }

    private Segment CreateSegment(int x, int y, int z)
    {
        Monitor.Enter(mArrayLock);
        try
        {
            Segment newSegment = new Segment(((x * 16) + mArrayOffsetX), ((y * 16) + mArrayOffsetY), ((z * 16) + mArrayOffsetZ));

            //set the array ref..
            if (maSegments[(y * mnLoadDimSquare) + (z * mnLoadDim) + x] != null)
            {
                // An occupied slot is left as it is and null is returned; the segment built above
                // is not stored or registered.
                Debug.Log("Error, failed to create segment [" + x + "][" + y + "][" + z + "]");
                return null;
            }


            maSegments[(y * mnLoadDimSquare) + (z * mnLoadDim) + x] = newSegment;

            newSegment.AddFrustrum(mnFrustrumID);

            return newSegment;
        }
        finally
        {
            Monitor.Exit(mArrayLock);
        }
    }


    /// <summary>
    /// Requests a graphics rebuild for each held segment that is generated, not destroyed, has a
    /// game object and has customs.
    /// </summary>
    public void RebuildStaticCustoms()
    {
        //find any segment with static customs and regenerate it
        int rebuilds = 0;
        for (int i = 0; i < maSegments.Length; i++)
        {
            Segment mSeg = maSegments[i];

            if (mSeg != null && mSeg.mbInitialGenerationComplete && !mSeg.mbDestroyed && mSeg.mbHasGameObject && mSeg.mbHasCustoms)
            {
                mSeg.RequestRegenerateGraphics();
                rebuilds++;
            }


        }

        Debug.Log("Rebuilding " + rebuilds + " segment graphics for static customs");

        // The node worker thread is only woken when at least one rebuild was requested.
        if (rebuilds > 0)
        {
            WorldScript.instance.mNodeWorkerThread.KickNodeWorkerThread();
        }

    }


}
