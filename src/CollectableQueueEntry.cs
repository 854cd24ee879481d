/*
 * Holds a queued collectable's position, type, integer value, forward direction and speed.
 */
using UnityEngine;

public struct CollectableQueueEntry
{
    public Vector3 lUnityPos;
    public ushort  lType;
    public int     lnValue;
    public Vector3 lForwards;
    public float   lrSpeed;
}
