/*
 * Runs the server browser panel on flags that Update consumes each frame; clicks arrive by
 * SendMessage and mostly just set those flags. doSearch starts a Steam query of the chosen type.
 * resultsChanged, set through the browser's completion callback, recomputes the page count and
 * status text. entriesDirty fills the fixed rows from the current page. The selection is a row
 * index within the page and resets whenever the rows are refilled.
 */
using UnityEngine;
using System.Collections.Generic;
using ManagedSteam;
using ManagedSteam.SteamTypes;

public class ServerBrowserPanelScript : MonoBehaviour
{
	public enum eServerType
	{
		Internet,
		LAN,
		Friends,
		Favorites
	}

	/// <summary>
	/// Rows per page; entries must hold at least this many, since the loops index it directly.
	/// </summary>
	public const int ENTRY_COUNT = 15;

	public List<ServerBrowserPanelEntryScript> entries;


	public UISprite previousPageSprite;
	public UISprite nextPageSprite;
	public UILabel pageLabel;

	public UISprite internetButton;
	public UISprite LANButton;
	public UISprite friendsButton;
	public UISprite historyButton;

	public UILabel accessTypeLabel;
	public UILabel gameModeLabel;
	public UILabel serverTypeLabel;
	public UILabel serverInfoLabel;

	/// <summary>
	/// Zero-based page; maxPage is the last valid index, so the label shows both plus one.
	/// </summary>
	private int currentPage = 0;
	private int maxPage = 0;
	private eServerType currentType;
	private eAccessPermission currentPermission;
	private eGameMode currentGameMode;

	private bool doSearch = false;

	private static ServerBrowserPanelScript instance = null;
	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		if (!Steamworks.SteamInitialised)
		{
		  serverInfoLabel.text = "Steam not initialised";
		}
		
