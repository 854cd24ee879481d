/*
 * Holds process-wide networking state in a singleton together with static status text.
 * InitInstance creates the instance and subscribes Steam callbacks that track the connection to
 * Steam's servers; CleanUp stops the server and client threads first and then removes those
 * subscriptions. StartServer and StartClient each create at most one thread, and only while Steam
 * is initialised. ProcessCommandLine stores the token after +connect, ParseServerCommand packs it
 * into an IPv4 number and a port, and UpdateRichPresenceConnectionInfo publishes that same form to
 * Steam.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using ManagedSteam.CallbackStructures;

public class NetworkManager 
{
	/// <summary>
	/// Compared exactly against the client's version in NetworkServerIO.ReadHello and sent back in
	/// the version-mismatch reply.
	/// </summary>
	public const string NETWORK_VERSION = "0.0.0.0";
	public const string STEAM_PRODUCT = "fortresscraftevolved";
	public const string STEAM_GAME_DESCRIPTION = "FortressCraft Evolved Server";
	public const string STEAM_FOLDER_NAME = "FortressCraft";
	public const string STEAM_GAME_NAME = "FortressCraft Evolved";
	public const string STEAM_CONNECT_COMMAND = "+connect";

	/// <summary>
	/// Steam P2P channel numbers; NetworkServerIO drains them in this order: control, world data,
	/// update.
	/// </summary>
	public const int CONTROL_CHANNEL = 0;
	public const int WORLD_DATA_CHANNEL = 1;
	public const int UPDATE_CHANNEL = 2;

	public const ulong AppID = 254200;

	public static bool mbIsServer = false;
	/// <summary>
	/// Written only by the three Steam server connection callbacks below.
	/// </summary>
	public static bool mbConnectedToSteam = false;
	public static NetworkManager instance = null;
	/// <summary>
	/// The client thread sets this to null itself when it disconnects, fails its ping or throws.
	/// </summary>
	public NetworkClientThread mClientThread = null;
	public NetworkServerThread mServerThread = null;

	/// <summary>
	/// Static text that the client thread and this class overwrite as a connection moves through
	/// its steps.
	/// </summary>
	public static string ConnectionStatusMessage = "Not Connected";
	public static string ConnectionInfoMessage = "Networking not in use.";

	/// <summary>
	/// Set to true only when a server ping fails.
	/// </summary>
	public static bool ConnectionShowButton = false;

	public ServerBrowser mServerBrowser = null;

	/// <summary>
	/// Taken once by NetworkClientThread.InitClient, which then sets it to null.
	/// </summary>
	public ServerBrowserEntry mConnectionTarget = null;
	/// <summary>
	/// Filled by ProcessCommandLine; the client clears it after parsing.
	/// </summary>
	public string mServerCommand;

	/// <summary>
	/// Protected so that instances are made through InitInstance.
	/// </summary>
	protected NetworkManager () {}

	public static void InitInstance()
	{
		if( instance == null )
			instance = new NetworkManager ();
		// Runs on every call, including when the instance already existed.
		instance.InitSteamHandlers ();
	}

	public void InitSteamHandlers()
	{
		// Without Steam nothing is subscribed, and CleanUp makes the same check before removing
		// handlers.
		if( Steamworks.SteamInitialised )
		{
			Steamworks.SteamInterface.ExceptionThrown += HandleSteamException;
			Steamworks.SteamInterface.User.SteamServerConnectFailure += HandleSteamworksSteamInterfaceUserSteamServerConnectFailure;
			Steamworks.SteamInterface.User.SteamServersConnected += HandleSteamworksSteamInterfaceUserSteamServersConnected;
			Steamworks.SteamInterface.User.SteamServersDisconnected += HandleSteamworksSteamInterfaceUserSteamServersDisconnected;
			Steamworks.SteamInterface.Friends.GameRichPresenceJoinRequested += HandleSteamworksSteamInterfaceFriendsGameRichPresenceJoinRequested;			
		}
	}

	public void CleanUp()
	{
		// Threads are stopped before the Steam handlers are removed.
		if( mServerThread != null )
		{
			mServerThread.CleanUp();
			mServerThread = null;
		}
		
		if( mClientThread != null )
		{
			mClientThread.CleanUp();
			mClientThread = null;
		}
		
		if( Steamworks.SteamInitialised && Steamworks.SteamInterface != null )
		{
			try
			{
				Steamworks.SteamInterface.ExceptionThrown -= HandleSteamException;
			}
			catch (Exception) // ObjectDisposedException if given in exit call stack
			{
				Debug.Log ("Error removing HandleSteamException!");
			}
			Steamworks.SteamInterface.User.SteamServerConnectFailure -= HandleSteamworksSteamInterfaceUserSteamServerConnectFailure;
			Steamworks.SteamInterface.User.SteamServersConnected -= HandleSteamworksSteamInterfaceUserSteamServersConnected;
			Steamworks.SteamInterface.User.SteamServersDisconnected -= HandleSteamworksSteamInterfaceUserSteamServersDisconnected;
			Steamworks.SteamInterface.Friends.GameRichPresenceJoinRequested -= HandleSteamworksSteamInterfaceFriendsGameRichPresenceJoinRequested;
		}
	}

	public void ProcessCommandLine()
	{
		// Stays -1 unless +connect is found, so the copy below is skipped.
		int i = -1;
		for( int j = 0; j < BootStrap.CommandLineArgs.Length; j++ )
		{
			string arg = BootStrap.CommandLineArgs[j];
			if( string.IsNullOrEmpty(arg) ) continue;

			// Matched ignoring case; only the first +connect counts.
			if( arg.Equals(STEAM_CONNECT_COMMAND, StringComparison.OrdinalIgnoreCase) )
			{
				i = j+1;
				break;
			}
		}

		// If +connect is the last argument, i equals Length and mServerCommand keeps its value.
		if( i >= 0 && i < BootStrap.CommandLineArgs.Length )
		{
			this.mServerCommand = BootStrap.CommandLineArgs[i];
		}
	}

	// when connected
	public void UpdateRichPresenceConnectionInfo( uint serverIP, ushort serverPort, string serverName )
	{
		// Splits the packed address into bytes, highest first, the same way IPToString does.
		byte a = (byte) ( (serverIP & 0xFF000000) >> 24 );
		byte b = (byte) ( (serverIP & 0xFF0000) >> 16 );
		byte c = (byte) ( (serverIP & 0xFF00) >> 8 );
		byte d = (byte) ( (serverIP & 0xFF) );

		// Gives "+connect a.b.c.d:port", the same form ProcessCommandLine reads back: the token
		// after +connect becomes mServerCommand.
		string serverConnectInfo = string.Format ("{0} {1}.{2}.{3}.{4}:{5}", STEAM_CONNECT_COMMAND, a, b, c, d, serverPort);
		Steamworks.SteamInterface.Friends.SetRichPresence ("connect", serverConnectInfo);
		Steamworks.SteamInterface.Friends.SetRichPresence ("status", serverName);
	}

	// when disconnected
	public void ClearRichPresenceInformation()
	{
		Steamworks.SteamInterface.Friends.SetRichPresence ("connect", string.Empty);
		Steamworks.SteamInterface.Friends.SetRichPresence ("status", string.Empty);
	}

	// ---------------------------------- STEAM CALLBACKS ----------------------------------

	void HandleSteamworksSteamInterfaceFriendsGameRichPresenceJoinRequested (GameRichPresenceJoinRequested value)
	{
		Debug.Log ("We received an invite from " + value.SteamIDFriend + " to join server: " + value.Connect);
	}
	
	void HandleSteamworksSteamInterfaceUserSteamServersDisconnected (SteamServersDisconnected value)
	{
		Debug.Log ("Lost connection to steam servers");
		mbConnectedToSteam = false;
	}
	
	void HandleSteamworksSteamInterfaceUserSteamServersConnected (SteamServersConnected value)
	{
		Debug.Log ("Steam servers connection found");
		mbConnectedToSteam = true;
	}
	
	void HandleSteamworksSteamInterfaceUserSteamServerConnectFailure (SteamServerConnectFailure value)
	{
		Debug.Log ("Could not connect to steam servers");
		mbConnectedToSteam = false;
	}
	
	public void HandleSteamException(Exception e)
	{
		Debug.LogError("Exception in steam: " + e.Message);
		Debug.LogException(e);
	}

	// ---------------------------------- CLIENT/SERVER STARTING ----------------------------------

	public void StartServer(bool dedicated)
	{
		if( !Steamworks.SteamInitialised )
		{
			ConnectionInfoMessage = "Steam not initialised";
			return;
		}

		if( this.mServerThread != null )
			return;

		ConnectionStatusMessage = "Starting server";
		ConnectionInfoMessage = string.Empty;
		// Guarded above, so at most one server thread exists.
		mServerThread = new NetworkServerThread(dedicated, null, 4);
		mServerThread.Start();
	}

	public void StartClient()
	{
		if( !Steamworks.SteamInitialised )
		{
			ConnectionInfoMessage = "Steam not initialised";
			return;
		}
		
		if( this.mClientThread != null )
			return;

		ConnectionStatusMessage = "Starting client";
		ConnectionInfoMessage = string.Empty;
		// Guarded above; the client thread clears mClientThread when it ends, which lets a later
		// call start another.
		mClientThread = new NetworkClientThread();
		mClientThread.Start();
	}

	// ---------------------------------- MATCHMAKING ----------------------------------

	public void ParseServerCommand( out uint serverIP, out ushort serverPort )
	{
		// Captures four address parts and the port text after the colon.
		Regex join_command = new Regex (@"^([^\\.]+).([^\\.]+).([^\\.]+).([^\\:]+):(.+)$");
		
		Match m = join_command.Match(this.mServerCommand);
		if( !m.Success )
		{
			throw new AssertException("steam join command could not be parsed");
		}
		
		// Parse errors and values too large for uint or ushort become the same AssertException as
		// a failed match.
		try
		{
			uint a = uint.Parse( m.Groups[1].Value );
			uint b = uint.Parse( m.Groups[2].Value );
			uint c = uint.Parse( m.Groups[3].Value );
			uint d = uint.Parse( m.Groups[4].Value );
			// Packs the parts highest first: parts 1, 2, 3 and 4 give (1<<24)+(2<<16)+(3<<8)+4 =
			// 16909060.
			serverIP = (a << 24) + (b << 16) + (c << 8) + d;
			serverPort = ushort.Parse( m.Groups[5].Value );
			
		}
		catch (Exception) {
			throw new AssertException("steam join command could not be parsed");
		}
	}

	public static string IPToString( uint serverIP )
	{
		// Inverse of the packing in ParseServerCommand: 16909060 prints the parts 1, 2, 3 and 4.
		return string.Format ("{0}.{1}.{2}.{3}"
		                      , ( serverIP & 0xFF000000 ) >> 24
		                      , ( serverIP & 0xFF0000 ) >> 16
		                      , ( serverIP & 0xFF00 ) >> 8
		                      , ( serverIP & 0xFF ) 
		                      );
	}
}
