/*
 * On button release, tells the sign edit panel to accept the edit.
 */
using UnityEngine;

public class SignEditAccept : MonoBehaviour {
	void OnPress( bool isDown )
	{
		if (!isDown)
		{
			SignEditPanelScript.instance.AcceptEdit();
		}
	}
}
