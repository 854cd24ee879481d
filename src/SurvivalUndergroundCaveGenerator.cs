/// <summary>
/// The cavern bands: rock with ore seams and tunnels, hollowed by large caverns.
/// </summary>
public class SurvivalUndergroundCaveGenerator : SurvivalUnderGroundGenerator
{
	protected override ushort GetCube(TerrainGenerator parent, long x, long y, long z, long surface, out ushort value)
	{
		if(parent.IsCavern(x, y, z))
		{
			value = 0;
			return eCubeTypes.Air;
		}
		return base.GetCube(parent, x, y, z, surface, out value);
	}
}
