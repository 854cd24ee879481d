/*
 * Laser splitter entity. Its only behaviour is spawning a static splitter model at its cube
 * position, using the given flags, when constructed.
 */
using UnityEngine;


public class LaserSplitterEntity : SegmentEntity
{
    public LaserSplitterEntity(Segment segment, long x, long y, long z, byte flags)
        : base(eSegmentEntity.LaserSplitter, x, y, z, Vector3.zero, segment)
    {
		mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.LaserSplitter, x, y, z, flags);
    }

}
