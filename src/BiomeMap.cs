using UnityEngine;

/// <summary>
/// Data structure for biomes as they placed themselves on a planet
/// </summary>

public enum BiomeLayerType
{
    /// <summary>
    /// Values count up from 0 in declaration order, so a layer inserted here renumbers every later
    /// one.
    /// </summary>
    Space,
    Air,
    SkyRealm,
    Surface,
    UpperUnderground,
    Cavern1,
    BetweenCavern,
    Cavern2,
    LowerUnderground,
    UndergroundOcean,
    DeepLayers,
    MagmaOcean,
    HotLayers,
    Hell,
    BelowHell,
    Bedrock,
    Void,
}

/// <summary>
/// Climate sample for one point on the planet, with colours kept as two-component vectors.
/// </summary>
public struct BiomePoint
{
    public float humidity;
    public float temperature;
    public float roughness;
    public int biomeType;
    public Vector2 grassColor;
    public Vector2 rockColor;
    public Vector2 leafColor;
};
