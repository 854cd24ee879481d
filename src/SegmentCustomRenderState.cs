using UnityEngine;

/// <summary>
/// Static is 0, so a segment whose state is not set is treated as static.
/// </summary>
public enum SegmentCustomRenderState
{
    /// <summary>
    /// This segment is a static render state, and just needs to be rendered
    /// </summary>
    Static,
    /// <summary>
    /// This segment isn't loaded, and needs to be loaded before we get to the rendering stage
    /// </summary>
    NotLoaded,
    /// <summary>
    /// This segment doesn't have any design data, and is essentially empty
    /// </summary>
    NoDesign,
    /// <summary>
    /// This segment couldn't be loaded for some reason, and we need to skip it
    /// </summary>
    Skipped,
    /// <summary>
    /// This segment is dynamic, and needs to be rebuilt every frame (ie, the active voxels that have custom meshes on them) (Note, this should only include stuff that will re-mesh if the camera moves, like if items are removed over time, not if items are active)
    /// </summary>
    Dynamic,
}
