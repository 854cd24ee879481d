/*
 * Stores a segment's entities in per-type lists indexed by the entity's mType, adds and removes
 * them, and finds one by position. Adding an entity can request a save. It also registers the
 * segment with the segment updater when the entity needs any kind of update. Removal nulls the
 * slot instead of shrinking the list, so indices stay stable and every reader skips null entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Segment {
    public void AddEntity(SegmentEntity entity, bool doSave) {
        if (mEntities == null) {
            // 29 slots, one per entity type value; the loops in CleanUp and the update methods
            // assume this length.
            mEntities = new List<SegmentEntity>[29];
        }
        if (mEntities[(int)entity.mType] == null) {
            mEntities[(int)entity.mType] = new List<SegmentEntity>();
        }

        mEntities[(int)entity.mType].Add(entity);
        if (doSave && entity.ShouldSave()) {
            RequestSave();
        }

        if (entity.mbNeedsUnityUpdate || entity.mbNeedsLowFrequencyUpdate || entity.mbNeedsTimePassedUpdate) {
            // Flags are ORed, so one entity that needs an update keeps the segment flagged even if
            // later entities do not.
            mbNeedsUnityUpdate |= entity.mbNeedsUnityUpdate;
            mbNeedsLowFrequencyUpdate |= entity.mbNeedsLowFrequencyUpdate;
            mbNeedsTimePassedUpdate |= entity.mbNeedsTimePassedUpdate;

            if (!mbIsQueuedForUpdate) {
                WorldScript.instance.mSegmentUpdater.AddSegment(this);
            }
        }
    }

    public void RemoveEntity(SegmentEntity entity) {
        if (mEntities == null) {
            return;
        }
        List<SegmentEntity> list = mEntities[(int)entity.mType];
        if (list == null) {
            return;
        }

        for (int i = 0; i < list.Count; i++) {
            if (ReferenceEquals(list[i], entity)) {
                // Only the first matching reference is nulled; a duplicate entry remains.
                list[i] = null;
                break;
            }
        }
    }

    public SegmentEntity FetchEntity(eSegmentEntity type, long x, long y, long z) {
        if (mEntities == null) {
            return null;
        }
        // A type value beyond the array length is treated as an internal error.
        if ((int)type >= mEntities.Length) {
            throw new Exception("wait what?");
        }
        List<SegmentEntity> list = mEntities[(int)type];
        if (list == null) {
            UnityEngine.Debug.Log("No entities of type " + type + " found in segment - this shouldn't happen");
            return null;
        }

        for (int i = 0; i < list.Count; i++) {
            SegmentEntity entity = list[i];
            // Deleted entities still in the list are skipped as if absent.
            if (entity == null || entity.mbDelete) {
                continue;
            }
            if (entity.mnX == x && entity.mnY == y && entity.mnZ == z) {
                return entity;
            }
        }

        UnityEngine.Debug.Log("Warning, FetchEntity failed to find entity of type " + type);
        return null;
    }

    public SegmentEntity SearchEntity(long x, long y, long z) {
        if (mEntities == null) {
            return null;
        }
        // Searches every type in index order and returns the first live entity at the position.
        for (int j = 0; j < mEntities.Length; j++) {
            if (mEntities[j] != null && mEntities[j].Count > 0) {
                for (int i = 0; i < mEntities[j].Count; i++) {
                    SegmentEntity entity = mEntities[j][i];
                    if (entity == null || entity.mbDelete) {
                        continue;
                    }
                    if (entity.mnX == x && entity.mnY == y && entity.mnZ == z) {
                        return entity;
                    }
                }
            }
        }

        return null;
    }
}
