/// <summary>
/// The face bits of CubeData.meFlags, as CubeHelper holds them.
/// </summary>
[System.Flags]
public enum CubeMeshFlags : byte
{
	Top = CubeHelper.TOP,
	Bottom = CubeHelper.BOT,
	North = CubeHelper.NORTH,
	South = CubeHelper.SOUTH,
	East = CubeHelper.EAST,
	West = CubeHelper.WEST,
}
