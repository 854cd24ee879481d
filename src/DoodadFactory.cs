/*
 * Adds frame time in UnityUpdate and resets the counter to zero once it reaches FACTORY_TIMER.
 */
using UnityEngine;

public class DoodadFactory : SegmentEntity
{
	public const float FACTORY_TIMER = 2f;
	public bool mbBeamActive;
	public int mnBeamDistance;
	public float mrTimeSinceLastSpawn;

	public DoodadFactory(Segment segment, long x, long y, long z) : 
		base(eSegmentEntity.InjectionEntity, x, y, z, Vector3.zero, segment)
	{
		mrTimeSinceLastSpawn = 0;
		mbNeedsUnityUpdate = true;
	}

	public override void UnityUpdate()
	{
		mrTimeSinceLastSpawn += Time.deltaTime;
		// Resetting to zero drops any overshoot: 1.9 plus 0.15 gives 2.05, which becomes 0, not
		// 0.05.
		if (mrTimeSinceLastSpawn >= FACTORY_TIMER)
			mrTimeSinceLastSpawn = 0;
	}

}
