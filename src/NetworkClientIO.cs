/*
 * Client side of a Steam peer-to-peer link that builds outgoing messages and dispatches incoming
 * ones. One 1 MiB byte array backs a MemoryStream shared by a BinaryReader and a BinaryWriter.
 * Each send is ResetStream, then the writes, then SendReliable or SendUnreliable, which copies the
 * bytes written so far to the server set by SetServer. ReadIncomingPackets drains channels 0 to 2,
 * reads each packet into that same array, rewinds it, and hands it to the channel's dispatcher,
 * which reports results to the NetworkClientThread. A message must be fully read before the next
 * is written, because both use the same bytes and position.
 */
using UnityEngine;
using System;
using System.IO;
using ManagedSteam.SteamTypes;
using static Steamworks;

public class NetworkClientIO
{	
	public const int MESSAGE_BUFFER_SIZE = 1024*1024; // send buffer
	
	private byte[] messageBuffer;
	private MemoryStream memStream;
	private BinaryReader reader;
	private BinaryWriter writer;
	
	private SteamID server;
	
	private NetworkClientThread clientThread;
	
	/// <summary>
	/// Signature shared by the three per-channel dispatchers; they read the message body from
	/// reader, not from the arguments.
	/// </summary>
	private delegate void DispatchMessage (uint messageSize, SteamID remoteID);
	
	public NetworkClientIO(NetworkClientThread clientThread)
	{
		this.clientThread = clientThread;
		messageBuffer = new byte[MESSAGE_BUFFER_SIZE];
		memStream = new MemoryStream(messageBuffer);
		reader = new BinaryReader(memStream);
		writer = new BinaryWriter(memStream);
	}
	
	public void SetServer (SteamID server)
	{
		this.server = server;
	}
	
	private void ResetStream ()
	{
		// Only rewinds the stream. Bytes from a longer earlier message stay in the array, so the
		// send methods cut each message off at the current position.
		memStream.Seek (0, SeekOrigin.Begin);
	}
	
	public void SendHello ()
	{		
		ResetStream();
		writer.Write((int)NetworkClientPacketType.Hello);
		// BinaryWriter writes the string with a length prefix: one prefix byte plus 7 characters,
		// so the Hello message is 4 + 8 = 12 bytes.
		writer.Write("0.0.0.0");
		
		if (SendReliable(0))
		{		
			Debug.Log ("Sent Hello message");
		}
	}
	
	public void SendAuth(SteamID clientID, byte[] token, uint tokenLength)
	{
		ResetStream();
		
		writer.Write((int)NetworkClientPacketType.Auth);
		// Auth layout is a 4-byte type, an 8-byte Steam ID, a 4-byte token length, then that many
		// token bytes; a 100-byte token gives 116 bytes.
		writer.Write(clientID.AsUInt64);
		writer.Write(tokenLength);
		writer.Write(token, 0, (int)tokenLength);
		
		if (SendReliable(0))
		{
			Debug.Log("Sent Auth message");
		}
	}
	
	public bool SendReliable (int channel)
	{
		// The position after writing marks the message end, so only bytes 0 up to Position are
		// copied and sent.
		long messageEnd = memStream.Position;
		byte[] msg = new byte[messageEnd];
		Array.Copy(messageBuffer, msg, messageEnd);

		// When Steam refuses the send, this logs a warning and returns false; SendHello and
		// SendAuth log only on success.
		if (Steamworks.SteamInterface.Networking.SendP2PPacket (server, msg, P2PSend.Reliable, channel))
		{
			return true;
		}
		
		Debug.LogWarning ("Client Network IO: Failed to send reliable message");
		return false;
	}
	
	public bool SendUnreliable (int channel)
	{
		long messageEnd = memStream.Position;
		byte[] msg = new byte[messageEnd];
		Array.Copy(messageBuffer, msg, messageEnd);
		
		if (Steamworks.SteamInterface.Networking.SendP2PPacket (server, msg, P2PSend.Unreliable, channel))
		{
			return true;
		}
		
		Debug.LogWarning ("Client Network IO: Failed to send reliable message");
		return false;
	}

	public bool ReadIncomingPackets()
	{
		bool receivedSomething = false;
		
		receivedSomething = ReadIncomingPackets(0, new DispatchMessage(DispatchControlMessage));
		// The new read is on the left of || so it always runs. With the operands swapped,
		// short-circuiting would skip channels 1 and 2 whenever channel 0 had data.
		receivedSomething = ReadIncomingPackets(1, new DispatchMessage(DispatchWorldDataMessage)) || receivedSomething;
		receivedSomething = ReadIncomingPackets(2, new DispatchMessage(DispatchUpdateMessage)) || receivedSomething;
		
		return receivedSomething;
	}
	
