/*
 * Stores the range, intensity, colour and shadow settings of a light entity whose model is spawned
 * as a floor torch. Each setter changes a value only when it differs, then sets a local dirty flag
 * and calls MarkDirty. UnityUpdate later copies the values onto the Light of the wrapper's first
 * game object and clears the flag. Write and Read store the six settings in the same fixed order,
 * and Read sets the flag so loaded values reach the light.
 */
using System.IO;
using UnityEngine;

public class ConfigurableLight : SegmentEntity
{
    public float mRange = 10;
    public LightShadows mShadows = LightShadows.None;
    public float mIntensity = 1.0f;
    public float mrRed = 1.0f;
    public float mrGreen = 1.0f;
    public float mrBlue = 1.0f;

    /// <summary>
    /// Set by the setters and by Read, and cleared only in UnityUpdate once values are applied, so
    /// it stays set until the wrapper has a game object.
    /// </summary>
    private bool lightDirty = false;
    public ConfigurableLight(Segment segment, long x, long y, long z, byte flags, ushort lValue)
        : base(eSegmentEntity.ConfigurableLight, x, y, z, Vector3.zero, segment)
    {
        mbNeedsUnityUpdate = true;
        // UnityUpdate reads element 0 of this wrapper's game object list.
        mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.TorchFloor, x, y, z, flags);
    }

    public void SetIntensity(float intensity)
    {
        if (mIntensity == intensity)
            return;
        mIntensity = intensity;
        lightDirty = true;
        MarkDirty();
    }

    public void SetRange(float range)
    {
        if (mRange == range)
            return;
        mRange = range;
        lightDirty = true;
        MarkDirty();
    }

    public void SetShadows(LightShadows lShadows)
    {
        if (mShadows == lShadows)
            return;
        mShadows = lShadows;
        lightDirty = true;
        MarkDirty();
    }

    public void SetColor(float lrRed, float lrGreen, float lrBlue)
    {
        // Exact float comparison, so a change in any one channel triggers an update.
        if (mrRed == lrRed && mrGreen == lrGreen && mrBlue == lrBlue)
            return;
        mrRed = lrRed;
        mrGreen = lrGreen;
        mrBlue = lrBlue;
        lightDirty = true;
        MarkDirty();
    }

    public override void UnityUpdate()
    {
        // With no game object yet, the flag stays set and the update is retried on the next call.
        if (lightDirty && mWrapper != null && mWrapper.mbHasGameObject)
        {
            GameObject cur = mWrapper.mGameObjectList[0];
            cur.light.intensity = mIntensity;
            cur.light.shadows = mShadows;
            cur.light.range = mRange;
            cur.light.color = new Color(mrRed, mrGreen, mrBlue);
            lightDirty = false;
            // Runs on every applied update, not just the first.
            Achievements.instance.UnlockAchievement(Achievements.eAchievements.ePlaceALight, false);
        }
    }

    public override bool ShouldSave()
    {
        return true;
    }

    public override void Write(BinaryWriter writer)
    {

        // Five floats then an int32, 24 bytes in all; Read must consume them in this order.
        writer.Write(mIntensity);
        writer.Write(mRange);
        writer.Write(mrRed);
        writer.Write(mrGreen);
        writer.Write(mrBlue);
        writer.Write((int)mShadows);
    }

    public override void Read(BinaryReader reader, int entityVersion)
    {

        mIntensity = reader.ReadSingle();
        mRange = reader.ReadSingle();
        mrRed = reader.ReadSingle();
        mrGreen = reader.ReadSingle();
        mrBlue = reader.ReadSingle();
        mShadows = (LightShadows)reader.ReadInt32();
        // Forces the loaded values onto the light on the next UnityUpdate.
        lightDirty = true;
    }
}
