/*
 * Base class for objects that sit at a whole-number cell (mnX, mnY, mnZ) and also carry a separate
 * float position. Subclasses override its virtual hooks for triggering, being built over,
 * transform, passability, per-step updates and save/load. By default an entity blocks passage, is
 * not saved, and flags itself for deletion when built on.
 */
using System.IO;
using UnityEngine;
public abstract class WorldEntity
{
    public eWorldEntity mType;
    public Vector3 mPosition;
    public long mnX;
    public long mnY;
    public long mnZ;
    /// <summary>
    /// Set to true by the base BuiltOn; nothing in this class clears it.
    /// </summary>
    public bool mbDelete;
    public WorldEntity(eWorldEntity type, long x, long y, long z, Vector3 position)
    {
        mType = type;
        mnX = x;
        mnY = y;
        mnZ = z;
        mPosition = position;
    }
    public virtual void TriggeredBy(SegmentEntity triggeringEntity)
    {
    }
    public virtual void BuiltOn(int newType)
    {
        // The newType value is ignored here; the base behaviour only flags the entity for
        // deletion.
        mbDelete = true;
    }
    public virtual void GetTransform(out Vector3 position, out Quaternion rotation, out Vector3 scale)
    {
        position = Vector3.zero;
        rotation = Quaternion.identity;
        scale = Vector3.one;
    }
    public virtual bool IsPassable()
    {
        return false;
    }
    public virtual bool ShouldSave()
    {
        return false;
    }
    public virtual void Update(float lrStep)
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
}
