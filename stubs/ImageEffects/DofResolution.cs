// Stand-in for the engine's depth-of-field image effect's resolution setting.
public enum DofResolution
{
    Medium,
    High,
}
