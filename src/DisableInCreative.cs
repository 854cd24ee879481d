/*
 * In creative mode destroys its GameObject; otherwise removes only itself.
 */
using UnityEngine;

public class DisableInCreative : MonoBehaviour 
{

	void Start ()
	{
		if (WorldScript.meGameMode == eGameMode.eCreative)
		{
			GameObject.Destroy(gameObject);
		} else
		{
			GameObject.Destroy(this);
		}
	}
}
