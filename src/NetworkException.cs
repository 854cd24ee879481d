using System;

/// <summary>
/// Thrown when a network message or the Steam session is not as expected.
/// </summary>
public class NetworkException : Exception {
	public NetworkException(string message) : base(message) { }
}
