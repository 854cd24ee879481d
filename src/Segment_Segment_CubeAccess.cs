/*
 * Cube lookups for a segment's 4096 cells, stored y-major as index = y*256 + z*16 + x on
 * coordinates relative to the segment base. The checked getters take world coordinates and guard
 * against state. The NoChecking variants take relative 0..15 ints, need allocated arrays, and
 * index them directly.
 */
using UnityEngine;

public partial class Segment {
    public int GetIndex(long x, long y, long z) {
        int lRelX = (int)(x - baseX);
        int lRelY = (int)(y - baseY);
        int lRelZ = (int)(z - baseZ);
        // Example: relative (3, 1, 2) gives 256 + 32 + 3 = 291. Values outside 0..15 give wrong or
        // out-of-range indices.
        return (lRelY << 8) + (lRelZ << 4) + (lRelX);
    }

    public ushort GetCube(long x, long y, long z) {
        if (!mbInitialGenerationComplete || mbDestroyed) {
            return 0;
        }
        if (mbIsEmpty) {
            // An empty segment has no arrays, so it reports 1, the type PopulateEmptySegment
            // writes into every cell.
            return 1;
        }

        return maCubes[GetIndex(x, y, z)];
    }

    public CubeData GetCubeData(long x, long y, long z) {
        if (!mbInitialGenerationComplete || mbDestroyed || mbIsEmpty) {
            return new CubeData();
        }

        return maCubeData[GetIndex(x, y, z)];
    }

    public ushort GetCubeNoChecking(int x, int y, int z) {
        return maCubes[(y << 8) + (z << 4) + (x)];
    }

    public CubeData GetCubeDataNoChecking(int x, int y, int z) {
        return maCubeData[(y << 8) + (z << 4) + (x)];
    }

    /// <summary>
    /// Reads both arrays using a single index computation.
    /// </summary>
    public void GetCubeDataNoChecking(int x, int y, int z, out ushort cubeType, out CubeData cubeData) {
        int ind = (y << 8) + (z << 4) + (x);
        cubeType = maCubes[ind];
        cubeData = maCubeData[ind];
    }

    public void SetCubeValueNoChecking(int x, int y, int z, ushort lData) {
        maCubeData[(y << 8) + (z << 4) + (x)].mValue = lData;
    }

    public void SetCubeTypeNoChecking(int x, int y, int z, ushort lType) {
        maCubes[(y << 8) + (z << 4) + (x)] = lType;
    }

    public void SetCubeTypeNoChecking(int x, int y, int z, ushort lType, ushort val) {
        int ind = (y << 8) + (z << 4) + (x);
        maCubes[ind] = lType;
        maCubeData[ind].mValue = val;
    }

    public void SetFlagsNoChecking(int x, int y, int z, byte flags) {
        maCubeData[(y << 8) + (z << 4) + (x)].meFlags = flags;
    }
}
