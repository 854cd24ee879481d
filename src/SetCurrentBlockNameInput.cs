/*
 * Mirrors the workshop name into this text input every frame while the input is not focused. On
 * submit it writes the typed text back as the workshop name and marks the workshop dirty.
 */
using System;
using UnityEngine;

public class SetCurrentBlockNameInput : MonoBehaviour
{
    private UIInput mUIInput;

    void Start ()
    {
        mUIInput = gameObject.GetComponent<UIInput>();
	}
	
    void Update ()
    {
        // While the input is focused, Update stops overwriting it so typed text is kept, and tells
        // UIManager a text field is being edited.
        if(mUIInput.selected)
        {
            UIManager.EditingTextField();
            return;
        }
		Workshop lWorkshop = WorldScript.instance.localPlayerInstance.mWorkshop;
        if(lWorkshop!=null)
        {
            mUIInput.text=lWorkshop.mName;
        }
	}
    
    void OnSubmit()
    {
        Debug.Log("Text submitted as :"+mUIInput.text);
        Workshop lWorkshop = WorldScript.instance.localPlayerInstance.mWorkshop;
        if(lWorkshop==null)
        {
            Console.Log("GUI ERROR : workshop name command only works inside a workshop");
            return;
        }
        lWorkshop.mName = mUIInput.text;
        lWorkshop.MarkDirty();
        UIManager.TextFieldSubmit();
    }
}
