/// <summary>
/// Holds one pending request for a segment at x, y, z on behalf of a machine frustrum.
/// </summary>
public class SegmentCreationRequest
{
    public MachineFrustrum frustrum;
    public long x;
    public long y;
    public long z;
    /// <summary>
    /// Set for a drop of the segment at x, y, z from the frustrum instead.
    /// </summary>
    public bool drop;
}
