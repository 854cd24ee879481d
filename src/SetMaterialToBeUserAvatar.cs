/*
 * Waits for Steam to initialise, then puts the Steam avatar on this object's main texture once
 * user data is obtained, and logs one warning if it is not.
 */
using UnityEngine;

public class SetMaterialToBeUserAvatar : MonoBehaviour {
	bool	mbConfigured;
	bool	mbErrorShown;

	// Update is called once per frame
	void Update () {
		if(Steamworks.SteamInitialised == false) {
			return;
		}
		if(Steamworks.ObtainedUserData) {
			if(mbConfigured == false) {
				// Use the image loaded!
				mbConfigured	= true;
				gameObject.renderer.material.mainTexture	= Steamworks.SteamAvatar;
				Debug.Log("Successfully changed " + gameObject.name + " to use Steam Avatar");
			}
		}
		else if(!Steamworks.ObtainedUserData && !mbErrorShown) {
			Debug.Log("Warning, user has changed avatar and this is not reflected in game");
			mbErrorShown	= true;
		}
	}
}
