/*
 * Per-cube flags and value, plus separate sun, torch and lava light levels.
 */
using UnityEngine;

public struct CubeData
{
    public byte meFlags;
    public ushort mValue;

    public byte mSunLightLevel;
    public byte mTorchLightLevel;
    public byte mLavaLightLevel;
}
