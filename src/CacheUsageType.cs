#region enums

/// <summary>
/// cached webplayer usage types
/// </summary>
public enum CacheUsageType
{
    /// <summary>
    /// no cacheing (default)
    /// </summary>
    NoCache = 0,

    /// <summary>
    /// download compressed file and compress during play
    /// </summary>
    CompressDuringPlay,


    /// <summary>
    /// download compressed file and compress on exit
    /// </summary>
    CompressOnExit,

    /// <summary>
    /// copy compressed file directly to network cache
    /// </summary>
    CacheOnly
}

#endregion
