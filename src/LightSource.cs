/*
 * A light source at long world coordinates, with a sun, torch or lava channel and a byte
 * brightness.
 */
using UnityEngine;

public enum LightSourceChannel
{
	Sun = 0,
	Torch,
	Lava
};

public struct LightSource
{
	public long x;
	public long y;
	public long z;
	public LightSourceChannel channel;
	public byte brightness;
}
