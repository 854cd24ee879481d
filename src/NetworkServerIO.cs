/*
 * Handles the server side of the Steam P2P protocol. Incoming packets on the control, world data
 * and update channels are read into messageBuffer and dispatched by the int packet type at their
 * start. Only Hello and Auth are acted on: Hello is checked against the network version and
 * serverThread.AddPending, and Auth is checked for a matching sender and a token that fits before
 * serverThread.BeginAuthentication. Each reply resets the stream, writes an int type and its
 * fields, and is then sent as the bytes up to the stream position.
 */
using UnityEngine;
using System.IO;
using System.Net.Sockets;
using ManagedSteam;
using ManagedSteam.SteamTypes;

/// <summary>
/// One shared 1 MB buffer is used for both reading and writing, so a send must not overlap with
/// reading a packet; all calls run on one thread or hold this object's lock.
/// </summary>
public class NetworkServerIO
{
	public const int MESSAGE_BUFFER_SIZE = 1024*1024; // 1 mb

	private byte[] messageBuffer;
	/// <summary>
	/// Byte count of the packet being handled; the stream's length stays the whole buffer, so
	/// ReadAuth checks against this value.
	/// </summary>
	private uint messageLength;
	/// <summary>
	/// Wraps the fixed array, so it cannot grow; writing past 1 MB throws NotSupportedException.
	/// </summary>
	private MemoryStream memStream;
	private BinaryReader reader;
	private BinaryWriter writer;

	/// <summary>
	/// Called once per packet with the peeked size and the sender.
	/// </summary>
	private delegate void DispatchMessage( uint messageSize, SteamID remoteID );

	NetworkServerThread serverThread;

	public NetworkServerIO (NetworkServerThread serverThread)
	{
		this.serverThread = serverThread;

		this.messageBuffer = new byte[MESSAGE_BUFFER_SIZE];
		this.memStream = new MemoryStream (this.messageBuffer);
		this.reader = new BinaryReader (this.memStream);
		this.writer = new BinaryWriter (this.memStream);
	}

	private void ResetStream()
	{
		// Moves only the position; old bytes stay, and the senders use the position as the end of
		// the new message.
		this.memStream.Seek(0, SeekOrigin.Begin);
	}

	private void SendVersionMismatch( SteamID steamRemoteID )
	{
		ResetStream ();
		// Carries the server's own version string after the type.
		writer.Write((int)NetworkServerPacketType.VersionMismatch);
		writer.Write (NetworkManager.NETWORK_VERSION);
		SendReliable (steamRemoteID, NetworkManager.CONTROL_CHANNEL);
	}

	private void SendServerFull( SteamID steamRemoteID )
	{
		ResetStream();
		writer.Write((int)NetworkServerPacketType.ServerFull);
		// Carries the server's player limit after the type.
		writer.Write (this.serverThread.mnMaxPlayerCount);
		SendReliable (steamRemoteID, NetworkManager.CONTROL_CHANNEL);
	}

	private void SendServerInfo( SteamID steamRemoteID )
	{
		ResetStream();
		// Field order is Steam ID as ulong, name as a length-prefixed string, then the secure
		// flag; the client must read them in this order.
		writer.Write((int)NetworkServerPacketType.ServerInfo);
		writer.Write ((ulong)this.serverThread.mSteamID.AsUInt64);
		writer.Write ((string)this.serverThread.mServerName);
		writer.Write ((bool)this.serverThread.mGameServer.Secure());
		SendReliable (steamRemoteID, NetworkManager.CONTROL_CHANNEL);
	}

	public void SendAuthResult( SteamID steamRemoteID, bool success, string reason )
	{
		ResetStream();
		writer.Write((int)NetworkServerPacketType.AuthResult);
		writer.Write (success);
		writer.Write (reason);
		SendReliable (steamRemoteID, NetworkManager.CONTROL_CHANNEL);
	}

