/*
 * On a press-down, reports this object's name to the shared block panel.
 */
using UnityEngine;

public class BlockSelectClick:MonoBehaviour {

    void OnPress(bool isDown)
    {
        if (isDown)
            BlockSelectPanel.instance.BlockClicked(gameObject.name);
    }
}
