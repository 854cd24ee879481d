/*
 * Names the kinds of block data: cube data, entities, lighting and biome.
 */
using UnityEngine;

public enum DiskBlockTypes
{
    CubeData,
    Entities,
    Lighting,
    Biome,
}
