/// <summary>
/// The surface band in creative: gentle ground (ePerlinMethods.Standard) of grass over three cubes
/// of dirt over rock, with injections (trees, and in creative other structures) on the grass as
/// often as WorldData.meTreeLevel asks.
/// </summary>
public class CreativeSurfaceGenerator : LayerGenerator
{
	protected byte mnPerlinMethod = ePerlinMethods.Standard;

	// Chance of an injection on a grass column, by WorldData.eTreeLevel.
	static readonly float[] maInjectionChance = { 0f, 0.002f, 0.002f, 0.005f, 0.01f, 0.03f };

	public override void GenerateCubes(Segment s, TerrainGenerator parent, PerlinCache cache)
	{
		base.GenerateCubes(s, parent, cache);
		float lrChance = maInjectionChance[(int)WorldData.meTreeLevel];
		// Survival injects only trees, and eNone has none.
		if(lrChance <= 0f || (WorldScript.meGameMode == eGameMode.eSurvival && WorldData.meTreeLevel == WorldData.eTreeLevel.eNone))
		{
			return;
		}
		long lnX = s.baseX - WorldScript.mDefaultOffset;
		long lnY = s.baseY - WorldScript.mDefaultOffset;
		long lnZ = s.baseZ - WorldScript.mDefaultOffset;
		for(int x = 0; x < 16; x++)
		{
			for(int z = 0; z < 16; z++)
			{
				long lnSurface = GetSurfaceHeight(parent, lnX + x, lnZ + z);
				if(lnSurface >= lnY && lnSurface < lnY + 16 && parent.GetChance(lnX + x, lnZ + z, 1) < lrChance)
				{
					GameManager.instance.mInjectionManager.InjectEntity(s, s.baseX + x, s.baseY + (lnSurface - lnY) + 1, s.baseZ + z,
						parent.GetChance(lnX + x, lnZ + z, 2));
				}
			}
		}
	}

	protected override long GetSurfaceHeight(TerrainGenerator parent, long x, long z)
	{
		return parent.GetSurfaceHeight(x, z, mnPerlinMethod);
	}

	protected override ushort GetCube(TerrainGenerator parent, long x, long y, long z, long surface, out ushort value)
	{
		value = 0;
		if(y > surface)
		{
			return eCubeTypes.Air;
		}
		if(y == surface)
		{
			return eCubeTypes.Grass;
		}
		return y >= surface - 3 ? eCubeTypes.Dirt : eCubeTypes.Rock;
	}
}
