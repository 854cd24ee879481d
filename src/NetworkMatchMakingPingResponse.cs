/// <summary>
/// Receives the result of a Steam server ping and passes it to its NetworkClientThread: a response
/// goes to HandlePingReceived and a failure to HandlePingFailed. After Abort both callbacks are
/// ignored until PingServer clears the flag.
/// </summary>
public class NetworkMatchMakingPingResponse : ManagedSteam.MatchmakingPingResponse
{
	NetworkClientThread parent;
	bool abortPing = false;

	public NetworkMatchMakingPingResponse (NetworkClientThread parent)
	{
		this.parent = parent;
	}
	
	public void PingServer( uint ip, ushort port )
	{
		this.abortPing = false;
		Steamworks.SteamInterface.MatchmakingServers.PingServer (ip, port, this);
	}

	public void Abort()
	{
		this.abortPing = true;
	}

	protected override void ServerResponded (ManagedSteam.SteamTypes.GameServerItem server)
	{
		if( this.abortPing ) return;
		this.parent.HandlePingReceived(server);
	}
	
	protected override void ServerFailedToRespond ()
	{
		if( this.abortPing ) return;
		this.parent.HandlePingFailed();
	}
}
