using UnityEngine;

/// <summary>
/// The HUD root: the input permissions the player scripts read, the pause (Escape: the player stands
/// still and the cursor is free), the info text, the cross-hair and the HUD panels. The panels are
/// the fields below; they must start active so their Awake and Start run (PaintPanel.instance and
/// BlockSelectPanel.instance are read while they are closed), and this hides them.
/// E uses the block the player looks at: a sign, light, power hub or manufacturing plant opens its
/// panel; any other block opens the paint panel with the paint gun, else the block select panel.
/// E again (or the panel's own close button) closes it. While a panel is open the cursor is free
/// and the player neither looks nor builds.
/// </summary>
public class UIManager : MonoBehaviour
{
	public static UIManager instance;

	public static bool mbEditingTextField;
	public static bool GamePaused;
	public static bool AllowBuilding = true;
	public static bool AllowLooking = true;
	public static bool AllowMovement = true;
	/// <summary>
	/// Building waits while this is above zero; it counts down each frame, on past zero.
	/// </summary>
	public static float DisallowBuildingTimer;
	/// <summary>
	/// The hot bar shows only while the laser drill, the building tool, is held.
	/// </summary>
	public static bool HotBarHidden;

	public GameObject Pause_Panel;
	public GameObject Settings_Panel;
	public GameObject SuperBuild_Panel;
	public GameObject CopyPaste_Panel;
	public GameObject Paint_Panel;
	public GameObject Sign_Panel;
	public GameObject Light_Panel;
	public GameObject PowerHub_Panel;
	public GameObject Crafting_Panel;
	public GameObject BlockSelect_Panel;
	public GameObject Survival_Help_Panel;
	public GameObject WorkshopDetailPanel;
	public GameObject WorkshopBehaviourPanel;
	public GameObject CrossHair;
	public UILabel Info_Text_Label;

	GameObject mOpenPanel;
	bool mbPanelOpenAtFrameStart;
	bool mbBlockSelectHidden;

	// SetInfoText is called from the gameplay thread too, so it only sets these; Update shows them.
	string mInfoText = string.Empty;
	float mrInfoTextTimer;

	public static void EditingTextField()
	{
		mbEditingTextField = true;
	}

	public static void TextFieldSubmit()
	{
		mbEditingTextField = false;
	}

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		foreach (GameObject lPanel in new GameObject[] { Pause_Panel, Settings_Panel, SuperBuild_Panel, CopyPaste_Panel, Paint_Panel, Sign_Panel, Light_Panel, PowerHub_Panel, Crafting_Panel, Survival_Help_Panel, WorkshopDetailPanel, WorkshopBehaviourPanel })
		{
			lPanel.SetActive(false);
		}
	}

	void Update()
	{
		// Hidden one frame late, after BlockSelectPanel.Start has set its instance and found its slots.
		if (!mbBlockSelectHidden)
		{
			BlockSelect_Panel.SetActive(false);
			mbBlockSelectHidden = true;
		}

		DisallowBuildingTimer -= Time.deltaTime;

		mrInfoTextTimer -= Time.deltaTime;
		string lsText = mrInfoTextTimer > 0f ? mInfoText : string.Empty;
		if (Info_Text_Label.text != lsText)
		{
			Info_Text_Label.text = lsText;
			if (lsText.Length > 0)
				Debug.Log("Info: " + lsText);
		}

		// A panel closed by its own buttons (sign, power hub) gives the controls back here.
		if (mOpenPanel != null && !mOpenPanel.activeSelf)
			ClosePanel();

		// Escape belongs to whatever was open as the frame began: the console, a text field, the
		// settings and paint panels (they close on it themselves) or a panel E opened.
		if (Input.GetKeyDown(KeyCode.Escape) && !mbPanelOpenAtFrameStart)
		{
			if (GamePaused)
			{
				UnpauseGame();
			}
			else
			{
				GamePaused = true;
				AllowMovement = false;
				Pause_Panel.SetActive(true);
				Screen.lockCursor = false;
			}
		}

		if (Input.GetKeyDown(KeyCode.E) && !GamePaused && !Console.IsOpen && !mbEditingTextField && WorldScript.instance.mbPlayerSpawned)
			UseSelectedBlock();
	}

	void LateUpdate()
	{
		mbPanelOpenAtFrameStart = Console.IsOpen || mbEditingTextField || Settings_Panel.activeSelf || mOpenPanel != null;
	}

	void UseSelectedBlock()
	{
		if (mOpenPanel == Paint_Panel)
		{
			// As its close button does, so the colour goes into the panel's history.
			PaintPanel.instance.Close();
			return;
		}
		if (mOpenPanel != null)
		{
			ClosePanel();
			return;
		}

		SegmentEntity lEntity = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectedEntity;
		GameObject lPanel = WeaponSelectScript.meActiveWeapon == eWeaponType.ePaintGun ? Paint_Panel : BlockSelect_Panel;
		if (lEntity is Sign)
		{
			lPanel = Sign_Panel;
		}
		else if (lEntity is ConfigurableLight)
		{
			lPanel = Light_Panel;
		}
		else if (lEntity is CentralPowerHub)
		{
			lPanel = PowerHub_Panel;
			lPanel.GetComponent<CentralPowerHubPanelScript>().mSelectedHub = (CentralPowerHub)lEntity;
		}
		else if (lEntity is ManufacturingPlant)
		{
			lPanel = Crafting_Panel;
			lPanel.GetComponent<CraftingPanelLabel>().mSelectedPlant = (ManufacturingPlant)lEntity;
		}

		mOpenPanel = lPanel;
		lPanel.SetActive(true);
		Screen.lockCursor = false;
		AllowLooking = false;
		AllowBuilding = false;
	}

	void ClosePanel()
	{
		mOpenPanel.SetActive(false);
		mOpenPanel = null;
		Screen.lockCursor = true;
		AllowLooking = true;
		AllowBuilding = true;
		// The click that closed the panel does not build.
		DisallowBuildingTimer = 0.5f;
	}

	public void ClosePaintPanel()
	{
		ClosePanel();
	}

	public void UnpauseGame()
	{
		GamePaused = false;
		AllowMovement = true;
		Pause_Panel.SetActive(false);
		Screen.lockCursor = true;
		DisallowBuildingTimer = 0.5f;
	}

	public void OpenSettingsPanel()
	{
		Settings_Panel.SetActive(true);
	}

	public void CloseSettingsPanel()
	{
		Settings_Panel.SetActive(false);
	}

	public void OpenSuperBuildPanel()
	{
		SuperBuild_Panel.SetActive(true);
	}

	public void CloseSuperBuildPanel()
	{
		SuperBuild_Panel.SetActive(false);
	}

	public void OpenCopyPastePanel()
	{
		CopyPaste_Panel.SetActive(true);
	}

	public void CloseCopyPastePanel()
	{
		CopyPaste_Panel.SetActive(false);
	}

	public void ShowCrossHair()
	{
		CrossHair.SetActive(true);
	}

	public void HideCrossHair()
	{
		CrossHair.SetActive(false);
	}

	public void ChangeWeaponRelatedDisplays(eWeaponType leType)
	{
		HotBarHidden = leType != eWeaponType.eLaserDrill;
	}

	public void SetInfoText(string lsText, float lrSeconds)
	{
		mInfoText = lsText;
		mrInfoTextTimer = lrSeconds;
	}

	/// <summary>
	/// WorkshopManager calls this from the gameplay thread while the player is at a workshop.
	/// </summary>
	public void WorkshopNearby()
	{
		SetInfoText("Workshop nearby", 0.5f);
	}
}