	public void SendServerClosing( SteamID steamRemoteID, string reason )
	{
		ResetStream();
		writer.Write((int)NetworkServerPacketType.ServerClosing);
		writer.Write ((string)reason);
		SendReliable (steamRemoteID, NetworkManager.CONTROL_CHANNEL);
	}

	// ----------------------------------------------------------------------

	public bool ReadIncomingPackets()
	{
		// process set of received packets from clients

		bool processed = false;
		// Every channel is drained on each call because processed comes after the call in the ||
		// expressions.
		processed = this.ReadIncomingPackets(NetworkManager.CONTROL_CHANNEL, this.DispatchControlMessage);
		processed = this.ReadIncomingPackets(NetworkManager.WORLD_DATA_CHANNEL, this.DispatchWorldDataMessage) || processed;
		processed = this.ReadIncomingPackets(NetworkManager.UPDATE_CHANNEL, this.DispatchUpdateMessage) || processed;

		return processed;
	}

	private bool ReadIncomingPackets( int channel, DispatchMessage messageDelegate )
	{
		bool processed = false;
		uint messageSize;		
		// Loops until the channel has no packet waiting, so one call can handle many packets.
		while( Steamworks.SteamInterface.Networking.IsP2PPacketAvailable(out messageSize, channel) )
		{
			// read the packet
			uint outSize;
			SteamID outSteamID;
			Steamworks.SteamInterface.Networking.ReadP2PPacket(this.messageBuffer, out outSize, out outSteamID, channel);
			// The size read must match the size peeked; otherwise an AssertException ends
			// processing.
			if( outSize != messageSize )
				throw new AssertException("network wtf: Peek data size doesn't equal pop data size");

			// handle the packet
			this.messageLength = outSize;
			// Rewinds so the handler starts reading at the packet's type field.
			this.ResetStream();
			messageDelegate( messageSize, outSteamID );

			processed = true;
		}

		return processed;
	}
	
	private void DispatchControlMessage( uint messageSize, SteamID steamRemoteID )
	{
		// The first four bytes choose the handler; unknown types are logged and the packet is
		// dropped.
		int msgType = this.reader.ReadInt32();
		NetworkClientPacketType actualPacketType = (NetworkClientPacketType)msgType;
			
		switch( actualPacketType )
		{
			case NetworkClientPacketType.Hello:
				ReadHello( steamRemoteID );
				break;
			
			case NetworkClientPacketType.Auth:
				ReadAuth( steamRemoteID );
				break;
			
			default:
				Debug.LogWarning("Received unknown message type " + msgType + " on control channel");
				break;
		}
	}
	
	private void DispatchWorldDataMessage( uint messageSize, SteamID steamRemoteID )
	{
		int msgType = this.reader.ReadInt32();
		NetworkClientPacketType actualPacketType = (NetworkClientPacketType)msgType;
		
		switch( actualPacketType )
		{
			// Every type falls to the default case here, so world data packets are only logged.
			default:
				Debug.LogWarning("Received unknown message type " + msgType + " on world data channel");
				break;
		}
	}
	
	private void DispatchUpdateMessage( uint messageSize, SteamID steamRemoteID )
	{
		int msgType = this.reader.ReadInt32();
		NetworkClientPacketType actualPacketType = (NetworkClientPacketType)msgType;
		
		switch( actualPacketType )
		{
			// Every type falls to the default case here, so update packets are only logged.
			default:
				Debug.LogWarning("Received unknown message type " + msgType + " on update channel");
				break;
		}
	}

	// -------------------------------- NETWORK MESSAGE READERS

