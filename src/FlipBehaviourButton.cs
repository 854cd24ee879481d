/*
 * Ties one checkbox to one workshop behaviour, chosen by parsing the GameObject's name as an
 * eCustomObjectBehaviours member. OnEnable and Update set the tick from whether the workshop
 * currently holds that behaviour. CheckBoxChange adds a new CustomObjectBehaviour or removes the
 * existing one when the box is toggled.
 */
using System;
using System.Linq;
using UnityEngine;

public class FlipBehaviourButton : MonoBehaviour
{
    private eCustomObjectBehaviours mOurBehaviour;
    private UICheckbox mCheckBox;

    void OnEnable()
    {
		if(gameObject==null)
        {
            Debug.Log("Flip Behaviour Button enabled, but gameObject is null?");
            return;
        }
        // The template checkbox's name is not an enum member, and Enum.Parse would throw an
        // ArgumentException on it.
        if(gameObject.name=="Behaviour_Filter_Checkbox")
        {
            return;
        }
        // The name has to match a member exactly, because Enum.Parse is case-sensitive here.
        mOurBehaviour =(eCustomObjectBehaviours)Enum.Parse(typeof(eCustomObjectBehaviours), gameObject.name) ;
        Workshop lWorkshop = WorldScript.instance.localPlayerInstance.mWorkshop;
        if(lWorkshop==null)
        {
            return;
        }
        mCheckBox = gameObject.GetComponent<UICheckbox>();
        if(lWorkshop.GetBehaviour(mOurBehaviour)==null)
        {
            mCheckBox.isChecked = false;
        }else{
            mCheckBox.isChecked = true;
        }
    }
    /// <summary>
    /// Resyncing every frame shows changes to the workshop made elsewhere.
    /// </summary>
    void Update()
    {
        //Keep it update
        Workshop lWorkshop = WorldScript.instance.localPlayerInstance.mWorkshop;
        if(lWorkshop==null)
        {
            return;
        }
        mCheckBox = gameObject.GetComponent<UICheckbox>();
        if(lWorkshop.GetBehaviour(mOurBehaviour)==null)
        {
            mCheckBox.isChecked = false;
        }else{
            mCheckBox.isChecked = true;
        }
    }
    void CheckBoxChange(bool lbChecked)
    {
        Workshop lWorkshop = WorldScript.instance.localPlayerInstance.mWorkshop;
        if(lWorkshop==null)
        {
            return;
        }
        Debug.Log("Toggling behaviour ["+gameObject.name+"]");
        if(lbChecked)
        {
            // The behaviour is only added when it is absent, so toggling twice never adds it
            // twice.
            if(lWorkshop.GetBehaviour(mOurBehaviour)!=null)
            {
                return;
            }
            Debug.Log("Adding "+mOurBehaviour.ToString()+" to "+gameObject.name);
            CustomObjectBehaviour lBehaviour = new CustomObjectBehaviour();
            lBehaviour.mBehaviour = mOurBehaviour;
            lWorkshop.AddBehaviour(lBehaviour);
            return;
        }
        // Removal is only attempted when the behaviour is present.
        if(lWorkshop.GetBehaviour(mOurBehaviour)==null)
        {
            return;
        }
        Debug.Log("Removing "+mOurBehaviour.ToString()+" from "+gameObject.name);
        lWorkshop.RemoveBehaviour(mOurBehaviour);
    }
}
