/*
 * Laser pressure pad entity. Its only behaviour is spawning a static pad model at its cube
 * position, using the given flags, when constructed.
 */
using UnityEngine;


public class LaserPressurePadEntity : SegmentEntity
{
    public LaserPressurePadEntity(Segment segment, long x, long y, long z, byte flags)
        : base(eSegmentEntity.LaserPressurePad, x, y, z, Vector3.zero, segment)
    {
        mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.LaserPressurePad, x, y, z, flags);
    }

}
