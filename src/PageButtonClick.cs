/*
 * Forwards a page button press, by object name, to the panel.
 */
using UnityEngine;

public class PageButtonClick : MonoBehaviour
{
	private void OnPress(bool isDown)
	{
		if (isDown)
		{
			BlockSelectPanel.instance.PageClicked(base.gameObject.name);
		}
	}
}
