/*
 * Forwards clicks to the panel two levels up, passing this object's name.
 */
using UnityEngine;

public class ServerBrowserPanelButtonScript : MonoBehaviour
{
	void OnClick()
	{
		transform.parent.parent.gameObject.SendMessage("ButtonClicked", gameObject.name);
	}
}
