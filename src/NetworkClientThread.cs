/*
 * Runs one Steam peer-to-peer client connection on its own thread. Start launches InternalUpdate,
 * which first calls InitClient to pick a target and then polls io for packets, sleeping up to 500
 * ms on threadKicker when a pass handles nothing, until mbQuit is set. A connection moves from
 * LocateServer (a ping whose callbacks lead to Connect or HandlePingFailed) to Connect (hello),
 * then HandleReceiveServerInfo (auth ticket sent), then HandleReceiveAuthenticationResponse
 * (Authenticated). Disconnect and HandlePingFailed end the loop by setting mbQuit and clearing
 * NetworkManager.instance.mClientThread; CloseClient then runs on the thread as it exits.
 */
using UnityEngine;
using System;
using System.Threading;
using System.Runtime.InteropServices;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using ManagedSteam.CallbackStructures;

public class NetworkClientThread
{
	/// <summary>
	/// 1048576 bytes is 1024*1024, the same size NetworkServerIO uses for its buffer.
	/// </summary>
	public const int MESSAGE_BUFFER_SIZE = 1048576;
	/// <summary>
	/// Size of the buffer that GetAuthSessionTicket writes the auth ticket into in
	/// HandleReceiveServerInfo.
	/// </summary>
	public const int TOKEN_BUFFER_SIZE = 1024;

	public Thread mThread;
	/// <summary>
	/// Auto-reset event: each Set wakes one WaitOne early and then resets, so several Sets between
	/// waits count as one wake-up.
	/// </summary>
	AutoResetEvent threadKicker;
	/// <summary>
	/// Read by the loop on each pass; set by CleanUp, Disconnect, HandlePingFailed and
	/// KillWithFire.
	/// </summary>
	bool mbQuit;

	/// <summary>
	/// Goes NotConnected, then Connecting (LocateServer or Connect), then Handshake (server info),
	/// and Closing after Disconnect.
	/// </summary>
	public eNetworkConnectionState mConnectionState;
	/// <summary>
	/// Goes NotConnected, then PendingAuthentication, then Authenticated; Disconnect and
	/// HandlePingFailed set it back to NotConnected.
	/// </summary>
	public eNetworkConnectionSteamState mSteamState;

	uint serverIP;
	ushort serverPort;
	public string mServerName;
	public bool mbServerSecure;
	public NetworkClientIO io;

	IUser user;
	INetworking network;

	/// <summary>
	/// Only this peer's session requests are accepted; Disconnect resets it to SteamID.Invalid.
	/// </summary>
	SteamID serverSteamID;

	/// <summary>
	/// Non-zero once a ticket has been requested, so Disconnect knows there is one to cancel.
	/// </summary>
	uint authTicketHandle;

	NetworkMatchMakingPingResponse pingResponse;

	public NetworkClientThread ()
	{
		mConnectionState = eNetworkConnectionState.NotConnected;
		mSteamState = eNetworkConnectionSteamState.NotConnected;

		// The ping helper keeps this object so its Steam callbacks can report back here.
		this.pingResponse = new NetworkMatchMakingPingResponse (this);
	}

	public void Start()
	{
		threadKicker = new AutoResetEvent(false);

		this.mbQuit = false;
		mThread = new Thread(new ThreadStart(InternalUpdate));
		mThread.Start();
	}

	public void CleanUp()
	{
		// mbQuit is set before the event is signalled, so the loop sees it as soon as it wakes.
		mbQuit = true;

		// threadKicker is null when Start was never called, and then there is no thread to stop.
		if( threadKicker == null )
			return;

		threadKicker.Set();

		// Join waits up to two seconds for the loop to see mbQuit; after that the thread is left
		// to end with the process. A thread that never started throws ThreadStateException, which
		// is swallowed.
		try
		{
			if (!mThread.Join (2000))
			{
				mThread.IsBackground = true;
				Debug.Log ("Failed to close network client thread, aborting");
			}
		}
		catch (ThreadStateException)
		{
		}

		// Dropped whether or not the join succeeded.
		mThread = null;
	}

