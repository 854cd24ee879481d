/*
 * Asks the archive whether a file named for this segment exists.
 */
using UnityEngine;

public partial class Segment {
    public bool CheckDiskPresence() {
        return mArchive.Exists(DiskArchiver.GetSegmentFileName(this));
    }
}
