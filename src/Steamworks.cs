using System;
using UnityEngine;
using ManagedSteam;
using ManagedSteam.SteamTypes;

/// <summary>
/// The game's front end to Steam. It sits on the first scene's object beside BootStrap and lives for the
/// whole run: Awake starts Steam and reads the user's name and avatar, Update raises Steam's callbacks each frame,
/// and CleanUp (WorldScript on quit, or this object's OnDestroy) shuts Steam down. Callers check
/// SteamInitialised or ObtainedUserData before using SteamInterface.
/// </summary>
public class Steamworks : MonoBehaviour
{
    public static bool SteamInitialised;
    public static bool ObtainedUserData;
    public static Steam SteamInterface;
    public static string SteamName;
    /// <summary>The user's Steam picture; null when the user has none.</summary>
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
        SteamAvatar = ReadAvatar(SteamInterface.User.GetSteamID());
        ObtainedUserData = true;
        Debug.Log("Steam started for " + SteamName + " (" + SteamInterface.User.GetSteamID() + ")");
    }

    /// <summary>Steam's image rows run top first, the texture's bottom first.</summary>
    static Texture2D ReadAvatar(SteamID user)
    {
        int image = SteamInterface.Friends.GetMediumFriendAvatar(user);
        uint width, height;
        if (image == 0 || !SteamInterface.Utils.GetImageSize(image, out width, out height)) return null;
        byte[] rgba = new byte[width * height * 4];
        SteamInterface.Utils.GetImageRGBA(image, rgba, rgba.Length);
        Color32[] pixels = new Color32[width * height];
        for (int i = 0; i < pixels.Length; i++)
        {
            int source = 4 * ((int)(height - 1 - i / width) * (int)width + (int)(i % width));
            pixels[i] = new Color32(rgba[source], rgba[source + 1], rgba[source + 2], rgba[source + 3]);
        }
        Texture2D avatar = new Texture2D((int)width, (int)height);
        avatar.SetPixels32(pixels);
        avatar.Apply();
        return avatar;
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
