using UnityEngine;

/// <summary>
/// Meshes custom (detail) blocks from their designs into a layer group, and turns the orientation
/// flags of the blocks that use them (CubeHelper.UsesOrientation) into rotations.
///
/// Orientation flags, as LocalPlayerScript.BuildOrDelete packs them: the low six bits hold the face
/// code PlayerBlockPicker picked, the direction from the block built against to the new block
/// (1 -y, 2 +y, 4 +z, 8 -z, 16 -x, 32 +x); the design's up points that way. Bits 6-7 hold quarter
/// turns about that axis, counted as GetOrientationFlags counts them, so that the design's forward
/// (+z) points along the view the player built with: on a floor (2) turn 0 is +z, 1 is +x, 2 is -z
/// and 3 is -x. Flags with no single face code are taken as a floor.
/// </summary>
public class SegmentCustomRenderer
{
    private static readonly byte[] maFaceBits = { CubeHelper.TOP, CubeHelper.BOT, CubeHelper.NORTH, CubeHelper.SOUTH, CubeHelper.WEST, CubeHelper.EAST };
    private static readonly Vector3[] maNormals = { Vector3.up, Vector3.down, Vector3.forward, Vector3.back, Vector3.right, Vector3.left };

    /// <summary>
    /// Unit cube corners (x + 2y + 4z) of each face above, in the vertex order and with the UV
    /// corners of SegmentMeshRenderer's Add...Face.
    /// </summary>
    private static readonly int[] maCorners = { 2, 3, 6, 7, 0, 4, 1, 5, 6, 7, 4, 5, 2, 0, 3, 1, 3, 1, 7, 5, 2, 6, 0, 4 };

    private SegmentMeshRenderer mParent;

    public SegmentCustomRenderer(SegmentMeshRenderer parent)
    {
        mParent = parent;
    }

    /// <summary>
    /// A slot whose design file is not read yet is queued for loading; once it is loaded,
    /// CustomObjectManager rebuilds the segments that hold customs. Empty designs draw nothing.
    /// </summary>
    public SegmentCustomRenderState GetRenderState(ushort cube)
    {
        int designId = CustomObjectManager.instance.GetDesignIDFromCube(cube);
        if (designId == CustomObjectManager.NO_DESIGN)
        {
            return SegmentCustomRenderState.NoDesign;
        }
        if (designId == CustomObjectManager.DESIGN_NOT_LOADED)
        {
            CustomObjectManager.instance.QueueLoadBuildableSlot(cube);
            return SegmentCustomRenderState.NotLoaded;
        }
        CustomObjectDesign design = CustomObjectManager.instance.GetDesign(designId);
        if (design == null)
        {
            return SegmentCustomRenderState.Skipped;
        }
        if (design.mbIsDynamic)
        {
            return SegmentCustomRenderState.Dynamic;
        }
        return design.mbIsStatic ? SegmentCustomRenderState.Static : SegmentCustomRenderState.Skipped;
    }

    /// <summary>
    /// Adds dim^3 cubes (index (y * dim + z) * dim + x, as Workshop.FetchContent fills them) as one
    /// block whose lowest corner is at (x, y, z), taking every stride-th cube on each axis at stride
    /// times the size. Nothing lights these meshes, so they are given full sun.
    /// </summary>
    public void AddCustom(SegmentLayerGroup group, float x, float y, float z, ushort[] cubes, byte[] flags, ushort[] values, int stride, int dim, bool unified)
    {
        AddDesign(group, new Vector3(x + 0.5f, y + 0.5f, z + 0.5f), Quaternion.identity, Vector3.one,
                  cubes, flags, values, stride, dim, unified, new Color32(255, 0, 0, 255));
    }

    /// <summary>
    /// Adds the static custom block at (x, y, z) of the group's segment from its design, turned by
    /// its orientation flags, sized by the design and lit by the block's own light levels.
    /// </summary>
    public void AddCustomSlot(SegmentLayerGroup group, int x, int y, int z, ushort cube, ref CubeData data, ushort[] cubes27, CubeData[] data27)
    {
        CustomObjectDesign design = CustomObjectManager.instance.GetDesignFromCube(cube);
        if (design == null)
        {
            return;
        }
        Color32 light = new Color32((byte)(data.mSunLightLevel * 17), (byte)(data.mTorchLightLevel * 17), (byte)(data.mLavaLightLevel * 17), 255);
        AddDesign(group, new Vector3(x + 0.5f, y + 0.5f, z + 0.5f), GetRotationQuaternion(data.meFlags), design.GetScale(),
                  design.maCubes, design.maFlags, design.maValues, 1, design.mnDim, design.mbUnifiedTexture, light);
    }

