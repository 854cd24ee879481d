/*
 * Laser OR gate entity. Its only behaviour is spawning a static gate model at its cube position,
 * using the given flags, when constructed.
 */
using UnityEngine;

public class LaserOrGateEntity : SegmentEntity
{

    public LaserOrGateEntity(Segment segment, long x, long y, long z, byte flags)
        : base(eSegmentEntity.LaserOrGate, x, y, z, Vector3.zero, segment)
    {
        mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.LaserOrGate, x, y, z, flags);
    }

}
