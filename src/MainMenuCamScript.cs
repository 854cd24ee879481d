using UnityEngine;

/// <summary>
/// The main-menu camera. It keeps the menu screen (the next screen takes over on the following
/// frame), receives the clicks that ClickableMenuObjectScript relays from every menu object, starts
/// networking, logs the network status and loads the chosen world.
/// </summary>
public class MainMenuCamScript : MonoBehaviour
{
	public enum eOptions
	{
		StartMenu,
		World,
		ServerBrowser
	}

	public static eOptions meCurrentOption;
	public static eOptions meNextOption;

	/// <summary>
	/// Below WorldSelectConsole.maWorldData.Length a saved world, else a free slot that
	/// WorldSelectPanelScript names.
	/// </summary>
	public static int mnCurrentlySelectedWorld;

	public static bool mbShowNetworkInformationPanel;

	/// <summary>
	/// WorldSelectPanelScript has default names for ten slots.
	/// </summary>
	const int WORLD_SLOTS = 10;

	public GameObject WorldSelectPanel;
	public GameObject ServerBrowserPanel;
	/// <summary>
	/// A child of this object, so its NetworkPanelCloseButtonScript sends CloseButtonPressed here.
	/// </summary>
	public GameObject NetworkCloseButton;

	string mNetworkStatus;

	void Awake()
	{
		// Before the panels' OnEnable: the server browser panel uses the instance there.
		NetworkManager.InitInstance();
	}

	void Start()
	{
		// Settings first: DiskWorld keeps the worlds folder they name from its first use.
		PersistentSettings.PersistentInit();
		WorldSelectConsole.maWorldData = DiskWorld.ReadAvailableWorlds();

		NetworkManager.instance.ProcessCommandLine();
		// Started with "+connect ip:port": join that server without the browser.
		if (!string.IsNullOrEmpty(NetworkManager.instance.mServerCommand))
		{
			NetworkManager.instance.StartClient();
			mbShowNetworkInformationPanel = true;
		}
	}

	void Update()
	{
		if (meCurrentOption != meNextOption)
		{
			meCurrentOption = meNextOption;
			ServerBrowserPanel.SetActive(meCurrentOption == eOptions.ServerBrowser);
			Debug.Log("Main menu: " + meCurrentOption);
		}

		// The network threads write these; no label names them, so changes go to the log.
		string lsStatus = NetworkManager.ConnectionStatusMessage + ": " + NetworkManager.ConnectionInfoMessage;
		if (lsStatus != mNetworkStatus)
		{
			mNetworkStatus = lsStatus;
			Debug.Log("Network: " + lsStatus);
		}
		NetworkCloseButton.SetActive(mbShowNetworkInformationPanel && NetworkManager.ConnectionShowButton);
	}

	/// <summary>
	/// On the world screen the arrows step through the slots and every other click goes to the
	/// world select panel's ButttonClick; on the start screen the clicks choose the next screen.
	/// </summary>
	void OnSceneObjectClick(string clickName)
	{
		if (meCurrentOption == eOptions.World)
		{
			int lnSlots = System.Math.Max(WORLD_SLOTS, WorldSelectConsole.maWorldData.Length);
			if (clickName == "Previous_World_Arrow")
				mnCurrentlySelectedWorld = (mnCurrentlySelectedWorld + lnSlots - 1) % lnSlots;
			else if (clickName == "Next_World_Arrow")
				mnCurrentlySelectedWorld = (mnCurrentlySelectedWorld + 1) % lnSlots;
			else
				WorldSelectPanel.SendMessage("ButttonClick", clickName);
		}
		else if (clickName == "Single_Player")
		{
			meNextOption = eOptions.World;
		}
		else if (clickName == "Multi_Player")
		{
			meNextOption = eOptions.ServerBrowser;
		}
	}

	void CloseButtonPressed()
	{
		mbShowNetworkInformationPanel = false;
		NetworkManager.ConnectionShowButton = false;
	}

	public static void LoadCurrentlySelectedLevel()
	{
		if (mnCurrentlySelectedWorld < WorldSelectConsole.maWorldData.Length)
			PersistentSettings.SelectedWorld = WorldSelectConsole.maWorldData[mnCurrentlySelectedWorld];
		else
			PersistentSettings.SelectedWorld = DiskWorld.CreateWorldData(WorldSelectPanelScript.UserWorldName, WorldSelectPanelScript.SelectedGameMode);
		Debug.Log("Loading world " + PersistentSettings.SelectedWorld.mPath + " (" + PersistentSettings.SelectedWorld.meGameMode + ")");
		Application.LoadLevel("Game");
	}
}
