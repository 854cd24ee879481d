/*
 * Packet codes for each side, plus the connection's sequence of states.
 */
using UnityEngine;

public enum NetworkClientPacketType
{
	Error = 0,
	Hello,
	Auth,
	Unknown
}

public enum NetworkServerPacketType
{
    Error = 0,
    ServerInfo,
    AuthResult,
    ServerClosing,
    VersionMismatch = 101,
    ServerFull,
    AccessDenied,
	/// <summary>
	/// Counts on from AccessDenied, so it equals 104.
	/// </summary>
	Unknown
}

public enum NetworkState
{
    Connecting = 0,
    Handshake,
    Loading,
    Playing,
    Closing
}