		// The panel starts hidden; OnEnable sets up a new search each time it is shown.
		gameObject.SetActive(false);
	}

	void OnEnable()
	{
		doSearch = true;
		if (Steamworks.SteamInitialised)
		{
			// The browser is shared through NetworkManager and created once; subscribing only at
			// creation keeps the callback from being added again on later enables.
			if (NetworkManager.instance.mServerBrowser == null)
			{
				NetworkManager.instance.mServerBrowser = new ServerBrowser();
				NetworkManager.instance.mServerBrowser.ServerListRequestCompleteCallback += ServerListRequestComplete;
			}
		}
		// Each opening resets the filters to Internet, creative and open access.
		currentType = eServerType.Internet;
		currentGameMode = eGameMode.eCreative;
		currentPermission = eAccessPermission.Open;
		serverInfoLabel.gameObject.SetActive(false);
		UpdateLabels();
	}

	/// <summary>
	/// Set after Join so further clicks are ignored while the client connects; this panel never
	/// clears it.
	/// </summary>
	public static bool mbInputLocked = false;

	public void ServerListRequestComplete()
	{
		Debug.Log ("Found "+NetworkManager.instance.mServerBrowser.mServers.Count+" servers");
		MarkDirty();
	}

	private void GatherEntries()
	{
		foreach (Transform t in transform)
		{
			GameObject go = t.gameObject;
			if (go.name.StartsWith(ServerBrowserPanelEntryScript.StartString))
			{
				ServerBrowserPanelEntryScript s = go.GetComponentInChildren<ServerBrowserPanelEntryScript>();
				entries.Add(s);

			}
		}
	}

	private void UpdateLabels()
	{
		internetButton.fillAmount = (currentType == eServerType.Internet) ? 1 : 0;
		LANButton.fillAmount = (currentType == eServerType.LAN) ? 1 : 0;
		friendsButton.fillAmount = (currentType == eServerType.Friends) ? 1 : 0;
		historyButton.fillAmount = (currentType == eServerType.Favorites) ? 1 : 0;
		serverTypeLabel.text = currentType.ToString();
		accessTypeLabel.text = currentPermission.ToString();
		gameModeLabel.text = currentGameMode.ToString();
	}

	private bool resultsChanged = false;
	public void MarkDirty()
	{
		resultsChanged = true;
	}


	private bool entriesDirty = false;
	public void ClearEntries()
	{
		previousPageSprite.gameObject.SetActive(false);
		nextPageSprite.gameObject.SetActive(false);
		pageLabel.gameObject.SetActive(false);

		for (int i = 0; i < ENTRY_COUNT; i++)
		{
			ServerBrowserPanelEntryScript entry = entries[i];
			entry.Show(false);
		}
	}

	void Update()
	{
		if (doSearch)
		{
			ClearEntries();
			serverInfoLabel.gameObject.SetActive(true);

			if (Steamworks.SteamInitialised)
			{
				serverInfoLabel.text = "Searching for servers...";
				
				if (currentType == eServerType.Internet)
				{
					NetworkManager.instance.mServerBrowser.RefreshInternetServers();
				}
				else if (currentType == eServerType.LAN)
				{
					NetworkManager.instance.mServerBrowser.RefreshLANServers();
				}
				else if (currentType == eServerType.Friends)
				{
					NetworkManager.instance.mServerBrowser.RefreshFriendsServers();
				}
				else if (currentType == eServerType.Favorites)
				{
					NetworkManager.instance.mServerBrowser.RefreshFavoritesServers();
				}
			}
			else
			{
				serverInfoLabel.text = "Steam not initialised";
			}
			doSearch = false;
		}

		if (resultsChanged)
		{
			entriesDirty = true;
			int count = NetworkManager.instance.mServerBrowser.mServers.Count;
			// Last page index from the result count: 31 servers give (31-1)/15 = 2, so three
			// pages, while 15 give 0 and the arrows stay hidden.
			int maxPage = count > 0 ? (count - 1) / ENTRY_COUNT : 0;
			this.maxPage = maxPage;
			currentPage = 0;
			if (maxPage > 0)
			{
				previousPageSprite.gameObject.SetActive(true);
				nextPageSprite.gameObject.SetActive(true);
				pageLabel.gameObject.SetActive(true);
	             pageLabel.text = string.Format("{0}/{1}", currentPage + 1, maxPage + 1);
			}
			else
			{
				previousPageSprite.gameObject.SetActive(false);
				nextPageSprite.gameObject.SetActive(false);
				pageLabel.gameObject.SetActive(false);
			}


			if (count > 0)
			{
				serverInfoLabel.gameObject.SetActive(false);
			}
			else
			{
				serverInfoLabel.gameObject.SetActive(true);
				serverInfoLabel.text = string.Format("No {0} servers found!", currentType.ToString());
			}
			resultsChanged = false;
		}

		if (entriesDirty)
		{
		
			// Data offset of the first row; for example, page 2 starts at item 30.
			int initialIndex = (currentPage) * ENTRY_COUNT;
		
			for (int i = 0; i < ENTRY_COUNT; i++)
			{
				ServerBrowserPanelEntryScript entry = entries[i];
				if (NetworkManager.instance != null)
				{
					List<ServerBrowserEntry> dataEntries = NetworkManager.instance.mServerBrowser.mServers;
					if (initialIndex+i < dataEntries.Count)
					{
						entry.UpdateContent(dataEntries[initialIndex+i]);
					}
					else
					{
						entry.Show(false);
					}
				}
				else
				{
					entry.Show(false);
				}
				// Refilling clears every highlight, matching the reset of selectedID below.
				entry.SetHighlight(false);
			}
			selectedID = -1;
			entriesDirty = false;
		}
	}

	/// <summary>
	/// Row index within the current page, or -1 when nothing is selected.
	/// </summary>
	private int selectedID = -1;

	public ServerBrowserEntry GetSelectedEntry()
	{
		if (selectedID == -1)
		{
			return null;
		}

		int initialIndex = (currentPage) * ENTRY_COUNT;
		List<ServerBrowserEntry> dataEntries = NetworkManager.instance.mServerBrowser.mServers;
		// Returns null when the selected row has no data behind it.
		if (initialIndex + selectedID < dataEntries.Count)
		{
			return dataEntries[initialIndex + selectedID];
		}
		return null;
	}

	void EntryClicked(System.Object obj)
	{
		// SendMessage passes the row ID boxed; any other value is ignored.
		int? id = obj as int?;
		if (id != null)
		{
			int id2 = (int)id;
			Debug.Log("Clicked on entry: " + id2);

			selectedID = id2;

			for (int i = 0; i < ENTRY_COUNT; i++)
			{
				ServerBrowserPanelEntryScript entry = entries[i];
				// Rows are matched by the ID taken from their slot name, not by their list
				// position.
				entry.SetHighlight(entry.ID == id2);
			}
		}

	}

	void ButtonClicked(System.Object obj)
	{
		if (mbInputLocked)
		{
			return;
		}

		string id = (string)obj;
		Debug.Log("Clicked on button " + id);

		if (id.Equals("Browse_Server_Back_Button"))
		{
			MainMenuCamScript.meNextOption = MainMenuCamScript.eOptions.StartMenu;

		}

		// Only the Back button works without Steam; every other button returns here.
		if (!Steamworks.SteamInitialised)
		{
			return;
		}

		if (id.Equals("Browse_Server_Join_Button"))
		{
			ServerBrowserEntry entry = GetSelectedEntry();
			NetworkManager.instance.mConnectionTarget = entry;
			NetworkManager.instance.StartClient();
			MainMenuCamScript.mbShowNetworkInformationPanel = true;
			mbInputLocked = true;
		}
		else if (id.Equals("Browse_Server_Refresh_Button"))
		{
			doSearch = true;
		}
		else if (id.Equals("Internet_On_Button"))
		{
			currentType = eServerType.Internet;
			UpdateLabels();
			doSearch = true;

		}
		else if (id.Equals("LAN_On_Button"))
		{
			currentType = eServerType.LAN;
			UpdateLabels();
			doSearch = true;

		}
		else if (id.Equals("Friends_On_Button"))
		{
			currentType = eServerType.Friends;
			UpdateLabels();
			doSearch = true;

		}
		else if (id.Equals("History_On_Button"))
		{
			currentType = eServerType.Favorites;
			UpdateLabels();
			doSearch = true;

		}
		else if (id.Equals("Game_Mode_Left_Arrow"))
		{
			// With two modes, both arrows simply toggle between creative and survival.
			if (currentGameMode == eGameMode.eCreative)
			{
				currentGameMode = eGameMode.eSurvival;
			}
			else
			{
				currentGameMode = eGameMode.eCreative;
			}
			UpdateLabels();
		}
		else if (id.Equals("Game_Mode_Right_Arrow"))
		{
			if (currentGameMode == eGameMode.eCreative)
			{
				currentGameMode = eGameMode.eSurvival;
			}
			else
			{
				currentGameMode = eGameMode.eCreative;
			}
			UpdateLabels();
		}
		else if (id.Equals("Access_Type_Left_Arrow"))
		{
			// Cycles the permission through values 0 to 4 with wrap-around: 0 minus one becomes 4,
			// and the right arrow turns 4 into 0.
			int pc = (int)currentPermission;
			pc -= 1;
			if (pc < 0)
			{
				pc = 4;
			}
			currentPermission = (eAccessPermission)pc;
			UpdateLabels();
		}
		else if (id.Equals("Access_Type_Right_Arrow"))
		{
			int pc = (int)currentPermission;
			pc += 1;
			if (pc > 4)
			{
				pc = 0;
			}
			currentPermission = (eAccessPermission)pc;
			UpdateLabels();
		}
		else if (id.Equals("Browse_Server_Page_Left_Arrow"))
		{
			// Paging wraps: left from the first page goes to maxPage, and right from the last
			// returns to 0; the rows are refilled on the next Update.
			currentPage -= 1;
			if (currentPage < 0)
			{
				currentPage = maxPage;
			}

			pageLabel.text = string.Format("{0}/{1}", currentPage + 1, maxPage + 1);
			entriesDirty = true;
		}
		else if (id.Equals("Browse_Server_Page_Right_Arrow"))
		{
			currentPage += 1;
			if (currentPage > maxPage)
			{
				currentPage = 0;
			}

			pageLabel.text = string.Format("{0}/{1}", currentPage + 1, maxPage + 1);
			entriesDirty = true;
		}
	}
}
