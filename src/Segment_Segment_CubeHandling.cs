/*
 * Allocates and releases a segment's cube storage and its build-order block, and expands an empty
 * segment into real cells. Also keeps the bit flags and dirty markers that drive lighting,
 * graphics and saving. Cube arrays are created and dropped as a pair, and a mismatch raises
 * AssertException. The build-order ring buffer comes from WorldScript's order block manager, under
 * mQueueLock.
 */
using System;
using System.Threading;

public partial class Segment {
    // "make this segment capable of storing block data"
    public bool GetMemoryBlock() {
        if (maCubes == null) {
            if (maCubeData != null) {
                throw new AssertException("maCubes and maCubeData out of sync");
            }
            maCubes = new ushort[16 * 16 * 16];
            maCubeData = new CubeData[16 * 16 * 16];
        }
        // Returns true whether or not allocation was needed.
        return true;
    }

    // "make this segment forget its block data"
    public void DropMemoryBlock() {
        if (maCubes != null) {
            if (maCubeData == null) {
                throw new AssertException("maCubes and maCubeData out of sync");
            }
            maCubes = null;
            maCubeData = null;
        }
    }

    public bool QueueBuildOrder(ref BuildOrder order) {
        Monitor.Enter(mQueueLock);
        try {
            if (maBuildOrders == null) {
                // Monitor is reentrant, so GetOrderBlock can take mQueueLock again on this thread.
                GetOrderBlock();
            }

            return maBuildOrders.EnqueueAndIgnoreOverFlow(order);
        } catch (NullReferenceException) {
            UnityEngine.Debug.LogWarning("Race condition, build order dropped");
            return false;
        } finally {
            Monitor.Exit(mQueueLock);
        }
    }

    public bool GetOrderBlock() {
        Monitor.Enter(mQueueLock);
        try {
            if (maBuildOrders == null) {
                WorldScript.instance.mOrderBlockManager.GetBlock(this, out maBuildOrders, out mnOrderBlockID);
            }

            return maBuildOrders != null;
        } finally {
            Monitor.Exit(mQueueLock);
        }
    }

    public void DropOrderBlock() {
        Monitor.Enter(mQueueLock);
        try {
            if (maBuildOrders != null) {
                // The block goes back to the manager under the ID recorded when it was obtained.
                WorldScript.instance.mOrderBlockManager.ReleaseBlock(this, mnOrderBlockID);
                maBuildOrders = null;
            }
        } finally {
            Monitor.Exit(mQueueLock);
        }
    }

    public void PopulateEmptySegment() {
        if (!mbIsEmpty) {
            throw new AssertException("Trying to populate empty segment that isn't? " + ToString());
        }
        if (!GetMemoryBlock()) {
            throw new AssertException("Ran out of memory blocks!");
        }

        // Sun light starts at 15 for sunlit segments and 0 otherwise; torch light, lava light,
        // flags and value all start at 0.
        byte lLevel = (byte)(mbSunLit ? 15 : 0);
        for (int i = 0; i < maCubes.Length; i++) {
            maCubes[i] = 1;
            CubeData data = new CubeData();
            data.meFlags = 0;
            data.mSunLightLevel = lLevel;
            data.mTorchLightLevel = 0;
            data.mLavaLightLevel = 0;
            data.mValue = 0;
            maCubeData[i] = data;
        }

        // Cleared last, so that GetCube switches from the constant 1 to reading the array.
        mbIsEmpty = false;
    }

    public void RequestRegenLighting() {
        mnLightStatus = 0; // Zero this, just so that the first stage thread doesn't act weird
        mbRedoLight = true;
        mbLightingDirty = true;
    }

    /// <summary>
    /// Unlike the no-argument overload, this clears only the given status bits and leaves
    /// mbRedoLight alone.
    /// </summary>
    public void RequestRegenLighting(int flag) {
        ClearLightStatus(flag);
        mbLightingDirty = true;
    }

    public void RequestRegenerateGraphics() {
        mbGraphicsDirty = true;
        SegmentMeshCreator.instance.mMeshRenderer.KickRenderThread();
    }

    public void RequestSave() {
        mbSaveRequested = true;
        WorldScript.instance.GetFrustrum(mnMasterFrustrum).mbChanged = true;
    }

    public bool IsLightComplete() {
        // 127 has bits 0 through 6 set, so any missing bit means lighting is incomplete.
        return mnLightStatus == 127;
    }

    public bool HasLightStatus(int flag) {
        // True if any bit of flag is set: status 5 with flag 6 gives 4, so the result is true.
        return (mnLightStatus & flag) > 0;
    }

    public void SetLightStatus(int flag) {
        mnLightStatus |= flag;
    }

    public void ClearLightStatus(int flag) {
        mnLightStatus &= ~flag;
    }

    public void SetLightEdge(int flag) {
        mnLightEdgeStatus |= flag;
    }
}
