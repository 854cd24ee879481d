using System;
using UnityEngine;
using ManagedSteam;
using ManagedSteam.SteamTypes;

/// <summary>
/// The game's front end to Steam. It sits on the first scene's object beside BootStrap and lives for the
/// whole run: Awake starts Steam and reads the user's name, Update raises Steam's callbacks each frame,
/// and CleanUp (WorldScript on quit, or this object's OnDestroy) shuts Steam down. Callers check
/// SteamInitialised or ObtainedUserData before using SteamInterface.
/// </summary>
public class Steamworks : MonoBehaviour
{
    public static bool SteamInitialised;
    public static bool ObtainedUserData;
    public static Steam SteamInterface;
    public static string SteamName;
    /// <summary>Stays null: no avatar image is read.</summary>
    public static Texture2D SteamAvatar;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        try
        {
            SteamInterface = Steam.Initialize(new AppID((uint)NetworkManager.AppID));
        }
        catch (Exception e)
        {
            Debug.LogError("Steam failed to start: " + e.Message);
            return;
        }
        SteamInitialised = true;
        SteamName = SteamInterface.Friends.GetPersonaName();
        ObtainedUserData = true;
        Debug.Log("Steam started for " + SteamName + " (" + SteamInterface.User.GetSteamID() + ")");
    }

    void Update()
    {
        if (SteamInterface != null) SteamInterface.Update();
    }

    void OnDestroy()
    {
        CleanUp();
    }

    public static void CleanUp()
    {
        if (SteamInterface == null) return;
        // The network threads use Steam: they stop first (on the menu nothing else stops them).
        if (NetworkManager.instance != null) NetworkManager.instance.CleanUp();
        SteamInitialised = false;
        ObtainedUserData = false;
        SteamInterface.Shutdown();
        SteamInterface = null;
    }
}