	private void ReadHello( SteamID steamRemoteID )
	{
		// decode the message
		string clientNetworkVersion = this.reader.ReadString();
		// An exact string match is needed; a mismatch gets a reply and then the session is closed.
		if( !clientNetworkVersion.Equals(NetworkManager.NETWORK_VERSION) )
		{
			// tell client that connection is rejected due to version mismatch
			this.SendVersionMismatch(steamRemoteID);
			Steamworks.SteamInterface.Networking.CloseP2PSessionWithUser(steamRemoteID);
			return;
		}

		// AddPending returning false is treated as a full server: a reply is sent, then the
		// session is closed.
		if( !this.serverThread.AddPending( steamRemoteID ) ) 
		{
			// tell client that we're full
			this.SendServerFull(steamRemoteID);
			Steamworks.SteamInterface.Networking.CloseP2PSessionWithUser(steamRemoteID);
			return;
		}

		// A reply with server info means the client was accepted as pending and should now send
		// Auth.
		this.SendServerInfo(steamRemoteID);
	}

	private void ReadAuth( SteamID steamRemoteID )
	{
		// The ID inside the message must equal the packet's sender, otherwise a NetworkException
		// is thrown.
		SteamID remoteID = new SteamID( this.reader.ReadUInt64() );
		if( remoteID != steamRemoteID )
		{
			throw new NetworkException("Message source does not match given client steam ID");
		}

		uint tokenSize = this.reader.ReadUInt32();
		// Bytes left after type, ID and size: a 50-byte packet leaves 50 - 16 = 34, so a token
		// size of 40 throws and 34 is read.
		long remaining = (long)this.messageLength - this.memStream.Position;
		if( remaining < 0 || tokenSize > remaining )
		{
			throw new NetworkException("Auth token size exceeds message length");
		}
		// The cast is within range because tokenSize is at most the remaining bytes, which fit in
		// the 1 MB buffer.
		byte[] token = this.reader.ReadBytes( (int)tokenSize );
		
		this.serverThread.BeginAuthentication(steamRemoteID, token);
	}

	// -------------------------------- SENDERS

	public bool SendReliable(SteamID steamID, int channel)
	{
		// The message written since the last ResetStream ends at the current position.
		long bufferSize = this.memStream.Position;
		
		// Copied into an array of exact length so only this message goes out.
		byte[] buffer = new byte[bufferSize];
		System.Array.Copy( this.messageBuffer, buffer, bufferSize );

		if( !Steamworks.SteamInterface.Networking.SendP2PPacket(steamID, buffer, P2PSend.Reliable, channel) )
		{
			Debug.LogWarning("Client Network IO: Failed to send reliable message");
			return false;
		}
		return true;
	}
	
	public bool SendAllReliable(int channel)
	{
		long bufferSize = this.memStream.Position;
		
		byte[] buffer = new byte[bufferSize];
		System.Array.Copy( this.messageBuffer, buffer, bufferSize );
		
		// The same bytes go to each connection; a failed send is skipped and the method still
		// returns true.
		foreach( NetworkServerConnection connection in this.serverThread.connections )
		{
			if( !Steamworks.SteamInterface.Networking.SendP2PPacket(connection.mSteamID, buffer, P2PSend.Reliable, channel) )
			{
			}
		}
		
		return true;
	}
	
	public bool SendUnreliable(SteamID steamID, int channel)
	{
		long bufferSize = this.memStream.Position;
		
		byte[] buffer = new byte[bufferSize];
		System.Array.Copy( this.messageBuffer, buffer, bufferSize );

		// Same as SendReliable but with unreliable delivery.
		if( !Steamworks.SteamInterface.Networking.SendP2PPacket(steamID, buffer, P2PSend.Unreliable, channel) )
		{
			Debug.LogWarning("Client Network IO: Failed to send reliable message");
			return false;
		}
		return true;
	}
	
	public bool SendAllUnreliable(int channel)
	{
		long bufferSize = this.memStream.Position;
		
		byte[] buffer = new byte[bufferSize];
		System.Array.Copy( this.messageBuffer, buffer, bufferSize );
		
		// Same as SendAllReliable but unreliable; failures are skipped and true is returned.
		foreach( NetworkServerConnection connection in this.serverThread.connections )
		{
			if( !Steamworks.SteamInterface.Networking.SendP2PPacket(connection.mSteamID, buffer, P2PSend.Unreliable, channel) )
			{
			}
		}
		
		return true;
	}
}
