using UnityEngine;

/// <summary>
/// Declaration order follows the render order described below: primary terrain, secondary terrain,
/// transparent, then water.
/// </summary>
public enum SegmentRendererLayerType
{
    /// <summary>
    /// This is terrain we're rendering normally, which uses a world (3D) texture to be colored
    /// </summary>
    PrimaryTerrain,
    /// <summary>
    /// This is terrain that uses Color materials, and is overlayed on the primary terrain
    /// </summary>
    SecondaryTerrain,
    /// <summary>
    /// These are transparent segments. They will appear after secondary terrain, and will get overlayed on it
    /// </summary>
    Transparent,
    /// <summary>
    /// This is for Water. We render it last.
    /// </summary>
    Water
}
