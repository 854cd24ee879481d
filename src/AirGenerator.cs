/*
 * Layer generator that writes nothing into a segment: it logs any missing cache array and marks
 * the cache as empty.
 */
using UnityEngine;

public class AirGenerator : LayerGenerator
{
	public override void GenerateCubes(Segment s, TerrainGenerator parent, PerlinCache cache)
	{
		ushort[,,] laCubes = cache.maCubes;
		ushort[,,] laCubeValues = cache.maCubeValues;
		if(laCubes == null)
			Debug.Log ("Missing laCubes in GenerateCubes");
		if(laCubeValues == null)
			Debug.Log ("Missing laCubeValues in GenerateCubes");
		cache.mbHasContent = false;
	}
}
