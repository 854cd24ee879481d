/*
 * Runs a Steam game server on its own worker thread. Start spawns the thread, which calls
 * InitServer and then loops: it reads incoming packets through NetworkServerIO and, when nothing
 * moved, sleeps on an auto-reset event for up to 500 ms, until the quit flag is set. Clients join
 * in two stages: AddPending reserves a slot, BeginAuthentication hands their ticket to Steam, and
 * the ValidateAuthTicketResponse handler moves successful ones into connections and replies. The
 * io object is the lock around packet reading and the auth handler's list changes. CleanUp or
 * KillWithFire set the quit flag and wake the thread; leaving the loop, or an exception, runs
 * CloseServer, which notifies clients and shuts Steam down.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;
using ManagedSteam;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;
using UnityEngine;

public class NetworkServerThread
{
	public const int GAME_PORT = 27012; // 27011 is used by Steam as query port
	public const int STEAM_PORT = 8766;
	public const int QUERY_PORT = 27018; // 27017 is used by steam by default
	public const uint ANY_IP = 0; // 0.0.0.0 INADDR_ANY for all interfaces

	public SteamID mSteamID;
	public bool mbIsDedicated;
	public string mPassword;
	public int mnMaxPlayerCount;
	public string mServerName;

	public Thread mThread;

	/// <summary>
	/// Auto-reset event the worker waits on between idle polls; Set from CleanUp, KickThread or
	/// KillWithFire wakes it early. It stays null until Start runs, which is why CleanUp and
	/// KillWithFire check it.
	/// </summary>
	private AutoResetEvent ewh;
	/// <summary>
	/// Checked by the worker loop on each pass; once true, the loop ends after its current
	/// iteration and runs CloseServer.
	/// </summary>
	private bool mbQuit;

	private NetworkServerIO io;

	// Steam

	public IGameServer mGameServer;
	private INetworking network;
	private ServicesGameServer gameServerWrapper;

	private NetListenSocketHandle listenSocket;

	/// <summary>
	/// Authenticated clients; together with pendingConnections they count against mnMaxPlayerCount
	/// in AddPending.
	/// </summary>
	public List<NetworkServerConnection> connections;
	/// <summary>
	/// Clients accepted by AddPending whose Steam ticket result has not yet been handled.
	/// </summary>
	public List<NetworkServerConnection> pendingConnections;

	public NetworkServerThread(bool dedicated, string password, int playerCount)
	{
		mbIsDedicated = dedicated;
		mPassword = password;
		mnMaxPlayerCount = playerCount;
		pendingConnections = new List<NetworkServerConnection>();
		// The capacity is only a starting size; the limit on clients is the check in AddPending.
		connections = new List<NetworkServerConnection>(playerCount);
	}

	public void Start()
	{
		// The event exists before the thread starts, so the loop's WaitOne always has an event to
		// wait on.
		ewh = new AutoResetEvent(false);
		mbQuit = false;
		mThread = new Thread(InternalUpdate);
		mThread.Start();
	}

	/// <summary>
	/// Sets the quit flag before waking the thread so the loop exits and still runs CloseServer;
	/// after two seconds the thread is left to end with the process.
	/// </summary>
	public void CleanUp()
	{
		mbQuit = true;
		if (ewh == null)
		{
			return;
		}
		ewh.Set();

		try
		{
			// Join gives up after 2000 ms if the thread is still running; setting IsBackground is
			// what keeps it from holding the process open.
			if (!mThread.Join(2000))
			{
				//lets leave it
				mThread.IsBackground = true;
				Debug.Log ("Failed to close network server thread, aborting");
			}
		}
		catch (ThreadStateException)
		{
			//ignore we are killing the thread anyway
		}
		mThread = null;

	}

	public void KickThread()
	{
		// Cuts the worker's idle wait short so the next pass runs at once; Start must have run
		// first, because ewh is null until then.
		ewh.Set();
	}

	/// <summary>
	/// Runs on the worker thread before the loop. It hooks the P2P and auth callbacks, starts the
	/// Steam game server on all interfaces with the ports above, publishes server details, logs on
	/// anonymously and enables heartbeats. If Steam is unavailable it throws; InternalUpdate
	/// catches that and runs CloseServer.
	/// </summary>
	private void InitServer()
	{
		io = new NetworkServerIO(this);

		network = Steamworks.SteamInterface.Networking;

		network.P2PSessionRequest += SessionRequest;
		network.P2PSessionConnectFail += SessionConnectFail;

		gameServerWrapper = ServicesGameServer.Initialize(ANY_IP, STEAM_PORT, GAME_PORT, QUERY_PORT, ServerMode.AuthenticationAndSecure, "0.0.0.0");

		if(!gameServerWrapper.IsAvailable) {
			throw new Exception("Steam game server could not be initialised");
		}

		mGameServer = gameServerWrapper.GameServer;

		mGameServer.GSPolicyResponse += HandleGameServerPolicyResponse;
		mGameServer.ValidateAuthTicketResponse += HandleValidateAuthTicketResponse;

		// The public address comes back as a uint; it is logged raw and passed unchanged to rich
		// presence.
		uint ip = mGameServer.GetPublicIP();
		Debug.Log("Your server IP is " +  ip);

		mGameServer.SetGameDescription("FortressCraft Evolved Server");
		mGameServer.SetProduct("fortresscraftevolved");
		mGameServer.SetDedicatedServer(mbIsDedicated);

		mServerName = "test game name";
		SetGameServerInfo();

		mGameServer.LogOnAnonymous();
					
		mGameServer.EnableHeartbeats(true);
					
		mSteamID = mGameServer.GetSteamID();

		Debug.Log("our server steam ID: " + mSteamID);
		Debug.Log("Our SteamID is " + mSteamID.ToString());

		//if this is a client hosted server
		if (!mbIsDedicated)
		{
			// Only a server hosted by a player advertises itself through rich presence;
			// CloseServer clears it in the same case.
			NetworkManager.instance.UpdateRichPresenceConnectionInfo(ip, GAME_PORT, mServerName);
		}

		// LoggedOn is checked only after this short sleep and only decides the log line; startup
		// continues whether or not logon has finished.
		Thread.Sleep(100);

		if (mGameServer.LoggedOn())
		{
			Debug.Log("game server connected");
		}

		NetworkManager.ConnectionStatusMessage = "Hosting game";
		NetworkManager.ConnectionInfoMessage = string.Format("Server Started on port: {0}", GAME_PORT);

		Debug.Log("Server started on port: " + GAME_PORT);

	}

	private void HandleSocketStatusCallback(SocketStatusCallback value)
	{
		Debug.Log("Incoming socket connection from " + value.SteamIDRemote);
	}

	/// <summary>
	/// Raised on the main thread, so the IO and the connection lists are locked against the server
	/// thread. The pending client is answered with AuthResult and, when valid, joins the connections.
	/// </summary>
	private void HandleValidateAuthTicketResponse(ValidateAuthTicketResponse value)
	{
		bool success = value.AuthSessionResponseResponse == AuthSessionResponse.ValidOK;
		if (success)
		{
			Debug.Log("Authentication succesful!");
		}
		else
		{
			Debug.Log("Authentication failed!");
		}
		lock (io)
		{
			// A response for a SteamID with no pending entry, such as a second response or an
			// unknown client, is dropped without a reply.
			NetworkServerConnection connection = pendingConnections.Find(c => c.mSteamID == value.SteamID);
			if (connection == null)
			{
				return;
			}
			// The client leaves the pending list on either outcome, which frees its slot; only
			// ValidOK moves it into connections.
			pendingConnections.Remove(connection);
			if (success)
			{
				connections.Add(connection);
				Debug.Log("Client " + value.SteamID + " added to connections (" + connections.Count + ")");
			}
			io.SendAuthResult(value.SteamID, success, value.AuthSessionResponseResponse.ToString());
		}
	}

	private void HandleGameServerPolicyResponse(GSPolicyResponse value)
	{
		Debug.Log("Received Policy response from Steam. Our server is " + (value.Secure ? string.Empty : "not ") + "VAC secure");
	}

	/// <summary>
	/// Pushes the name, map (the current game mode), password flag, permission key-values and
	/// player cap to Steam. The mod dir set here is the same string that ServerBrowser uses as its
	/// gamedir filter.
	/// </summary>
	private void SetGameServerInfo()
	{
		mGameServer.SetServerName(mServerName);
		mGameServer.SetModDir("FortressCraft");
		mGameServer.SetMapName(WorldScript.meGameMode.ToString());
		// Any non-empty password marks the server protected; null and empty both count as no
		// password.
		mGameServer.SetPasswordProtected(!string.IsNullOrEmpty(mPassword));

		mGameServer.SetKeyValue(NetworkServerPermissions.ACCESS_PERMISSION_ID_STRING, NetworkServerPermissions.AccessPermission.ToString());
		mGameServer.SetKeyValue(NetworkServerPermissions.BUILD_ACCESS_LEVEL_ID_STRING, NetworkServerPermissions.BuildAccessLevel.ToString());

		mGameServer.SetMaxPlayerCount(mnMaxPlayerCount);
	}

	/// <summary>
	/// Clients are told the server is closing, authenticated ones first and pending ones second,
	/// before each list is cleared. Then the Steam callbacks are detached and the server is shut
	/// down. The null checks let this run after InitServer stopped partway.
	/// </summary>
	private void CloseServer()
	{
		if (!mbIsDedicated)
		{
			//just in case the people are still waiting
			NetworkManager.instance.ClearRichPresenceInformation();
		}
		
		foreach (var connection in connections)
		{
			io.SendServerClosing(connection.mSteamID, "Shutting down");
		}
		
		connections.Clear();
		
		foreach (var connection in pendingConnections)
		{
			io.SendServerClosing(connection.mSteamID, "Shutting down");
		}
		
		pendingConnections.Clear();
		
		// Handlers are always removed; log-off happens only when logged on.
		if (network != null)
		{
			network.P2PSessionRequest -= SessionRequest;
			network.P2PSessionConnectFail -= SessionConnectFail;
		}

		if (mGameServer != null)
		{
			mGameServer.GSPolicyResponse -= HandleGameServerPolicyResponse;
			mGameServer.ValidateAuthTicketResponse -= HandleValidateAuthTicketResponse;

			if (mGameServer.LoggedOn())
			{
				mGameServer.LogOff();
			}
			
			mGameServer = null;
		}

		if (gameServerWrapper != null)
		{
			gameServerWrapper.Shutdown();
			gameServerWrapper = null;
		}
		
		Debug.Log("Server closed");

		NetworkManager.ConnectionStatusMessage = "Disconnected";
		NetworkManager.ConnectionInfoMessage = "Server closed.";
	}

	private void SessionRequest(P2PSessionRequest request)
	{
		Debug.Log("Session request received");

		// Every P2P session request is accepted without checks; the player cap is applied later in
		// AddPending.
		network.AcceptP2PSessionWithUser(request.SteamIDRemote);

		NetworkManager.ConnectionInfoMessage = "Session request received";
	}

	private void SessionConnectFail(P2PSessionConnectFail connectFail)
	{
		// This only closes the P2P session; the peer is not removed from either connection list
		// here.
		network.CloseP2PSessionWithUser(connectFail.SteamIDRemote);

		Debug.Log("Failed to send message.");

		NetworkManager.ConnectionInfoMessage = "Failed to send message.";
	}

	/// <summary>
	/// Returns false once authenticated plus pending clients reach the cap. For example, with a cap
	/// of 4, 3 connected and 1 pending, 3+1 &gt;= 4 rejects the newcomer.
	/// </summary>
	public bool AddPending(SteamID steamRemoteID)
	{
		//check to see if we have room for a new connection
		if (connections.Count + pendingConnections.Count >= mnMaxPlayerCount)
		{
			return false;
		}

		NetworkServerConnection connection = new NetworkServerConnection();
		connection.mSteamID = steamRemoteID;
		pendingConnections.Add(connection);

		NetworkManager.ConnectionInfoMessage = "Client connection pending";
		
		return true;
	}

	public void BeginAuthentication(SteamID steamRemoteID, byte[] token)
	{
		// Pinning keeps the token's address fixed while Steam reads it through the pointer; the
		// finally frees the pin on every path, including the early return.
		GCHandle pinnedArray = GCHandle.Alloc(token, GCHandleType.Pinned);
		IntPtr pointer = pinnedArray.AddrOfPinnedObject();

		try
		{
			// Check for potential authentication failure
			BeginAuthSessionResult startSessionResult = mGameServer.BeginAuthSession(pointer, token.Length, steamRemoteID);
			if (startSessionResult != BeginAuthSessionResult.OK)
			{
				NetworkManager.ConnectionInfoMessage = string.Format("Authentication session start failed");
				return;
			}
			NetworkManager.ConnectionInfoMessage = string.Format("Authentication session started");
		}
		finally
		{
			pinnedArray.Free();
		}
	}

	/// <summary>
	/// Reads under the io lock so the auth handler cannot change the lists mid-read. It returns
	/// true when anything was read or sent, which makes the loop poll again at once instead of
	/// waiting.
	/// </summary>
	private bool NetworkUpdate()
	{
		bool dataRead;
		lock (io)
		{
			dataRead = io.ReadIncomingPackets();
		}
		
		bool dataSent = SendOutgoingPackets();
		
		dataSent = dataRead || dataSent;
		
		
		return dataSent;
	}

	private bool SendOutgoingPackets()
	{
		return false;
	}

	/// <summary>
	/// Body of the worker thread. A busy pass loops straight back, and an idle one blocks up to 500
	/// ms or until the event is set. An abort skips CloseServer, while any other exception still
	/// runs it.
	/// </summary>
	private void InternalUpdate()
	{
		try
		{
			Debug.Log("Network server thread started");

			InitServer();

			while (!mbQuit)
			{
				bool dataSent = false;
				dataSent = NetworkUpdate();

				if (!dataSent)
				{
					// With no traffic the loop polls about twice a second; KickThread or CleanUp
					// ends the wait early.
					ewh.WaitOne(500);//wait a while
				}
			}
		
			CloseServer();

			Debug.Log("Network server thread terminated");
		}
		catch (ThreadAbortException)
		{
			Debug.Log("Network server thread killed with FIRE.");
		}
		catch (Exception arse)
		{
			Debug.LogError("Exception in Network server thread");
			Debug.LogException(arse);
			CloseServer();
		}
	}

	/// <summary>
	/// Does not wait; the thread is left to end with the process.
	/// </summary>
	internal void KillWithFire()
	{
		mbQuit = true;
		if (ewh != null)
		{
			ewh.Set();
		}
		if (mThread != null)
		{
			mThread.IsBackground = true;
		}
		mThread = null;
	}
}
