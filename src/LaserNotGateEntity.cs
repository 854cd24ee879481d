/*
 * Laser NOT gate entity. Its only behaviour is spawning a static gate model at its cube position,
 * using the given flags, when constructed.
 */
using UnityEngine;


public class LaserNotGateEntity : SegmentEntity
{
    public LaserNotGateEntity(Segment segment, long x, long y, long z, byte flags)
        : base(eSegmentEntity.LaserNotGate, x, y, z, Vector3.zero, segment)
    {
        mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.LaserNotGate, x, y, z, flags);
    }
}
