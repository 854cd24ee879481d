/*
 * Laser mirror entity. Its only behaviour is spawning a static mirror model at its cube position,
 * using the given flags, when constructed.
 */
using UnityEngine;


public class LaserMirrorEntity : SegmentEntity
{
    public LaserMirrorEntity(Segment segment, long x, long y, long z, byte flags)
        : base(eSegmentEntity.LaserMirror, x, y, z, Vector3.zero, segment)
    {
		mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.LaserMirror, x, y, z, flags);
    }

}
