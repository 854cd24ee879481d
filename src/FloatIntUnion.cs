/*
 * Overlays a float and an int on the same four bytes, so writing f exposes its bit pattern through
 * tmp.
 */
using UnityEngine;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit, Size=4)]
public struct FloatIntUnion
{
    [FieldOffset(0)]
    public float f;

    [FieldOffset(0)]
    public int tmp;
}
