/// <summary>
/// Rock with ore seams, and tunnels as wide as WorldData.meCaveType asks.
/// </summary>
public class SurvivalUnderGroundGenerator : LayerGenerator
{
	protected override ushort GetCube(TerrainGenerator parent, long x, long y, long z, long surface, out ushort value)
	{
		value = 0;
		if(parent.IsTunnel(x, y, z, WorldData.meCaveType))
		{
			return eCubeTypes.Air;
		}
		return parent.GetRock(x, y, z, out value);
	}
}
