/*
 * Laser emitter entity that spawns a static model when constructed and keeps beam state.
 * LowFrequencyUpdate checks the active-beam flag first, and only otherwise checks whether the
 * activating entity is a laser receptor.
 */
using UnityEngine;


public class LaserEmitterEntity : SegmentEntity
{
    public bool mbBeamActive;
    public int mnBeamDistance;

    private SegmentEntity mActivatedEntity;

    public LaserEmitterEntity(Segment segment, long x, long y, long z,  byte flags)
        : base(eSegmentEntity.LaserEmitter, x, y, z, Vector3.zero, segment)
    {
		mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.LaserEmitter, x, y, z, flags);
    }

    public override void LowFrequencyUpdate()
    {
        if (mbBeamActive)
        {
            
        }
		else if (mActivatedEntity != null && mActivatedEntity.mType == eSegmentEntity.LaserReceptor)
        {
            
        }
    }
}
