/*
 * Unpauses the game on press-down and tints its sprite white while the pointer hovers over it and
 * grey otherwise; enabling the object resets the tint to grey.
 */
using UnityEngine;

public class ResumeButton : MonoBehaviour 
{
	void OnEnable()
	{
		gameObject.GetComponent<UISprite>().color = Color.grey;
	}
	private void OnPress( bool isDown )
	{
		if (isDown)
		{
			UIManager.instance.UnpauseGame();
		}
	}
	
	void OnHover( bool isOver )
	{
		if (isOver)
		{
			gameObject.GetComponent<UISprite>().color = Color.white;
		}
		else
		{
			gameObject.GetComponent<UISprite>().color = Color.grey;
		}
	}
}
