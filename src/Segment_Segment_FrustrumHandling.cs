public partial class Segment {
    /// <summary>
    /// The first frustrum to arrive becomes master; IDs are not checked for duplicates.
    /// </summary>
    public void AddFrustrum(int frustrumID) {
        if (maFrustrums.Count == 0) {
            mnMasterFrustrum = frustrumID;
        }
        maFrustrums.Add(frustrumID);
    }

    /// <summary>
    /// When no frustrum remains, the segment goes to the disk thread's cleanup queue if it is
    /// processing, dirty or awaiting save, and otherwise to the world cleanup queue. If the master
    /// left and others remain, the first remaining ID takes over as master.
    /// </summary>
    public void ClearFrustrum(int frustrumID) {
        if (!maFrustrums.Remove(frustrumID)) {
            UnityEngine.Debug.Log("Tried to clear frustrum that we're not in!");
        }

        if (maFrustrums.Count == 0) {
            mbLoadRequested = false;
            mbGraphicsDirty = false;
            if (mbProcessing || mbDirty || mbSaveRequested) {
                WorldScript.instance.mDiskThread.mCleanUpQueue.Enqueue(this);
            } else {
                WorldScript.instance.mCleanUpQueue.Enqueue(this);
            }
        } else if (frustrumID == mnMasterFrustrum) {
            // Try assigning another frustrum as master
            mnMasterFrustrum = maFrustrums[0];
        }
    }
}