	void InitClient()
	{
		// Interfaces are fetched on the client thread, as the first step of InternalUpdate.
		this.network = Steamworks.SteamInterface.Networking;
		this.user = Steamworks.SteamInterface.User;

		// Paired with the removals in CloseClient, which runs when the loop ends.
		this.network.P2PSessionRequest += SessionRequest;
		this.network.P2PSessionConnectFail += SessionConnectFail;

		// io must exist before Connect below, which calls io.SetServer and io.SendHello.
		this.io = new NetworkClientIO(this);

		// Priority: an explicit target first, then the first server browser entry, then a
		// command-line address.
		if( NetworkManager.instance.mConnectionTarget != null )
		{
			ServerBrowserEntry target = NetworkManager.instance.mConnectionTarget;
			Connect(target.mSteamID, target.mnIPAddress, target.mnConnectionPort);
			// The target is used once; clearing it stops a later client start from reusing it.
			NetworkManager.instance.mConnectionTarget = null;
		}
		else if( NetworkManager.instance.mServerBrowser != null && NetworkManager.instance.mServerBrowser.mServers.Count > 0 )
		{
			ServerBrowserEntry target = NetworkManager.instance.mServerBrowser.mServers[0];
			Connect(target.mSteamID, target.mnIPAddress, target.mnConnectionPort);
		}
		else if ( !string.IsNullOrEmpty(NetworkManager.instance.mServerCommand) )
		{
			uint ip;
			ushort port;
			// ParseServerCommand throws AssertException on text it cannot parse; that reaches
			// InternalUpdate's catch, which logs it and closes the client.
			NetworkManager.instance.ParseServerCommand(out ip, out port);
			// Cleared after parsing so the command-line address is used only once.
			NetworkManager.instance.mServerCommand = string.Empty;
			LocateServer (ip, port);
		}
		else
		{
			// The loop still runs, waking every 500 ms, until something sets mbQuit.
			Debug.Log ("No connection method found");
		}
	}

	void CloseClient()
	{
		this.network.P2PSessionRequest -= SessionRequest;
		this.network.P2PSessionConnectFail -= SessionConnectFail;

		// Clears the connect and status keys that UpdateRichPresenceConnectionInfo set after
		// authentication.
		NetworkManager.instance.ClearRichPresenceInformation ();

		// until we update the ui ensure it is interactable afterwards
		ServerBrowserPanelScript.mbInputLocked = false;

		Debug.Log("Client closed");
	}

	public void KickThread() // to death
	{
		// Wakes the loop early; threadKicker exists only after Start.
		threadKicker.Set();
	}

	// ------------------------------------------------ STEAM CALLBACKS

	void SessionRequest (P2PSessionRequest request)
	{
		Debug.Log ("Session request received");

		if( request.SteamIDRemote == serverSteamID ) // accept communication with the server (from which we followed the invite)
		{
			this.network.AcceptP2PSessionWithUser(request.SteamIDRemote);
		}
		else // reject all other communications
		{
			this.network.CloseP2PSessionWithUser(request.SteamIDRemote);
			Debug.LogWarning("Random user " + request.SteamIDRemote + " tried to connect");
		}
	}

	void SessionConnectFail(P2PSessionConnectFail connectFail)
	{
		Debug.Log ("Failed to send message.");

		if( connectFail.SteamIDRemote == serverSteamID ) // failed to communicate with the server we're trying to connect to
		{
			Disconnect ();
		}
		else
		{
			// A failure with any other peer only closes that peer's session and leaves the server
			// connection alone.
			this.network.CloseP2PSessionWithUser(connectFail.SteamIDRemote);
		}
	}

	// ------------------------------------------------ NETWORK MESSAGE STUFF

	public void LocateServer(uint serverIP, ushort serverPort)
	{
		// Fetched here as well, because this public method does not rely on InitClient having set
		// user.
		this.user = Steamworks.SteamInterface.User;
		if (!user.IsLoggedOn())
		{
			throw new NetworkException("Not logged in to steam.");
		}
		
		// Both states are set before the ping, and stay so until a ping callback changes them.
		this.mConnectionState = eNetworkConnectionState.Connecting;
		this.mSteamState = eNetworkConnectionSteamState.PendingAuthentication;

		this.serverIP = serverIP;
		this.serverPort = serverPort;

		NetworkManager.ConnectionStatusMessage = "Connecting";
		NetworkManager.ConnectionInfoMessage = string.Format ("Looking for server at {0}:{1}", NetworkManager.IPToString(serverIP), serverPort);
		Debug.Log (NetworkManager.ConnectionInfoMessage);
		
		// Only the address is known here; the server's Steam ID comes from the ping result, which
		// HandlePingReceived passes to Connect.
		pingResponse.PingServer( serverIP, serverPort );
	}

