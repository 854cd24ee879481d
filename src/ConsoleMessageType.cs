/// <summary>
/// Valid types for a stream line of text in the Console output
/// </summary>
public enum ConsoleMessageType
{
	/// <summary>
	/// Log is 0 and is the default for an unset message type.
	/// </summary>
	Log,
    Warning,
    Error,
    Trace,          // stack dump / exception report
    Special
}
