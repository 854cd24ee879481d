/*
 * Copies the details of one Steam matchmaking result into plain fields, so the browser list and UI
 * can read them without going back to Steam; ServerBrowser builds one for each server that
 * responds.
 */
using System;
using ManagedSteam;
using ManagedSteam.SteamTypes;

public class ServerBrowserEntry
{
	/// <summary>
	/// The address is in Steam's uint form; NetworkManager.IPToString turns it into text.
	/// </summary>
	public uint mnIPAddress;
	public ushort mnConnectionPort;
	public int mnPing;
	public String mMap;
	public String mGameDescription;
	public int mnPlayers;
	public int mnMaxPlayers;
	public bool mbPassword;
	public bool mbSecure;
	public int mnServerVersion;

	public String mName;

	public String mDisplayString;
	public SteamID mSteamID;


	public ServerBrowserEntry(GameServerItem serverItem)
	{
		mnIPAddress = serverItem.ServerNetworkAddress.IP;
		mnConnectionPort = serverItem.ServerNetworkAddress.ConnectionPort;
		mnPing = serverItem.Ping;
		mMap = serverItem.Map;
		mGameDescription = serverItem.GameDescription;
		mnPlayers = serverItem.Players;
		mnMaxPlayers = serverItem.MaxPlayers;
		mbPassword = serverItem.Password;
		mbSecure = serverItem.Secure;
		mnServerVersion = serverItem.ServerVersion;
		mName = serverItem.ServerName;
		mSteamID = serverItem.SteamID;
	}

}
