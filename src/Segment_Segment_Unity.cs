/*
 * Forwards per-frame and low-frequency updates from the segment to its entities. Both methods walk
 * all 29 type lists and skip null holes and entities marked for deletion. They call an entity's
 * update only when that entity's own flag asks for it.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class Segment {
    public void UnityUpdate() {
        // Push entity unity updates
        if (mEntities != null) {
            // Per-entity flags decide the calls; the segment-level flags set by AddEntity are not
            // consulted here.
            for (int i = 0; i < 29; i++) {
                List<SegmentEntity> list = mEntities[i];
                if (list != null && list.Count > 0) {
                    for (int j = 0; j < list.Count; j++) {
                        SegmentEntity entity = list[j];
                        if (entity == null || entity.mbDelete) {
                            continue;
                        }
                        if (entity.mbNeedsUnityUpdate) {
                            entity.UnityUpdate();
                        }
                    }
                }
            }
        }
    }

    public void LowFrequencyUpdate() {
        // Push entity low frequency updates
        if (mEntities != null) {
            // Same walk as UnityUpdate, but checks mbNeedsLowFrequencyUpdate.
            for (int i = 0; i < 29; i++) {
                List<SegmentEntity> list = mEntities[i];
                if (list != null && list.Count > 0) {
                    for (int j = 0; j < list.Count; j++) {
                        SegmentEntity entity = list[j];
                        if (entity == null || entity.mbDelete) {
                            continue;
                        }
                        if (entity.mbNeedsLowFrequencyUpdate) {
                            entity.LowFrequencyUpdate();
                        }
                    }
                }
            }
        }
    }

    public void TimePassedUpdate() {
    }
}
