/// <summary>
/// Solid rock; the Bedrock band and the void below it are bedrock.
/// </summary>
public class RockGenerator : LayerGenerator
{
	protected override ushort GetCube(TerrainGenerator parent, long x, long y, long z, long surface, out ushort value)
	{
		value = 0;
		return mLayer.mType >= BiomeLayerType.Bedrock ? eCubeTypes.Bedrock : eCubeTypes.Rock;
	}
}
