public static class SegmentCommon
{
	/// <summary>
	/// Cubes along each side of a segment.
	/// </summary>
	public const int SegmentSize = 16;
}
