/*
 * Holds the render geometry for one segment, split into four kinds of layer: primary terrain,
 * secondary terrain, transparent and water. Each kind is a growable list of SegmentRendererLayer
 * with an index to the layer now being filled, and currentLayer always points at one of those
 * entries. SelectLayer switches kinds by cube type and creates a kind's first layer on first use.
 * BumpLayer and BumpAllLayers move on to the next layer, appending one when a list runs out, and
 * Reset rewinds every index. SegmentMeshCreator picks a group whose mbReadyForMesh is set, clears
 * that flag, builds meshes from the non-empty layers, then nulls mSegment and sets
 * mbReadyForRender.
 */
using System.Collections.Generic;
using UnityEngine;

public class SegmentLayerGroup
{
    /// <summary>
    /// Segment whose child objects receive the built meshes; SegmentMeshCreator.PopulateMesh sets
    /// it to null once the group has been turned into meshes.
    /// </summary>
    public Segment mSegment;

    /// <summary>
    /// Never empty: the constructor adds one entry and nothing here removes any, so index 0 is read
    /// without a count check.
    /// </summary>
    public List<SegmentRendererLayer> primaryTerrainLayers;

    public List<SegmentRendererLayer> secondaryTerrainLayers;

    public List<SegmentRendererLayer> transparentLayers;

    public List<SegmentRendererLayer> waterLayers;

    /// <summary>
    /// Index of the layer being filled in each list; it only moves forward through bumps, which
    /// append a layer whenever the index reaches the list's Count, so it stays in range.
    /// </summary>
    public int currentPrimaryLayer;

    public int currentSecondaryLayer;

    public int currentTransparentLayer;

    public int currentWaterLayer;

    /// <summary>
    /// Kind of currentLayer; SelectLayer compares against it to skip switching when consecutive
    /// cubes share a kind.
    /// </summary>
    public SegmentRendererLayerType currentLayerType;

    public SegmentRendererLayer currentLayer;

    /// <summary>
    /// Usage type copied onto every layer that becomes current, so faces added after SetUsageType
    /// are tagged with it.
    /// </summary>
    public SegmentObjectScript.ContentType currentUsageType;

    public bool mbReadyForRender;

    public bool mbReadyForMesh;

    /// <summary>
    /// Only primary terrain gets a layer up front so that currentLayer is valid from the start; the
    /// other lists stay empty until SelectLayer or a bump needs them.
    /// </summary>
    public SegmentLayerGroup()
    {
        primaryTerrainLayers = new List<SegmentRendererLayer>();
        primaryTerrainLayers.Add(new SegmentRendererLayer(SegmentRendererLayerType.PrimaryTerrain));
        secondaryTerrainLayers = new List<SegmentRendererLayer>();
        transparentLayers = new List<SegmentRendererLayer>();
        waterLayers = new List<SegmentRendererLayer>();
        mbReadyForRender = true;
        mbReadyForMesh = false;
        currentPrimaryLayer = 0;
        currentSecondaryLayer = 0;
        currentTransparentLayer = 0;
        currentWaterLayer = 0;
        currentLayer = primaryTerrainLayers[0];
        currentLayerType = SegmentRendererLayerType.PrimaryTerrain;
        currentUsageType = SegmentObjectScript.ContentType.Terrain;
    }

    /// <summary>
    /// Layers are reset in place rather than discarded, so each list keeps its length and later
    /// bumps reuse the layers that were appended earlier instead of allocating new ones.
    /// </summary>
    public void Reset()
    {
        foreach (SegmentRendererLayer primaryTerrainLayer in primaryTerrainLayers)
        {
            primaryTerrainLayer.Reset();
        }
        foreach (SegmentRendererLayer secondaryTerrainLayer in secondaryTerrainLayers)
        {
            secondaryTerrainLayer.Reset();
        }
        foreach (SegmentRendererLayer transparentLayer in transparentLayers)
        {
            transparentLayer.Reset();
        }
        foreach (SegmentRendererLayer waterLayer in waterLayers)
        {
            waterLayer.Reset();
        }
        currentPrimaryLayer = 0;
        currentSecondaryLayer = 0;
        currentTransparentLayer = 0;
        currentWaterLayer = 0;
        currentLayer = primaryTerrainLayers[0];
        currentLayerType = SegmentRendererLayerType.PrimaryTerrain;
        currentUsageType = SegmentObjectScript.ContentType.Terrain;
        // The list cannot be empty here, so this fires only if its first entry is itself null.
        if (currentLayer == null)
        {
            Debug.LogError("group not inited?");
        }
    }

    public void SelectLayer(ushort cube)
    {
        // The switch uses the stored index for the new kind, so returning to a kind resumes the
        // same layer. For example, after one transparent bump, a cube of another kind followed by
        // a transparent cube goes back to transparentLayers[1].
        SegmentRendererLayerType layerType = CubeHelper.GetLayerType(cube);
        if (layerType != currentLayerType)
        {
            currentLayerType = layerType;
            switch (layerType)
            {
                case SegmentRendererLayerType.PrimaryTerrain:
                    currentLayer = primaryTerrainLayers[currentPrimaryLayer];
                    break;
                case SegmentRendererLayerType.SecondaryTerrain:
                    // A lazily created list gets exactly one layer, and its index is still 0,
                    // because BumpAllLayers skips empty lists and BumpLayer only advances the
                    // current kind.
                    if (secondaryTerrainLayers.Count == 0)
                    {
                        secondaryTerrainLayers.Add(new SegmentRendererLayer(SegmentRendererLayerType.SecondaryTerrain));
                    }
                    currentLayer = secondaryTerrainLayers[currentSecondaryLayer];
                    break;
                case SegmentRendererLayerType.Transparent:
                    if (transparentLayers.Count == 0)
                    {
                        transparentLayers.Add(new SegmentRendererLayer(SegmentRendererLayerType.Transparent));
                    }
                    currentLayer = transparentLayers[currentTransparentLayer];
                    break;
                case SegmentRendererLayerType.Water:
                    if (waterLayers.Count == 0)
                    {
                        waterLayers.Add(new SegmentRendererLayer(SegmentRendererLayerType.Water));
                    }
                    currentLayer = waterLayers[currentWaterLayer];
                    break;
            }
        }
        // This runs even when the kind did not change, so the current layer always carries the
        // latest usage type.
        currentLayer.usageType = currentUsageType;
    }

