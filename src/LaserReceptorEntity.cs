/*
 * Laser receptor entity. Its only behaviour is spawning the static LaserReciever model at its cube
 * position, using the given flags, when constructed.
 */
using UnityEngine;


public class LaserReceptorEntity : SegmentEntity
{
    public LaserReceptorEntity(Segment segment, long x, long y, long z, byte flags)
        : base(eSegmentEntity.LaserReceptor, x, y, z, Vector3.zero, segment)
    {
        mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.LaserReciever, x, y, z, flags);
    }
}