    /// <summary>
    /// Emits the open faces of each design cube as SegmentMeshRenderer does for terrain, about the
    /// block centre. A unified design spreads each tile over the whole block face; otherwise every
    /// design cube shows whole tiles.
    /// </summary>
    private void AddDesign(SegmentLayerGroup group, Vector3 centre, Quaternion rotation, Vector3 scale, ushort[] cubes, byte[] flags,
                           ushort[] values, int stride, int dim, bool unified, Color32 light)
    {
        TerrainUVCoord uvCoord = mParent.segmentUVCoord;
        Vector3 half = new Vector3(0.5f, 0.5f, 0.5f);
        float size = (float)stride / dim;
        for (int cy = 0; cy < dim; cy += stride)
        {
            for (int cz = 0; cz < dim; cz += stride)
            {
                for (int cx = 0; cx < dim; cx += stride)
                {
                    int index = (cy * dim + cz) * dim + cx;
                    ushort cube = cubes[index];
                    byte faces = flags[index];
                    // As in RenderSegment, oriented types hold an orientation rather than faces.
                    if ((faces & CubeHelper.FACEMASK) == 0 || CubeHelper.UsesOrientation(cube))
                    {
                        continue;
                    }
                    group.SelectLayer(cube);
                    ushort value = values[index];
                    Vector2 paint = new Vector2(CubeHelper.IsColorised(cube) ? value / 4096f : 4095f / 4096f, 0f);
                    Vector3 origin = new Vector3(cx, cy, cz) * size;

                    for (int face = 0; face < 6; face++)
                    {
                        if (!CubeHelper.ShouldRenderFacet(faces, maFaceBits[face]))
                        {
                            continue;
                        }
                        int texId = face == 0 ? TerrainData.GetTopTexture(cube, value)
                                  : face == 1 ? TerrainData.GetBottomTexture(cube, value)
                                  : TerrainData.GetSideTexture(cube, value);
                        Rect sprite = uvCoord.GetSprite(texId);

                        if (group.currentLayer.verts.Count >= SegmentMeshRenderer.VERTEX_LIMIT)
                        {
                            group.BumpLayer();
                        }
                        SegmentRendererLayer layer = group.currentLayer;
                        int first = layer.verts.Count;
                        Vector3 normal = rotation * maNormals[face];
                        for (int i = 0; i < 4; i++)
                        {
                            int corner = maCorners[face * 4 + i];
                            Vector3 unit = new Vector3(corner & 1, (corner >> 1) & 1, corner >> 2);
                            Vector3 local = origin + unit * size;
                            // u runs along x (along z on the x faces); v along z on top and bottom,
                            // down the side faces.
                            Vector3 t = unified ? local : unit;
                            float u = face < 4 ? t.x : t.z;
                            float v = face < 2 ? t.z : 1f - t.y;

                            layer.verts.Add(centre + rotation * Vector3.Scale(local - half, scale));
                            layer.uvs.Add(new Vector2((sprite.x + u * sprite.width) / uvCoord.mnAtlasWidth,
                                                      (sprite.y + v * sprite.height) / uvCoord.mnAtlasHeight));
                            layer.colours.Add(light);
                            layer.normals.Add(normal);
                            layer.uv2s.Add(paint);
                        }
                        // Same winding as SegmentMeshRenderer.AddFace.
                        layer.indices.Add(first);
                        layer.indices.Add(first + 2);
                        layer.indices.Add(first + 3);
                        layer.indices.Add(first + 3);
                        layer.indices.Add(first + 1);
                        layer.indices.Add(first);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The design's up goes to the face code's direction and its forward to the turn's direction
    /// (see the class notes). The faces facing z turn the other way about their axis, as
    /// GetOrientationFlags swaps turns 1 and 3 for them.
    /// </summary>
    public static Quaternion GetRotationQuaternion(byte flags)
    {
        float turn = 90f * (flags >> CubeHelper.ORIENTATION_SHIFT);
        switch (flags & CubeHelper.FACEMASK)
        {
            case 1:
                return Quaternion.AngleAxis(180f, Vector3.forward) * Quaternion.AngleAxis(turn, Vector3.up);
            case 4:
                return Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.AngleAxis(-turn, Vector3.up);
            case 8:
                return Quaternion.AngleAxis(-90f, Vector3.right) * Quaternion.AngleAxis(-turn, Vector3.up);
            case 16:
                return Quaternion.AngleAxis(90f, Vector3.forward) * Quaternion.AngleAxis(turn, Vector3.up);
            case 32:
                return Quaternion.AngleAxis(-90f, Vector3.forward) * Quaternion.AngleAxis(turn, Vector3.up);
        }
        return Quaternion.AngleAxis(turn, Vector3.up);
    }

    /// <summary>
    /// A quarter turn about +y, as CopyPasteManager.UpdateRotate moves the cubes (+z to +x, +x to -z).
    /// </summary>
    public static byte RotateCW(byte flags)
    {
        return Reorient(flags, Quaternion.AngleAxis(90f, Vector3.up), Vector3.one);
    }

    public static byte FlipX(byte flags)
    {
        return Reorient(flags, Quaternion.identity, new Vector3(-1f, 1f, 1f));
    }

    public static byte FlipY(byte flags)
    {
        return Reorient(flags, Quaternion.identity, new Vector3(1f, -1f, 1f));
    }

    public static byte FlipZ(byte flags)
    {
        return Reorient(flags, Quaternion.identity, new Vector3(1f, 1f, -1f));
    }

    /// <summary>
    /// Turns, then mirrors, the block's up and forward and returns the flags that give them. A
    /// design cannot be mirrored itself, so a flip mirrors where it points.
    /// </summary>
    private static byte Reorient(byte flags, Quaternion turn, Vector3 mirror)
    {
        Quaternion q = GetRotationQuaternion(flags);
        Vector3 up = Vector3.Scale(turn * (q * Vector3.up), mirror);
        Vector3 forward = Vector3.Scale(turn * (q * Vector3.forward), mirror);
        for (int face = 0; face < 6; face++)
        {
            for (int n = 0; n < 4; n++)
            {
                byte result = (byte)((1 << face) | (n << CubeHelper.ORIENTATION_SHIFT));
                Quaternion r = GetRotationQuaternion(result);
                if (Vector3.Dot(r * Vector3.up, up) > 0.5f && Vector3.Dot(r * Vector3.forward, forward) > 0.5f)
                {
                    return result;
                }
            }
        }
        return flags;
    }
}