    /// <summary>
    /// Only the current layer and layers selected later take the new type; layers already left keep
    /// the type they had.
    /// </summary>
    public void SetUsageType(SegmentObjectScript.ContentType usageType)
    {
        currentUsageType = usageType;
        currentLayer.usageType = currentUsageType;
    }

    /// <summary>
    /// Advances only the current kind, whether or not its layer holds vertices. An existing layer
    /// is reused if one is there; otherwise one is appended. For example, with one primary layer,
    /// the index goes from 0 to 1 and a second layer is appended.
    /// </summary>
    public void BumpLayer()
    {
        switch (currentLayerType)
        {
            case SegmentRendererLayerType.PrimaryTerrain:
                currentPrimaryLayer++;
                if (currentPrimaryLayer >= primaryTerrainLayers.Count)
                {
                    primaryTerrainLayers.Add(new SegmentRendererLayer(SegmentRendererLayerType.PrimaryTerrain));
                }
                currentLayer = primaryTerrainLayers[currentPrimaryLayer];
                break;
            case SegmentRendererLayerType.SecondaryTerrain:
                currentSecondaryLayer++;
                if (currentSecondaryLayer >= secondaryTerrainLayers.Count)
                {
                    secondaryTerrainLayers.Add(new SegmentRendererLayer(SegmentRendererLayerType.SecondaryTerrain));
                }
                currentLayer = secondaryTerrainLayers[currentSecondaryLayer];
                break;
            case SegmentRendererLayerType.Transparent:
                currentTransparentLayer++;
                if (currentTransparentLayer >= transparentLayers.Count)
                {
                    transparentLayers.Add(new SegmentRendererLayer(SegmentRendererLayerType.Transparent));
                }
                currentLayer = transparentLayers[currentTransparentLayer];
                break;
            case SegmentRendererLayerType.Water:
                currentWaterLayer++;
                if (currentWaterLayer >= waterLayers.Count)
                {
                    waterLayers.Add(new SegmentRendererLayer(SegmentRendererLayerType.Water));
                }
                currentLayer = waterLayers[currentWaterLayer];
                break;
        }
        currentLayer.usageType = currentUsageType;
    }

    /// <summary>
    /// Advances every type whose current layer has vertices, so a later group of faces starts on
    /// new layers; empty layers are left as they are.
    /// </summary>
    public void BumpAllLayers()
    {
        // No Count guard is needed because the primary list always has an entry; the other kinds
        // below need one since their lists may still be empty.
        if (primaryTerrainLayers[currentPrimaryLayer].verts.Count > 0)
        {
            currentPrimaryLayer++;
            if (currentPrimaryLayer >= primaryTerrainLayers.Count)
            {
                primaryTerrainLayers.Add(new SegmentRendererLayer(SegmentRendererLayerType.PrimaryTerrain));
            }
            // The new layer is tagged now even when it is not current, so it already has the usage
            // type once SelectLayer switches to it.
            primaryTerrainLayers[currentPrimaryLayer].usageType = currentUsageType;
            // currentLayer moves only for its own kind; for every other kind just the index
            // advances, and SelectLayer picks it up later.
            if (currentLayerType == SegmentRendererLayerType.PrimaryTerrain)
            {
                currentLayer = primaryTerrainLayers[currentPrimaryLayer];
            }
        }
        if (secondaryTerrainLayers.Count > 0 && secondaryTerrainLayers[currentSecondaryLayer].verts.Count > 0)
        {
            currentSecondaryLayer++;
            if (currentSecondaryLayer >= secondaryTerrainLayers.Count)
            {
                secondaryTerrainLayers.Add(new SegmentRendererLayer(SegmentRendererLayerType.SecondaryTerrain));
            }
            secondaryTerrainLayers[currentSecondaryLayer].usageType = currentUsageType;
            if (currentLayerType == SegmentRendererLayerType.SecondaryTerrain)
            {
                currentLayer = secondaryTerrainLayers[currentSecondaryLayer];
            }
        }
        if (transparentLayers.Count > 0 && transparentLayers[currentTransparentLayer].verts.Count > 0)
        {
            currentTransparentLayer++;
            if (currentTransparentLayer >= transparentLayers.Count)
            {
                transparentLayers.Add(new SegmentRendererLayer(SegmentRendererLayerType.Transparent));
            }
            transparentLayers[currentTransparentLayer].usageType = currentUsageType;
            if (currentLayerType == SegmentRendererLayerType.Transparent)
            {
                currentLayer = transparentLayers[currentTransparentLayer];
            }
        }
        if (waterLayers.Count > 0 && waterLayers[currentWaterLayer].verts.Count > 0)
        {
            currentWaterLayer++;
            if (currentWaterLayer >= waterLayers.Count)
            {
                waterLayers.Add(new SegmentRendererLayer(SegmentRendererLayerType.Water));
            }
            waterLayers[currentWaterLayer].usageType = currentUsageType;
            if (currentLayerType == SegmentRendererLayerType.Water)
            {
                currentLayer = waterLayers[currentWaterLayer];
            }
        }
    }
}