	public void Connect(SteamID serverSteamID, uint ip, ushort port)
	{
		this.user = Steamworks.SteamInterface.User;
		if (!user.IsLoggedOn())
		{
			throw new NetworkException("Not logged in to steam.");
		}

		this.mConnectionState = eNetworkConnectionState.Connecting;
		this.mSteamState = eNetworkConnectionSteamState.PendingAuthentication;
		
		// Stored before the hello is sent, so SessionRequest accepts the server's session request
		// when it arrives.
		this.serverSteamID = serverSteamID;
		this.serverIP = ip;
		this.serverPort = port;

		NetworkManager.ConnectionStatusMessage = "Connecting";
		NetworkManager.ConnectionInfoMessage = string.Format ("Connecting to server at {0}:{1}", NetworkManager.IPToString(serverIP), serverPort);
		Debug.Log (NetworkManager.ConnectionInfoMessage);

		// The server is set on io first, because SendHello sends to it.
		this.io.SetServer(serverSteamID);
		this.io.SendHello();
	}

	public void Disconnect()
	{
		// Repeat calls do nothing: the first call sets Closing.
		if( this.mConnectionState == eNetworkConnectionState.NotConnected || this.mConnectionState == eNetworkConnectionState.Closing )
			return;

		// The ticket and the advertised game exist only once a Steam connection was started.
		if( this.mSteamState != eNetworkConnectionSteamState.NotConnected )
		{
			if( authTicketHandle != 0 )
				user.CancelAuthTicket( authTicketHandle );
			// Advertising SteamID.Invalid with address 0 and port 0 removes the advertised game.
			user.AdvertiseGame(SteamID.Invalid, 0, (ushort)0);
		}

		if( this.serverSteamID != SteamID.Invalid )
		{
			this.network.CloseP2PSessionWithUser(this.serverSteamID);
			this.serverSteamID = SteamID.Invalid;
			this.mSteamState = eNetworkConnectionSteamState.NotConnected;
		}

		this.mConnectionState = eNetworkConnectionState.Closing;

		NetworkManager.ConnectionStatusMessage = "Disconnected";
		NetworkManager.ConnectionInfoMessage = "No longer connected";
		Debug.Log (NetworkManager.ConnectionInfoMessage);

		// Ends the loop, and clearing mClientThread lets NetworkManager.StartClient create a new
		// client.
		this.mbQuit = true;
		NetworkManager.instance.mClientThread = null;
	}

	// ------------------------------------------------ NETWORK MESSAGE HANDLERS

	public void HandleReceiveServerInfo( SteamID serverSteamID, bool isVACSecure, string serverName )
	{
		// Recorded on arrival, before the ticket request below, which may throw.
		this.mConnectionState = eNetworkConnectionState.Handshake;

		this.serverSteamID = serverSteamID;
		this.mServerName = serverName;
		this.mbServerSecure = isVACSecure;

		// The address and port are replaced with the ones the live P2P session reports for the
		// server.
		NetworkingGetP2PSessionStateResult result = network.GetP2PSessionState(serverSteamID);
		this.serverIP = result.P2PSessionState.RemoteIP;
		this.serverPort = result.P2PSessionState.RemotePort;

		// request auth ticket
		byte[] authToken = new byte[TOKEN_BUFFER_SIZE];
		// Fills authToken and stores the ticket handle in authTicketHandle; the return value is
		// the number of bytes used.
		uint actualSize = RequestAuthTicket (authToken);
		
		// A size of zero means Steam produced no ticket; the exception ends the thread through
		// InternalUpdate's catch.
		if( actualSize == 0 )
		{
			throw new NetworkException("Did not recieve a valid auth token from Steam Auth");
		}

		NetworkManager.ConnectionStatusMessage = "Authenticating";
		NetworkManager.ConnectionInfoMessage = "Sending authenticating data";
		Debug.Log (NetworkManager.ConnectionInfoMessage);

		// Only the first actualSize bytes of the 1024-byte buffer are meaningful.
		this.io.SendAuth(user.GetSteamID(), authToken, actualSize);
	}

