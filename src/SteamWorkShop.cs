/*
 * Once Steam is initialised, holding S and pressing U zips the current world folder and publishes
 * it as a public Workshop item. The flag lets this component upload only once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using ManagedSteam.SteamTypes;

public class SteamWorkShop : MonoBehaviour {
	// hack!
	bool	mbUploadedWorld;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(!Steamworks.SteamInitialised) {
			return;
		}

		// GetKey checks that S is held, and GetKeyDown is true only on the frame U goes down, so
		// one press starts one upload.
		if(!mbUploadedWorld && Input.GetKey(KeyCode.S)) {
			if(Input.GetKeyDown(KeyCode.U)) {
				string	lWorldPath	= WorldScript.GetWorldPath();
				UploadWorld(lWorldPath);
				mbUploadedWorld	= true;
			}
		}
	}

	void UploadWorld(string lWorldPath)
	{
		// unique id, not required
		string	UniqueName		= String.Empty;
		string	Title			= "Sample Demo World";
		string	Description		= "This is the description, less than 8,000 characters, of Sample Demo World. A LOT less than 8,000";
		AppID	AppID			= Steamworks.SteamInterface.AppID;
		RemoteStoragePublishedFileVisibility	Visibility	= RemoteStoragePublishedFileVisibility.Public;

		List<string>		Tags			= new List<string>();
		Tags.Add("FortressCraftWorkshopItem");	// Only sift for FortressCraft worlds!

		// Zip up the world
		string	lWorkshopZipPath	= Application.persistentDataPath + Path.DirectorySeparatorChar + "WorkshopUpload.zip";
		// Removes any earlier archive at this path before a new one is built.
		if(File.Exists(lWorkshopZipPath)) {
			File.Delete(lWorkshopZipPath);
		}
		Debug.Log("Zipping " + lWorldPath + " to " + lWorkshopZipPath);
		ZipFile	lZipFile	= new ZipFile(lWorkshopZipPath);
		lZipFile.AddDirectory(lWorldPath);
		lZipFile.Save();

		Debug.Log("Uploading to Steam now!");
		// Publishes the archive with the Workshop tag, as a public community file for this app ID.
		Steamworks.SteamInterface.Cloud.PublishWorkshopFile(
			lWorkshopZipPath, UniqueName, AppID, Title, Description, 
			Visibility, 
			Tags, WorkshopFileType.Community);
		Debug.Log("Uploaded to Steam ok!");
	}

	void DownloadWorld(string lUniqueID)
	{

	}
}
