/*
 * An order at long world coordinates that names a cube type.
 */
using UnityEngine;

public struct MinionOrder
{
    public long mnX, mnY, mnZ;

    public eCubeTypes meType;
}
