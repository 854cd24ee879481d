/*
 * Forwards a click to the parent object as a CloseButtonPressed message.
 */
using UnityEngine;

public class NetworkPanelCloseButtonScript : MonoBehaviour
{
	public void OnClick()
	{
		transform.parent.SendMessage( "CloseButtonPressed" );
	}
}
