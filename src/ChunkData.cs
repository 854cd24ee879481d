public static class ChunkData
{
	/// <summary>
	/// Masks a world coordinate down to its place within a segment (0..15).
	/// </summary>
	public const int SEGMENT_WIDTH_MASK = SegmentCommon.SegmentSize - 1;
}
