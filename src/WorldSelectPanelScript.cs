/*
 * Drives the world-select menu panel. Each frame it fades the panel in while the World option is
 * current and fades it out otherwise. For the selected slot it shows either a saved world's path
 * and mode with the Enter button, or a default name, the Create button and mode arrows for an
 * empty slot. The empty-slot branch stores that name in the public static UserWorldName, and the
 * arrows flip the public static SelectedGameMode. Button clicks are routed by object name: the
 * arrows switch mode, Enter and Create both load the selected level, and Back requests the start
 * menu.
 */
using UnityEngine;

public class WorldSelectPanelScript : MonoBehaviour {

    public static string UserWorldName = null;


    public UILabel World_Name_Label;
    public GameObject CreateButton;
    public GameObject EnterButton;

    public static eGameMode SelectedGameMode;

    public UILabel Survival_Creative_Label;
    public UILabel Survival_Toggle_Label;
    public GameObject GameModeLeftArrow;
    public GameObject GameModeRightArrow;

	// Use this for initialization
	void Start () {
	
	}

    /// <summary>
    /// Maps a slot index to a fixed default name; any index outside 0 to 9 gives an empty string.
    /// </summary>
    public static string GetDefaultWorldNameFromIndex(int lnIndex)
    {
        string newWorldName = string.Empty;
        if(lnIndex == 0)
            newWorldName = "World";
        if (lnIndex == 1)
            newWorldName = "Happyville";
        if (lnIndex == 2)
            newWorldName = "Blockland";
        if (lnIndex == 3)
            newWorldName = "Voxton";
        if (lnIndex == 4)
            newWorldName = "Cubeford";
        if (lnIndex == 5)
            newWorldName = "Hexahedronland";
        if (lnIndex == 6)
            newWorldName = "My First Fortress";
        if (lnIndex == 7)
            newWorldName = "Coalville";
        if (lnIndex == 8)
            newWorldName = "DeepTown";
        if (lnIndex == 9)
            newWorldName = "LackOfSlotsVille";
        return newWorldName;
    }

    // Update is called once per frame
    void Update() {

        if (MainMenuCamScript.meCurrentOption == MainMenuCamScript.eOptions.World)
        {
            // Adds elapsed seconds each frame, so from zero the panel reaches alpha 1 after about
            // one second on this option.
            gameObject.GetComponent<UIPanel>().alpha = gameObject.GetComponent<UIPanel>().alpha + Time.deltaTime;

            // Until world data exists, labels and buttons keep whatever state they last had.
            if (WorldSelectConsole.maWorldData != null)
            {
                // Indexes below the world count are saved worlds; any index at or past it is an
                // empty slot, e.g. with 3 worlds, index 3 shows "Voxton" and Create.
                if (MainMenuCamScript.mnCurrentlySelectedWorld < WorldSelectConsole.maWorldData.Length)
                {
                    World_Name_Label.text = WorldSelectConsole.maWorldData[MainMenuCamScript.mnCurrentlySelectedWorld].mPath;
                    CreateButton.SetActive(false);
                    EnterButton.SetActive(true);
                    if (WorldSelectConsole.maWorldData[MainMenuCamScript.mnCurrentlySelectedWorld].meGameMode == eGameMode.eCreative)
                        Survival_Creative_Label.text = "Creative";
                    else
                        Survival_Creative_Label.text = "Survival";
                    // A saved world's mode is fixed, so the toggle label and arrows are hidden.
                    Survival_Toggle_Label.gameObject.SetActive(false);
                    GameModeLeftArrow.SetActive(false);
                    GameModeRightArrow.SetActive(false);
                }
                else
                {
                    string newWorldName = GetDefaultWorldNameFromIndex(MainMenuCamScript.mnCurrentlySelectedWorld);
                    World_Name_Label.text = newWorldName;
                    UserWorldName = newWorldName;
                    CreateButton.SetActive(true);
                    EnterButton.SetActive(false);
                    if (WorldSelectPanelScript.SelectedGameMode == eGameMode.eCreative)
                        Survival_Creative_Label.text = "Creative";
                    else
                        Survival_Creative_Label.text = "Survival";
                    Survival_Toggle_Label.gameObject.SetActive(true);
                    GameModeLeftArrow.SetActive(true);
                    GameModeRightArrow.SetActive(true);

                }
            }
        }
        else
        {
            // Multiplying by 0.9 each frame decays alpha toward zero, e.g. 1 becomes about 0.59
            // after five frames.
            gameObject.GetComponent<UIPanel>().alpha = gameObject.GetComponent<UIPanel>().alpha * 0.9f;
        }
	}



    void ButttonClick(object obj)
    {

        // The click argument is the pressed button's object name.
        string lsButton = (string)obj;

        Debug.Log("World select panel click: " + lsButton);

        // With two modes, either arrow simply flips between creative and survival.
        if(lsButton.Equals("World_Mode_Right_Arrow"))
        {
            if (WorldSelectPanelScript.SelectedGameMode == eGameMode.eCreative)
                WorldSelectPanelScript.SelectedGameMode = eGameMode.eSurvival;
            else
                WorldSelectPanelScript.SelectedGameMode = eGameMode.eCreative;
        }
        // This starts a separate chain, so after a right-arrow click the later names are still
        // tested but none match.
        if (lsButton.Equals("World_Mode_Left_Arrow"))
        {
            if (WorldSelectPanelScript.SelectedGameMode == eGameMode.eCreative)
                WorldSelectPanelScript.SelectedGameMode = eGameMode.eSurvival;
            else
                WorldSelectPanelScript.SelectedGameMode = eGameMode.eCreative;
        }
        else if (lsButton.Equals("Enter_World_Button"))
        {
            // Enter and Create call the same loader, which is given no argument beyond the current
            // slot selection.
            MainMenuCamScript.LoadCurrentlySelectedLevel();
        }
        else if (lsButton.Equals("Create_World_Button"))
        {
            MainMenuCamScript.LoadCurrentlySelectedLevel();
        }
        else if (lsButton.Equals("Reset_World_On_Button") || lsButton.Equals("Upload_World_On_Button"))
        {
        }
        else if (lsButton.Equals("World_Back_Button"))
        {
            // Only the next option is set here; this panel fades out once the current option stops
            // being World.
            MainMenuCamScript.meNextOption = MainMenuCamScript.eOptions.StartMenu;
        }
    }
}
