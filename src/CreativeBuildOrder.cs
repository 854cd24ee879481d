/*
 * A build request at long world coordinates, unlike BuildOrder's byte coordinates, with type and
 * value.
 */
using UnityEngine;

public struct CreativeBuildOrder
{
	public long mnX, mnY, mnZ;
	public ushort mType, mValue;
};
