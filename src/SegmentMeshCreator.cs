/*
 * A Unity component, reachable through a static instance, that turns filled SegmentLayerGroups
 * into meshes on a segment's child objects. Each Update, once the world, the player frustum and
 * the local player exist, it builds the first group in array order that has mbReadyForMesh set,
 * and at most one group per frame. Non-empty layers are numbered separately within each kind and
 * written to the matching child object. ResetObjectUsage runs before that and DropUnusedObjects
 * after. It also forwards custom-design and workshop previews to its SegmentMeshRenderer, and
 * offers AddLayerToMesh for building standalone meshes.
 */
using UnityEngine;

public class SegmentMeshCreator : MonoBehaviour
{
    public const int VERTEX_LIMIT = 64997;

    public const int LOADTOP = 61;

    public const int LOADBOTTOM = 62;

    public const int LOADNORTH = 59;

    public const int LOADSOUTH = 55;

    public const int LOADEAST = 47;

    public const int LOADWEST = 31;

    public float AO_FACTOR = 0.5f;

    /// <summary>
    /// Set in Awake; ShutDown does nothing while it is null.
    /// </summary>
    public static SegmentMeshCreator instance;

    public WorldScript world;

    public Material segmentMaterial;

    [HideInInspector]
    public TerrainUVCoord segmentUVCoord;

    public SegmentMeshRenderer mMeshRenderer;

    [HideInInspector]
    public Material currentMaterial;

    public float currentMaterialWidth;

    public float currentMaterialHeight;

    private float mrDelayTime = 1f;

    /// <summary>
    /// The renderer is built here, so layerGroups exists before the first Update scans it.
    /// </summary>
    private void Awake()
    {
        instance = this;
        mMeshRenderer = new SegmentMeshRenderer(this);
    }

    /// <summary>
    /// Requires segmentMaterial to have a mainTexture; the size is read once and cached in these
    /// fields.
    /// </summary>
    private void Start()
    {
        currentMaterialWidth = segmentMaterial.mainTexture.width;
        currentMaterialHeight = segmentMaterial.mainTexture.height;
    }

    private void Update()
    {
        // With no world assigned, this error is logged on every frame and no meshes are built.
        if (world == null)
        {
            Debug.LogError("World is null in SegmentMeshCreator?");
        }
        else if (!(world.mPlayerFrustrum == null) && !(WorldScript.instance == null) && !(WorldScript.instance.localPlayerInstance == null))
        {
            CreatePendingMeshes();
        }
    }

    public static void ShutDown()
    {
        if (instance != null)
        {
            instance.mMeshRenderer.CleanUp();
        }
    }

    /// <summary>
    /// Only the first ready group in array order is built, so groups later in the array wait for
    /// the following frames.
    /// </summary>
    private void CreatePendingMeshes()
    {
        SegmentLayerGroup segmentLayerGroup = null;
        for (int i = 0; i < mMeshRenderer.layerGroups.Length; i++)
        {
            if (mMeshRenderer.layerGroups[i].mbReadyForMesh)
            {
                segmentLayerGroup = mMeshRenderer.layerGroups[i];
                break;
            }
        }
        if (segmentLayerGroup != null)
        {
            PopulateMesh(segmentLayerGroup);
        }
    }

    public void RenderCustomDesign(CustomObjectDesign design, ref Mesh[] meshes, ref Material[] materials)
    {
        mMeshRenderer.RenderCustomDesign(design, ref meshes, ref materials);
    }

    public void RenderWorkshopPreview(ushort[] cubeTypePreviewBuffer, byte[] cubeFlagsPreviewBuffer, ushort[] cubeValuePreviewBuffer, int dim, bool doUnified, ref Mesh[] meshes, ref Material[] materials)
    {
        mMeshRenderer.RenderWorkshopPreview(cubeTypePreviewBuffer, cubeFlagsPreviewBuffer, cubeValuePreviewBuffer, dim, doUnified, ref meshes, ref materials);
    }

