/*
 * Runs the sign text editor panel. OnEnable finds and focuses the input field, then loads the
 * selected sign's text, or a prompt when the sign is blank, and remembers the starting text.
 * Update keeps UIManager's editing flag set, blinks the caret, and cancels on Escape. AcceptEdit
 * writes the field to the sign and CancelEdit restores the starting text; both clear the flag and
 * hide the panel. Start stores the static instance.
 */
using System;
using UnityEngine;

public class SignEditPanelScript : MonoBehaviour
{
 
    public  GameObject SignField;
    /// <summary>
    /// The sign's text when editing began, or string.Empty when the prompt was shown instead;
    /// CancelEdit restores this value.
    /// </summary>
    String InitialText;
	public static SignEditPanelScript instance;
    int mnUpdates = 0;
	// Use this for initialization
	void Start () {
        instance = this;
	}
	
	// Update is called once per frame
	void Update ()
	{
        mnUpdates++;
        UIManager.mbEditingTextField = true;
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            CancelEdit();
        }

        // The caret blinks on a 60-frame cycle: hidden for remainders 0 to 30 and shown for 31 to
        // 59. For example, at mnUpdates = 45 the caret is "|".
        if((mnUpdates%60)<=30)
        {
		    SignField.GetComponent<UIInput>().caratChar = "";
		    SignField.GetComponent<UIInput>().text = SignField.GetComponent<UIInput>().text;
        }else{
            SignField.GetComponent<UIInput>().caratChar = "|";
		    SignField.GetComponent<UIInput>().text = SignField.GetComponent<UIInput>().text;
        }
	}

    void OnEnable()
    {
        Debug.Log("U WANNA EDIT SIGGGGN?");
        if(!gameObject.activeSelf)
        {
            Debug.Log("Sign isn't active");
        }
        if(SignField == null)
        {
            SignField = GameObject.Find("Sign_Input_Text_Label");
        }
        if(SignField == null)
        {
            return;
        }
        SignField.GetComponent<UIInput>().selected = true;
		if(WorldScript.instance == null)
        {
            return;
        }	
		if(!WorldScript.instance.mbPlayerSpawned)
        {
            return;
        }	
        LocalPlayerScript player = WorldScript.instance.localPlayerInstance;
        Sign sign = player.mPlayerBlockPicker.selectedEntity as Sign;
        if(sign == null)
        {
            Console.Log("You must have a sign selected");
            return;
        }
        // A blank sign shows a usage prompt, and InitialText stays empty so AcceptEdit can tell
        // the prompt apart from real text.
        if((sign.mText == null)||(sign.mText == string.Empty))
        {
            SignField.GetComponent<UIInput>().text = "Sign. Use Ctrl-Enter for editing multiple lines";
            InitialText = string.Empty ;
        }else{
            SignField.GetComponent<UIInput>().text = sign.mText;
            InitialText = sign.mText;
        }
    }
    void OnSubmit()
    {
        Debug.Log("Played has submitted text in a sign");
    }

    public void AcceptEdit()
    {
        if(!WorldScript.instance.mbPlayerSpawned)
        {
            return;
        }
        LocalPlayerScript player = WorldScript.instance.localPlayerInstance;
        Sign sign = player.mPlayerBlockPicker.selectedEntity as Sign;
        if(sign == null)
        {
            Console.Log("You must have a sign selected");
            return;
        }
        string desiredText = SignField.GetComponent<UIInput>().text;
        Console.Log("Setting sign text to ["+desiredText+"]");
        // An empty field, or the unchanged prompt on a sign that started blank, becomes null. This
        // keeps the prompt from being saved as the sign's text.
        if(string.IsNullOrEmpty(desiredText) || (string.IsNullOrEmpty(InitialText) && desiredText == "Sign. Use Ctrl-Enter for editing multiple lines"))
        {
            desiredText = null;
        }
    
        sign.SetText(desiredText);
        UIManager.mbEditingTextField = false;
        gameObject.SetActive(false);
    }
    public void CancelEdit()
    {
        SignField.GetComponent<UIInput>().text = InitialText;
        UIManager.mbEditingTextField = false;
        gameObject.SetActive(false);
    }
}