	private bool ReadIncomingPackets (int channel, DispatchMessage messageDelegate) 
	{	
		bool receivedSomething = false;
		
		uint packetSize;
	
		// Loops until the channel is empty, so one call processes every queued packet on that
		// channel.
		while (SteamInterface.Networking.IsP2PPacketAvailable(out packetSize, channel))
		{
			// since steam can only store one message at a time on each channel, we need to
			// dispatch any pending incoming message immediately so we can overwrite it with the next one.

			uint bytesRead;
			SteamID steamRemoteID;

			SteamInterface.Networking.ReadP2PPacket(messageBuffer, out bytesRead, out steamRemoteID, channel);

			// A size mismatch between the peek and the read stops the whole drain with a
			// NetworkException.
			if (bytesRead != packetSize)
			{
				throw new NetworkException("network wtf: Peek data size doesn't equal pop data size");
			}

			// Rewinds so the dispatcher's reader starts at the packet's first byte, which is the
			// 4-byte type.
			ResetStream();
			messageDelegate(packetSize, steamRemoteID);// dispatch the message
			receivedSomething = true;
		}
		
		return receivedSomething;
	}
	
	private void DispatchControlMessage (uint messageSize, SteamID steamRemoteID)
	{
		// Control messages are a 4-byte type followed by type-specific fields; unknown types only
		// log a warning.
		int packetType = reader.ReadInt32();
		
		switch ((NetworkServerPacketType)packetType)
		{
		case NetworkServerPacketType.ServerInfo:
			ReadServerInfo(steamRemoteID);	
			break;
		case NetworkServerPacketType.AuthResult:
			clientThread.HandleReceiveAuthenticationResponse(reader.ReadBoolean(), reader.ReadString());
			break;
		case NetworkServerPacketType.ServerClosing:
			Debug.Log ("Received ServerClosing message: " + reader.ReadString());
			clientThread.Disconnect();
			break;
		case NetworkServerPacketType.ServerFull:
			clientThread.Disconnect();
			// The field after the type is the player count shown in the connection message.
			NetworkManager.ConnectionInfoMessage = "Server is full (" + reader.ReadInt32() + " players)";
			Debug.Log (NetworkManager.ConnectionInfoMessage);
			break;
		case NetworkServerPacketType.VersionMismatch:
			clientThread.Disconnect();
			NetworkManager.ConnectionInfoMessage = "Version mismatch: server runs " + reader.ReadString() + ", this game " + NetworkManager.NETWORK_VERSION;
			Debug.Log (NetworkManager.ConnectionInfoMessage);
			break;
		default:
			Debug.LogWarning ("Received unknown message type " + packetType + " on control channel");
			break;
		}
	}
	
	private void DispatchWorldDataMessage (uint messageSize, SteamID steamRemoteID)
	{
		int packetType = reader.ReadInt32();
		
		// This switch has only a default case, so every world data message is logged as unknown.
		switch ((NetworkServerPacketType)packetType)
		{
		
		default:
			Debug.LogWarning ("Received unknown message type " + packetType + " on world data channel");
			break;
		}
	}
	
	private void DispatchUpdateMessage (uint messageSize, SteamID steamRemoteID)
	{
		int packetType = reader.ReadInt32();
		
		// Like the world data channel, every update message currently falls to the default case
		// and is logged as unknown.
		switch ((NetworkServerPacketType)packetType)
		{
		
		default:
			Debug.LogWarning ("Received unknown message type " + packetType + " on update channel");
			break;
		}
	}
	
	private void ReadServerInfo (SteamID steamRemoteID)
	{
		Debug.Log ("Received ServerInfo message");
		
		// Reads the Steam ID, map name and auth flag in wire order before checking them. If the
		// reported ID differs from the packet's actual sender, this throws NetworkException
		// instead of notifying the client thread.
		SteamID reportedSteamID = new SteamID(reader.ReadUInt64());
		string mapName = reader.ReadString();
		bool needsAuth = reader.ReadBoolean();
		
		if (reportedSteamID != steamRemoteID)
		{
			throw new NetworkException("Reported server steam ID does not match sender!");
		}
		
		clientThread.HandleReceiveServerInfo(reportedSteamID, needsAuth, mapName);
	}
	
}
