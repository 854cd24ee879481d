/*
 * Abstract base for entities that live in a segment. It holds the kind, block coordinates, world
 * position, owning segment, spawned object wrapper, update-request flags and id. Its virtual hooks
 * have empty or default bodies, so a subclass overrides only what it needs.
 */
using System.IO;
using UnityEngine;

public abstract class SegmentEntity
{
    public eSegmentEntity mType;
	public long mnX;
	public long mnY;
	public long mnZ;
    public Vector3 mPosition;
    public Segment mSegment;
    public bool mbDelete;
    public GameObjectWrapper mWrapper;
    /// <summary>
    /// Subclasses set these flags to ask for the matching update hook. Sign, for example, sets
    /// mbNeedsUnityUpdate.
    /// </summary>
    public bool mbNeedsUnityUpdate;
    public bool mbNeedsLowFrequencyUpdate;
    public bool mbNeedsTimePassedUpdate;
    public int mnID;

	public SegmentEntity(eSegmentEntity type, long x, long y, long z, Vector3 position, Segment segment) 
    {
        mType = type;
		mnX = x;
		mnY = y;
		mnZ = z;
        mPosition = position;
        mSegment = segment;
    }

	// MAIN THREAD
	public virtual void CleanUp()
    {
    }

	// MAIN THREAD
    public virtual void OnDelete()
    {
    }

    public virtual void TriggeredBy(SegmentEntity triggeringEntity)
    {
    }

    public virtual void BuiltOn(int newType)
    {
        // By default, building over an entity only marks it for deletion and ignores the new type.
        mbDelete = true;
    }

    // ANY THREAD
    public virtual void GetTransform(out Vector3 position, out Quaternion rotation, out Vector3 scale)
    {
        position = Vector3.zero;
        rotation = Quaternion.identity;
        scale = Vector3.one;
    }

    // ANY THREAD
    public virtual bool IsPassable() 
    {
        return false;
    }

	// ANY THREAD
    public virtual bool ShouldSave()
    {
        // By default nothing is saved. Sign overrides this so that it saves only when it has text.
        return false;
    }

    public virtual void UnityUpdate()
    {
    }

    public virtual void LowFrequencyUpdate()
    {
    }

    public virtual void TimePassedUpdate()
    {
    }

    public virtual void Read(BinaryReader reader, int entityVersion)
    {
    }

    public virtual void Write(BinaryWriter writer)
    {
    }

    public virtual int GetVersion()
    {
        return 0;
    }

	public virtual void MarkDirty()
	{
		// This needs mSegment to be non-null, and EntityManager's deletion drain sets it to null.
		mSegment.RequestSave();
	}
}
