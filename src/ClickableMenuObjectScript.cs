using UnityEngine;

/// <summary>
/// This script is for the main menu. All of its functions are empty, and 
/// simply relay the clicked element and OnClick through to the mainMenuCam.
/// A bit of general purpose programming for the win?
/// </summary>
public class ClickableMenuObjectScript : MonoBehaviour
{
    MainMenuCamScript mainCam;
    public string clickName = "Default Button";

    void Awake()
    {

    }

	// Use this for initialization
	void Start () 
    {
        // Determine our mainMenuCam.
        mainCam = FindObjectOfType(typeof(MainMenuCamScript)) as MainMenuCamScript;
        // A menu without the camera script fails at start instead of on the first click.
        if (mainCam == null)
        {
            throw new AssertException("ClickableMenuObjectScript " + gameObject.name + " could not find MainMenuCamScript");
        }
	}

    /// <summary>
    /// Mouse is up while clicking, return what we've been clicking on.
    /// </summary>
    void OnClick()
    {
        // Dispatched by method name, so the compiler does not catch a rename of OnSceneObjectClick
        // on the camera. clickName tells the camera which element was clicked.
        mainCam.gameObject.SendMessage("OnSceneObjectClick", clickName);
    }
}
