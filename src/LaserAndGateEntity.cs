/*
 * Laser AND gate entity. Its only behaviour is spawning a static gate model at its cube position,
 * using the given flags, when constructed.
 */
using UnityEngine;


public class LaserAndGateEntity : SegmentEntity
{
    public LaserAndGateEntity(Segment segment, long x, long y, long z, byte flags)
        : base(eSegmentEntity.LaserAndGate, x, y, z, Vector3.zero, segment)
    {
		mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.LaserAndGate, x, y, z, flags);
    }
}
