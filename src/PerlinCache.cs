/// <summary>
/// Scratch space for one segment's generation: the segment's 16^3 cubes and a border of one cube
/// on every side, indexed [x + 1, y + 1, z + 1] by the segment-local x, y, z.
/// </summary>
public class PerlinCache
{
	public const int SIZE = 18;

	public ushort[,,] maCubes = new ushort[SIZE, SIZE, SIZE];
	public ushort[,,] maCubeValues = new ushort[SIZE, SIZE, SIZE];
	/// <summary>
	/// Whether the segment itself (the border aside) holds anything but air.
	/// </summary>
	public bool mbHasContent;
}
