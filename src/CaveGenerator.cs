/// <summary>
/// The deep bands: plain rock hollowed by large caverns.
/// </summary>
public class CaveGenerator : LayerGenerator
{
	protected override ushort GetCube(TerrainGenerator parent, long x, long y, long z, long surface, out ushort value)
	{
		value = 0;
		return parent.IsCavern(x, y, z) ? eCubeTypes.Air : eCubeTypes.Rock;
	}
}
