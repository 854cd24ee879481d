/*
 * Holds the segments that one machine frustrum has loaded, identified by mnFrustrumID. Loads and
 * drops are requested from SegmentManagerThread.instance. AddSegment and RemoveSegment edit
 * mSegments under mArrayLock and keep each segment's own frustrum list in step. RequestMainSegment
 * stores the main coordinates first, so the matching segment is recognised as mMainSegment when it
 * is later added. Losing that segment sets mbRequestRemove.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;

public class MachineFrustrum
{
    public int mnFrustrumID;
    public Segment mMainSegment;
    public List<Segment> mSegments;
    public bool mbRequestRemove;

    /// <summary>
    /// Coordinates recorded by RequestMainSegment; AddSegment compares each new segment's base
    /// position against them.
    /// </summary>
    private long mainX, mainY, mainZ;

    public object mArrayLock;

    public bool mbRequiresLoading;
    public bool mbRequiresGen;

    public bool mbChanged;

    public MachineFrustrum()
    {
        mSegments = new List<Segment>();
        mArrayLock = new object();
    }

    public void SetMainSegment(Segment segment)
    {
        mMainSegment = segment;
    }

    public void RequestMainSegment(long x, long y, long z)
    {
        mainX = x;
        mainY = y;
        mainZ = z;
        RequestSegment(x, y, z);
    }

    public void RequestSegment(long x, long y, long z)
    {
        SegmentManagerThread.instance.RequestSegmentForMachineFrustrum(this, x, y, z);
    }

    public void DropSegment(Segment segment)
    {
        SegmentManagerThread.instance.RequestSegmentDropForMachineFrustrum(this, segment);
    }

    public void AddSegment(Segment segment)
    {
        Monitor.Enter(mArrayLock);
        try
        {
            mSegments.Add(segment);
            // Registers this frustrum on the segment; the first frustrum a segment receives
            // becomes its master.
            segment.AddFrustrum(mnFrustrumID);

            if (segment.baseX == mainX && segment.baseY == mainY && segment.baseZ == mainZ)
            {
                mMainSegment = segment;
            }
        }
        finally
        {
            Monitor.Exit(mArrayLock);
        }
    }

    public void RemoveSegment(Segment segment)
    {
        Monitor.Enter(mArrayLock);
        try
        {
            if (!mSegments.Contains(segment))
            {
                // Removing a segment that was never added is treated as an error, not a no-op.
                throw new AssertException("Segment " + segment.mnDebugSegmentID + " does not exist in machine frustrum " + mnFrustrumID);
            }

            mSegments.Remove(segment);
            segment.ClearFrustrum(mnFrustrumID);
            if (ReferenceEquals(mMainSegment, segment))
            {
                mMainSegment = null;
                // Without its main segment, the frustrum flags itself for removal.
                mbRequestRemove = true;
            }
        }
        finally
        {
            Monitor.Exit(mArrayLock);
        }
    }

    /// <summary>
    /// Linear scan by base coordinates that returns the first match, or null when none matches.
    /// </summary>
    public Segment GetSegment(long x, long y, long z)
    {
        for (int i = 0; i < mSegments.Count; i++)
        {
            Segment segment = mSegments[i];

            if (segment.baseX == x && segment.baseY == y && segment.baseZ == z)
            {
                return segment;
            }
        }

        return null;
    }

}
