/*
 * Per-layer mesh buffers for a segment renderer: vertices, normals, two UV sets, colours and
 * triangle indices, tagged with a layer type and a content usage.
 */
using System.Collections.Generic;

using UnityEngine;

public class SegmentRendererLayer
{
    public SegmentRendererLayerType layerType;

    public List<Vector3> verts;
    public List<Vector3> normals;
    public List<Vector2> uvs;
    public List<Vector2> uv2s;
    public List<Color32> colours;
    public List<int> indices;

    public SegmentObjectScript.ContentType usageType;

    public SegmentRendererLayer(SegmentRendererLayerType type) {
        // Every list starts with capacity 5000, so up to 5000 items can be added without
        // reallocating.
        int defaultListSize = 5000;

        verts = new List<Vector3>(defaultListSize);
        normals = new List<Vector3>(defaultListSize);
        uvs = new List<Vector2>(defaultListSize);
        uv2s = new List<Vector2>(defaultListSize);
        colours = new List<Color32>(defaultListSize);
        indices = new List<int>(defaultListSize);

        layerType = type;
        usageType = SegmentObjectScript.ContentType.Terrain;
    }

    /// <summary>
    /// Clears the contents but keeps list capacity so the layer can be reused; usage goes back to
    /// Terrain, as in the constructor.
    /// </summary>
    public void Reset() {
        verts.Clear();
        normals.Clear();
        uvs.Clear();
        uv2s.Clear();
        colours.Clear();
        indices.Clear();
        usageType = SegmentObjectScript.ContentType.Terrain;
    }
}
