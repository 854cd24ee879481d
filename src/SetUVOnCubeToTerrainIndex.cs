using UnityEngine;

/// <summary>
/// Dresses the held-block and schematic preview cubes: a block's atlas tiles on the cube mesh, or
/// the meshes of a custom design in the cube's place.
/// </summary>
public static class SetUVOnCubeToTerrainIndex
{
    public static Mesh[] customMeshes;
    public static Material[] customMaterials;

    private static Mesh mCubeMesh;
    private static Material mCubeMaterial;
    private static TerrainUVCoord mUVCoord = new TerrainUVCoord((int)TerrainUV.lnMatPix, (int)TerrainUV.lnMatPiy);

    /// <summary>
    /// The cube mesh's vertices for each face, as CollectableScript sets them: front, back, left and
    /// right (side texture), top, bottom; each in the UV corner order (0,0), (1,0), (0,1), (1,1).
    /// </summary>
    private static readonly int[] maFaceVerts = { 2, 3, 0, 1, 10, 11, 6, 7, 19, 17, 16, 18, 23, 21, 20, 22, 15, 13, 12, 14, 4, 5, 8, 9 };

    /// <summary>
    /// Keeps the object's cube mesh and material, which SetUV puts back after a custom design.
    /// </summary>
    public static void StoreCubeMesh(GameObject cube)
    {
        mCubeMesh = cube.GetComponent<MeshFilter>().mesh;
        mCubeMaterial = cube.GetComponent<MeshRenderer>().material;
    }

    public static void SetCustom(CustomObjectDesign design, GameObject cube)
    {
        SegmentMeshCreator.instance.RenderCustomDesign(design, ref customMeshes, ref customMaterials);
        cube.GetComponent<MeshFilter>().mesh = customMeshes[0];
        cube.GetComponent<MeshRenderer>().material = customMaterials[0];
    }

    /// <summary>
    /// Puts the block's top, side and bottom tiles on the cube mesh, in the layout the segment
    /// meshes use.
    /// </summary>
    public static void SetUV(int cubeType, ushort value, GameObject cube)
    {
        MeshFilter filter = cube.GetComponent<MeshFilter>();
        if (customMeshes != null && System.Array.IndexOf(customMeshes, filter.mesh) >= 0)
        {
            filter.mesh = mCubeMesh;
            cube.GetComponent<MeshRenderer>().material = mCubeMaterial;
        }
        Mesh mesh = filter.mesh;
        Vector2[] uvs = mesh.uv;
        for (int face = 0; face < 6; face++)
        {
            int texId = face == 4 ? TerrainData.GetTopTexture(cubeType, value)
                      : face == 5 ? TerrainData.GetBottomTexture(cubeType, value)
                      : TerrainData.GetSideTexture(cubeType, value);
            Rect sprite = mUVCoord.GetSprite(texId);
            for (int i = 0; i < 4; i++)
            {
                uvs[maFaceVerts[face * 4 + i]] = new Vector2((sprite.x + (i & 1) * sprite.width) / TerrainUV.lnMatPix,
                                                             (sprite.y + (i >> 1) * sprite.height) / TerrainUV.lnMatPiy);
            }
        }
        mesh.uv = uvs;
    }
}