	public void HandleReceiveAuthenticationResponse(bool success, string reason)
	{
		if( !success )
		{
			// Disconnect writes its own messages first; the info message is then replaced with the
			// server's reason.
			Disconnect();
			NetworkManager.ConnectionInfoMessage = "Authentication failed.\n" + reason;
			Debug.Log (NetworkManager.ConnectionInfoMessage);
			return;
		}

		if( this.mSteamState == eNetworkConnectionSteamState.Authenticated ) // server sent us double auth confirm
			return;

		this.mSteamState = eNetworkConnectionSteamState.Authenticated;

		// Publishes the address, port and name so other players can join through Steam rich
		// presence.
		NetworkManager.instance.UpdateRichPresenceConnectionInfo( this.serverIP, this.serverPort, this.mServerName );

		NetworkManager.ConnectionStatusMessage = "Connected";
		NetworkManager.ConnectionInfoMessage = "Authentication Succesful";
		Debug.Log (NetworkManager.ConnectionInfoMessage);
	}

	public void HandlePingReceived( GameServerItem server )
	{
		Debug.Log ("Ping response received");
		this.Connect (server.SteamID, server.ServerNetworkAddress.IP, server.ServerNetworkAddress.ConnectionPort);
	}

	public void HandlePingFailed()
	{
		// No P2P session or auth ticket exists yet after a failed ping, so the states are reset
		// here without calling Disconnect.
		mConnectionState = eNetworkConnectionState.NotConnected;
		mSteamState = eNetworkConnectionSteamState.NotConnected;
		
		NetworkManager.ConnectionStatusMessage = "Not Connected";
		NetworkManager.ConnectionInfoMessage = "Could not reach server";
		// Set only on this path.
		NetworkManager.ConnectionShowButton = true;
		
		Debug.Log (NetworkManager.ConnectionInfoMessage);

		// ensure the server browser becomes interactable again
		ServerBrowserPanelScript.mbInputLocked = false;
		
		// Ends the loop and frees the manager's slot, like the end of Disconnect.
		mbQuit = true;
		NetworkManager.instance.mClientThread = null;
	}

	// ------------------------------------------------ UTILITIES

	private uint RequestAuthTicket(byte[] token)
	{
		uint actualSize = 0;
		// Pinned so the native call can write into the array without the garbage collector moving
		// it.
		GCHandle pinnedToken = GCHandle.Alloc(token, GCHandleType.Pinned);
		try
		{
			AuthTicketHandle handle = user.GetAuthSessionTicket( pinnedToken.AddrOfPinnedObject(), token.Length, out actualSize );
			// Kept so Disconnect can cancel the ticket.
			this.authTicketHandle = handle.AsUInt32;
		}
		finally
		{
			// Freed in finally, so the pin is released even if the native call throws.
			pinnedToken.Free();
		}
		return actualSize;
	}

	private bool NetworkUpdate()
	{
		bool processed = ReadIncomingPackets();
		// The send call is made first, so it still runs when reading already processed packets.
		processed = SendOutgoingPackets() || processed;
		return processed;
	}
	
	private bool ReadIncomingPackets()
	{
		return io.ReadIncomingPackets();
	}
	
	private bool SendOutgoingPackets()
	{
		return false;
	}

	void InternalUpdate()
	{
		try
		{
			Debug.Log ("Network client thread started");
			
			InitClient ();

			while (!this.mbQuit)
			{
				bool processed = false;
				
				processed = NetworkUpdate ();
				
				if (!processed)
				{
					// Sleeps only after an idle pass; KickThread, CleanUp or KillWithFire can end
					// the wait early.
					this.threadKicker.WaitOne (500);
				}
			}
			
			CloseClient ();
			
			Debug.Log ("Network client thread terminated");
		}
		catch (ThreadAbortException)
		{
			Debug.Log ("Network client thread killed with FIRE.");
		}
		catch (Exception e)
		{
			Debug.LogError ("Exception in Network client thread");
			Debug.LogException (e);
			// Clears the manager's slot so a new client can be started after the failure.
			NetworkManager.instance.mClientThread = null;
			CloseClient ();
		}
	}

	/// <summary>
	/// Forced shutdown that does not wait for the thread; the thread is left to end with the process.
	/// </summary>
	internal void KillWithFire()
	{
		this.mbQuit = true;
		if( this.threadKicker != null )
			this.threadKicker.Set ();
		if( this.mThread != null )
			this.mThread.IsBackground = true;
		this.mThread = null;
	}
}
