using UnityEngine;

// Script that destroys the game object after the game has started.

public class DisableAtGameStart : MonoBehaviour {

	// Update is called once per frame
	void Update () 
	{
		// Destroys its own object once the world has a local player instance.
		if(WorldScript.instance!=null && WorldScript.instance.localPlayerInstance !=null)
		{
			Object.DestroyObject(this.gameObject);
		}
	}
}
