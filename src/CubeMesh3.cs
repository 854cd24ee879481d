/// <summary>
/// Face bits of a cube, as the block picker reports the face it hit; they share the low six
/// bits of CubeData.meFlags with CubeHelper's face bits.
/// </summary>
public static class CubeMesh3
{
	public const int FACE_TOP = 1;
	public const int FACE_BASE = 2;
	public const int FACE_FRONT = 4;	// +z
	public const int FACE_BACK = 8;		// -z
	public const int FACE_LEFT = 16;	// -x
	public const int FACE_RIGHT = 32;	// +x
}
