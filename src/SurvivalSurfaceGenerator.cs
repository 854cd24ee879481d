/// <summary>
/// The surface band in survival: hillier ground (ePerlinMethods.RidgedMF) whose rock carries ore
/// seams.
/// </summary>
public class SurvivalSurfaceGenerator : CreativeSurfaceGenerator
{
	public SurvivalSurfaceGenerator()
	{
		mnPerlinMethod = ePerlinMethods.RidgedMF;
	}

	protected override ushort GetCube(TerrainGenerator parent, long x, long y, long z, long surface, out ushort value)
	{
		ushort lType = base.GetCube(parent, x, y, z, surface, out value);
		return lType == eCubeTypes.Rock ? parent.GetRock(x, y, z, out value) : lType;
	}
}
