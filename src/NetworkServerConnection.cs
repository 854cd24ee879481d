/*
 * Pairs a client's Steam ID with its connection state and player record.
 */
using ManagedSteam.SteamTypes;

public class NetworkServerConnection
{
	public SteamID					mSteamID;
	public eNetworkConnectionState	mState;
	public NetworkPlayer			player;
}
