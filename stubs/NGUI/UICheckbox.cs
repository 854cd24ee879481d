// Stand-in for the UI library's (NGUI) checkbox: keeps its state, shows it on checkSprite, flips on a click, and
// sends CheckBoxChange (with the new state) to its own object when the state changes.
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
    /// <summary>The message the game's checkbox scripts listen for (FlipBehaviourButton).</summary>
    const string ChangeMessage = "CheckBoxChange";

    public UISprite checkSprite;
    bool mbChecked;

    public bool isChecked
    {
        get { return mbChecked; }
        set
        {
            if (checkSprite != null) checkSprite.alpha = value ? 1f : 0f;
            if (mbChecked == value) return;
            mbChecked = value;
            SendMessage(ChangeMessage, value, SendMessageOptions.DontRequireReceiver);
        }
    }

    void OnClick() { isChecked = !isChecked; }
}
