/*
 * Collects Steam matchmaking server lists for this app, one request at a time. Each Refresh method
 * returns at once while a request is running. Otherwise it releases the previous request, empties
 * mServers and starts a new query with this object as the response handler. Steam then calls
 * ServerResponded for each server, which keeps valid entries of the same app. RefreshComplete
 * clears the busy flag and raises ServerListRequestCompleteCallback.
 */
using System.Collections.Generic;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using UnityEngine;

public class ServerBrowser : MatchmakingServerListResponse
{
	public int mnServerCount;
	/// <summary>
	/// True from a Refresh call until RefreshComplete, so overlapping requests are refused rather
	/// than queued.
	/// </summary>
	public bool mbRequestingServers;
	/// <summary>
	/// Handle of the last request, kept so ClearList can release it; reset to Invalid after
	/// release.
	/// </summary>
	protected ServerListRequestHandle mCurrentRequest;
	public List<ServerBrowserEntry> mServers;

	public ServerBrowser()
	{
		mnServerCount = 0;
		mServers = new List<ServerBrowserEntry>();
	}

	public delegate void ServerListRequestComplete();
	public event ServerListRequestComplete ServerListRequestCompleteCallback;

	public void RefreshInternetServers()
	{
		if (mbRequestingServers)
		{
			return;
		}

		ClearList();

		Debug.Log("Refreshing Internet Server list");
		NetworkManager.ConnectionStatusMessage = "Getting Internet Server Lists";
		NetworkManager.ConnectionInfoMessage = "Refreshing Internet Server list from steam servers";

		mbRequestingServers = true;
		MatchMakingKeyValuePair[] pFilters = GetFilters();
		mCurrentRequest = Steam.Instance.MatchmakingServers.RequestInternetServerList(Steam.Instance.AppID, pFilters, this);
	}

	public void RefreshLANServers()
	{
		if (mbRequestingServers)
		{
			return;
		}

		ClearList();

		Debug.Log("Refreshing LAN Server list");
		NetworkManager.ConnectionStatusMessage = "Getting LAN Server Lists";
		NetworkManager.ConnectionInfoMessage = "Refreshing LAN Server list from steam servers";

		mbRequestingServers = true;
		// The LAN query takes no filter array, so the gamedir filter does not apply here; the
		// AppID check in ServerResponded still does.
		mCurrentRequest = Steam.Instance.MatchmakingServers.RequestLANServerList(Steam.Instance.AppID, this);
	}

	public void RefreshFriendsServers()
	{
		if (mbRequestingServers)
		{
			return;
		}

		ClearList();

		Debug.Log("Refreshing Friends Server list");
		NetworkManager.ConnectionStatusMessage = "Getting Server Lists";
		NetworkManager.ConnectionInfoMessage = "Refreshing Friends Server list from steam servers";

		mbRequestingServers = true;
		MatchMakingKeyValuePair[] pFilters = GetFilters();
		mCurrentRequest = Steam.Instance.MatchmakingServers.RequestFriendsServerList(Steam.Instance.AppID, pFilters, this);
	}

	public void RefreshFavoritesServers()
	{
		if (mbRequestingServers)
		{
			return;
		}

		ClearList();

		Debug.Log("Refreshing Favorites Server list");
		NetworkManager.ConnectionStatusMessage = "Getting Server Lists";
		NetworkManager.ConnectionInfoMessage = "Refreshing Favorites Server list from steam servers";

		mbRequestingServers = true;
		MatchMakingKeyValuePair[] pFilters = GetFilters();
		mCurrentRequest = Steam.Instance.MatchmakingServers.RequestFavoritesServerList(Steam.Instance.AppID, pFilters, this);
	}

	public void RefreshHistoryServers()
	{
		if (mbRequestingServers)
		{
			return;
		}

		ClearList();

		Debug.Log("Refreshing History Server list");
		NetworkManager.ConnectionStatusMessage = "Getting Server Lists";
		NetworkManager.ConnectionInfoMessage = "Refreshing History Server list from steam servers";

		mbRequestingServers = true;
		MatchMakingKeyValuePair[] pFilters = GetFilters();
		mCurrentRequest = Steam.Instance.MatchmakingServers.RequestHistoryServerList(Steam.Instance.AppID, pFilters, this);
	}	
	

	/// <summary>
	/// Releases the held request, if any, and empties the results; it runs before every new query
	/// and from CleanUp.
	/// </summary>
	private void ClearList()
	{
		if (mCurrentRequest != ServerListRequestHandle.Invalid)
		{
			Steam.Instance.MatchmakingServers.ReleaseRequest(mCurrentRequest);
			mCurrentRequest = ServerListRequestHandle.Invalid;
		}
		mnServerCount = 0;

		mServers.Clear();
	}

	/// <summary>
	/// A single filter: gamedir equal to the mod dir that NetworkServerThread sets on its game
	/// server.
	/// </summary>
	private MatchMakingKeyValuePair[] GetFilters()
	{
		MatchMakingKeyValuePair[] pFilters = new MatchMakingKeyValuePair[1];
		pFilters[0].Key = "gamedir";
		pFilters[0].Value = "FortressCraft";
		return pFilters;
	}

	public void CleanUp()
	{
		ClearList();
	}
	
	#region MatchmakingServerListResponse overrides
	
	protected override void RefreshComplete(ServerListRequestHandle request, MatchMakingServerResponse response)
	{
		Debug.Log("MatchMakingServer request complete");
		// The busy flag is cleared before the listener runs, so the listener can start a new
		// refresh from inside the callback.
		mbRequestingServers = false;

		NetworkManager.ConnectionInfoMessage = "Found "+mServers.Count+" servers";
		if (mServers.Count > 0)
		{
			NetworkManager.ConnectionInfoMessage += string.Format("\nFirst server: {0}:{1}", NetworkManager.IPToString(mServers[0].mnIPAddress), mServers[0].mnConnectionPort);
		}

		if (ServerListRequestCompleteCallback != null)
		{
			ServerListRequestCompleteCallback();
		}
	}
	
	/// <summary>
	/// Servers that fail to respond are ignored and never enter mServers.
	/// </summary>
	protected override void ServerFailedToRespond(ServerListRequestHandle request, int server)
	{}
	
	protected override void ServerResponded(ServerListRequestHandle request, int server)
	{
		GameServerItem gameserveritem = Steam.Instance.MatchmakingServers.GetServerDetails(request, server);

		// Results from other apps and entries with an invalid SteamID are skipped.
		if (gameserveritem.AppID == Steam.Instance.AppID)
		{
			if (gameserveritem.SteamID == SteamID.Invalid)
			{
				return;
			}
			mServers.Add(new ServerBrowserEntry(gameserveritem));
		}
	}
	#endregion
}