    /// <summary>
    /// The flag is cleared first, so the same group is not picked again on the next frame.
    /// </summary>
    private void PopulateMesh(SegmentLayerGroup targetLayerGroup)
    {
        targetLayerGroup.mbReadyForMesh = false;
        // Only index 0 of each list is tested. A group whose primary layer 0 has no vertices and
        // whose other lists are empty, or whose first layers are empty, takes this path even if a
        // later layer holds vertices.
        if (targetLayerGroup.primaryTerrainLayers[0].verts.Count == 0 && (targetLayerGroup.secondaryTerrainLayers.Count == 0 || targetLayerGroup.secondaryTerrainLayers[0].verts.Count == 0) && (targetLayerGroup.transparentLayers.Count == 0 || targetLayerGroup.transparentLayers[0].verts.Count == 0) && (targetLayerGroup.waterLayers.Count == 0 || targetLayerGroup.waterLayers[0].verts.Count == 0))
        {
            targetLayerGroup.mSegment.ResetObjectUsage();
            targetLayerGroup.mSegment.DropUnusedObjects();
            // mbGraphicsDirty is cleared only on this empty path; the full path below leaves it as
            // it is.
            targetLayerGroup.mSegment.mbGraphicsDirty = false;
            targetLayerGroup.mSegment = null;
            targetLayerGroup.mbReadyForRender = true;
            return;
        }
        targetLayerGroup.mSegment.ResetObjectUsage();
        // num counts only non-empty layers, so child objects are numbered without gaps within each
        // kind. For example, primary layers with 10, 0 and 5 vertices fill child 0 and child 1.
        int num = 0;
        foreach (SegmentRendererLayer primaryTerrainLayer in targetLayerGroup.primaryTerrainLayers)
        {
            if (primaryTerrainLayer.verts.Count > 0)
            {
                AddLayerToSegment(targetLayerGroup.mSegment, primaryTerrainLayer, num);
                num++;
            }
        }
        // Numbering restarts for each kind because GetChildObject takes the layer type as well as
        // the number.
        num = 0;
        foreach (SegmentRendererLayer secondaryTerrainLayer in targetLayerGroup.secondaryTerrainLayers)
        {
            if (secondaryTerrainLayer.verts.Count > 0)
            {
                AddLayerToSegment(targetLayerGroup.mSegment, secondaryTerrainLayer, num);
                num++;
            }
        }
        num = 0;
        foreach (SegmentRendererLayer transparentLayer in targetLayerGroup.transparentLayers)
        {
            if (transparentLayer.verts.Count > 0)
            {
                AddLayerToSegment(targetLayerGroup.mSegment, transparentLayer, num);
                num++;
            }
        }
        num = 0;
        foreach (SegmentRendererLayer waterLayer in targetLayerGroup.waterLayers)
        {
            if (waterLayer.verts.Count > 0)
            {
                AddLayerToSegment(targetLayerGroup.mSegment, waterLayer, num);
                num++;
            }
        }
        targetLayerGroup.mSegment.DropUnusedObjects();
        // Releasing the segment and setting mbReadyForRender hands the group back for reuse.
        targetLayerGroup.mSegment = null;
        targetLayerGroup.mbReadyForRender = true;
    }

    private void AddLayerToSegment(Segment segment, SegmentRendererLayer layer, int i)
    {
        SegmentObjectScript childObject = segment.GetChildObject(layer.layerType, i);
        childObject.inUse = true;
        childObject.layerType = layer.layerType;
        childObject.mType = layer.usageType;
        // Clearing first and assigning triangles after vertices keeps Unity's index check against
        // the new vertex array, not the old one.
        childObject.meshFilter.mesh.Clear();
        childObject.meshFilter.mesh.vertices = layer.verts.ToArray();
        childObject.meshFilter.mesh.normals = layer.normals.ToArray();
        childObject.meshFilter.mesh.uv = layer.uvs.ToArray();
        childObject.meshFilter.mesh.colors32 = layer.colours.ToArray();
        childObject.meshFilter.mesh.triangles = layer.indices.ToArray();
        childObject.meshFilter.mesh.uv2 = layer.uv2s.ToArray();
        childObject.mnVerts = layer.verts.Count;
        childObject.mnTris = layer.verts.Count;
        childObject.meshRenderer.material = GetMaterial(layer.layerType);
    }

    /// <summary>
    /// Passed by ref so that a null mesh is replaced by a new one the caller receives, while an
    /// existing mesh is cleared and refilled in place.
    /// </summary>
    public void AddLayerToMesh(ref Mesh mesh, SegmentRendererLayer layer)
    {
        if (mesh == null)
        {
            mesh = new Mesh();
        }
        else
        {
            mesh.Clear();
        }
        mesh.vertices = layer.verts.ToArray();
        mesh.normals = layer.normals.ToArray();
        mesh.uv = layer.uvs.ToArray();
        mesh.colors32 = layer.colours.ToArray();
        mesh.triangles = layer.indices.ToArray();
        mesh.uv2 = layer.uv2s.ToArray();
    }

    /// <summary>
    /// layerType is ignored, so every kind of layer, water included, gets segmentMaterial.
    /// </summary>
    public Material GetMaterial(SegmentRendererLayerType layerType)
    {
        return segmentMaterial;
    }
}
