/*
 * On button release, tells the sign edit panel to cancel the edit.
 */
using UnityEngine;

public class SignEditCancel : MonoBehaviour {

	void OnPress( bool isDown )
	{
		if (!isDown)
		{
			SignEditPanelScript.instance.CancelEdit();
		}
	}
}
