using System;
using System.IO;
using System.Reflection;
using System.Threading;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using Xunit;

/// <summary>
/// The handshake between a NetworkServerThread and a NetworkClientThread, two Steam users in one
/// process: the threads are not started; each step runs one side's packet loop once, with that
/// side's Steam as Steamworks.SteamInterface.
/// </summary>
public class NetworkHandshakeTests
{
	static void Call(object o, string method)
	{
		o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, null);
	}

	/// <summary>Raises the side's callbacks until a packet waits for it, then runs its packet loop once.</summary>
	static void Step(Steam steam, object side)
	{
		Steamworks.SteamInterface = steam;
		uint size;
		for (int i = 0; i < 500 && !steam.Networking.IsP2PPacketAvailable(out size, 0); i++)
		{
			steam.Update();
			Thread.Sleep(10);
		}
		Call(side, "NetworkUpdate");
	}

	/// <summary>
	/// A host (Steam user 1001) running a server for the given number of players, and a client (1002) that
	/// has sent its Hello to the server's address; then the test's steps, and both Steams shut down.
	/// </summary>
	static void HostAndClient(int lnPlayers, Action<Steam, NetworkServerThread, Steam, NetworkClientThread> lSteps)
	{
		string dir = TestSupport.TempDir();
		Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", dir);
		Environment.SetEnvironmentVariable("STEAM_USER_ID", "1002");
		Steam clientSteam = Steam.Initialize(new AppID((uint)NetworkManager.AppID));
		Environment.SetEnvironmentVariable("STEAM_USER_ID", "1001");
		Steam hostSteam = Steam.Initialize(new AppID((uint)NetworkManager.AppID));
		try
		{
			NetworkManager.InitInstance();
			NetworkServerThread server = new NetworkServerThread(false, null, lnPlayers);
			Steamworks.SteamInterface = hostSteam;
			Call(server, "InitServer");

			NetworkClientThread client = new NetworkClientThread();
			NetworkManager.instance.mServerCommand = "127.0.0.1:" + NetworkServerThread.GAME_PORT;
			Steamworks.SteamInterface = clientSteam;
			Call(client, "InitClient");
			clientSteam.Update(); // the ping answers: Hello
			lSteps(hostSteam, server, clientSteam, client);
		}
		finally
		{
			Steamworks.SteamInterface = null;
			clientSteam.Shutdown();
			hostSteam.Shutdown();
			Directory.Delete(dir, true);
			Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", null);
			Environment.SetEnvironmentVariable("STEAM_USER_ID", null);
		}
	}

	[Fact]
	public void ClientConnectsByAddressAndIsAuthenticated()
	{
		HostAndClient(4, (hostSteam, server, clientSteam, client) =>
		{
			Step(hostSteam, server); // Hello: ServerInfo
			Step(clientSteam, client); // ServerInfo: Auth
			Step(hostSteam, server); // Auth: the ticket is checked
			hostSteam.Update(); // valid: AuthResult
			Step(clientSteam, client);

			Assert.Equal(eNetworkConnectionSteamState.Authenticated, client.mSteamState);
			Assert.Single(server.connections);
			Assert.Empty(server.pendingConnections);
			Assert.Equal(clientSteam.User.GetSteamID(), server.connections[0].mSteamID);

			Steamworks.SteamInterface = hostSteam;
			Call(server, "CloseServer");
			Step(clientSteam, client);
			Assert.Equal(eNetworkConnectionState.Closing, client.mConnectionState);
		});
	}

	/// <summary>
	/// A server with no room left answers Hello with ServerFull: the client tells the player and disconnects.
	/// </summary>
	[Fact]
	public void AFullServerRefusesTheClient()
	{
		HostAndClient(0, (hostSteam, server, clientSteam, client) =>
		{
			Step(hostSteam, server); // Hello: ServerFull
			Step(clientSteam, client);

			Assert.Equal("Server is full (0 players)", NetworkManager.ConnectionInfoMessage);
			Assert.Equal(eNetworkConnectionState.Closing, client.mConnectionState);
			Assert.Empty(server.pendingConnections);
		});
	}
}
