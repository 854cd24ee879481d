/// <summary>
/// Base of the generators that BiomeLayer gives each band. Generators work in cube coordinates
/// relative to WorldScript.mDefaultOffset, so the same seed gives the same cubes wherever the
/// segment is asked for.
/// </summary>
public class LayerGenerator
{
	public BiomeLayer mLayer;

	/// <summary>
	/// Fills the cache cube by cube through GetCube, each column with its surface height. The border
	/// rows above and below come from the generators of the segments there, which may be of another
	/// band, so the faces between bands are right.
	/// </summary>
	public virtual void GenerateCubes(Segment s, TerrainGenerator parent, PerlinCache cache)
	{
		long lnX = s.baseX - WorldScript.mDefaultOffset - 1;
		long lnY = s.baseY - WorldScript.mDefaultOffset - 1;
		long lnZ = s.baseZ - WorldScript.mDefaultOffset - 1;
		LayerGenerator lBelow = GetGenerator(lnY + 1 - 16);
		LayerGenerator lAbove = GetGenerator(lnY + 1 + 16);
		cache.mbHasContent = false;
		for(int x = 0; x < PerlinCache.SIZE; x++)
		{
			for(int z = 0; z < PerlinCache.SIZE; z++)
			{
				long lnSurface = GetSurfaceHeight(parent, lnX + x, lnZ + z);
				for(int y = 0; y < PerlinCache.SIZE; y++)
				{
					LayerGenerator lGenerator = y == 0 ? lBelow : (y == 17 ? lAbove : this);
					long lnColumnSurface = lGenerator == this ? lnSurface : lGenerator.GetSurfaceHeight(parent, lnX + x, lnZ + z);
					ushort lnValue;
					ushort lType = lGenerator.GetCube(parent, lnX + x, lnY + y, lnZ + z, lnColumnSurface, out lnValue);
					cache.maCubes[x, y, z] = lType;
					cache.maCubeValues[x, y, z] = lnValue;
					if(lType != eCubeTypes.Air && x > 0 && x < 17 && y > 0 && y < 17 && z > 0 && z < 17)
					{
						cache.mbHasContent = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// The generator of the segment whose base is at the relative height y, as BiomeLayer.GetLayer.
	/// </summary>
	static LayerGenerator GetGenerator(long y)
	{
		for(int i = 0; i < BiomeLayer.Layers.Count; i++)
		{
			if(y < BiomeLayer.Layers[i].maxY && y >= BiomeLayer.Layers[i].minY)
			{
				return BiomeLayer.Layers[i].mGenerator;
			}
		}
		return BiomeLayer.Layers[0].mGenerator;
	}

	/// <summary>
	/// The height of the top cube of a column; below the surface band there is no surface.
	/// </summary>
	protected virtual long GetSurfaceHeight(TerrainGenerator parent, long x, long z)
	{
		return long.MaxValue;
	}

	/// <summary>
	/// The cube at a point; the base band (as AirGenerator's) holds nothing.
	/// </summary>
	protected virtual ushort GetCube(TerrainGenerator parent, long x, long y, long z, long surface, out ushort value)
	{
		value = 0;
		return eCubeTypes.Air;
	}
}
