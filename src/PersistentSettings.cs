using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Settings kept for the whole run. PersistentInit loads them from the [config] section of
/// settings.ini (IniHandler: the user's copy under Application.persistentDataPath, made from
/// Default/settings.ini on the first run); SaveSettings writes them back. Without an ini the
/// defaults below are used and nothing is saved.
/// </summary>
public static class PersistentSettings
{
	const string SECTION = "config";

	/// <summary>
	/// The world the game scene starts; set by the main menu.
	/// </summary>
	public static WorldData SelectedWorld;

	public static Common.Ini settingsIni;

	public static CacheUsageType cacheUsage = CacheUsageType.NoCache;
	public static bool AutoBalanceFrameRate = true;
	public static int TargetFrameRate = 60;
	/// <summary>
	/// 30 leaves the mouse unscaled (LocalPlayerScript divides by 30); never below 1.
	/// </summary>
	public static float MouseXSensitivity = 30f;
	public static float MouseYSensitivity = 30f;
	public static bool InvertMouse;
	/// <summary>
	/// The signed-in Steam user's name; it names the player's folder in each world.
	/// </summary>
	public static string UserName;

	public static void PersistentInit()
	{
		UserName = Steamworks.SteamName;
		settingsIni = IniHandler.LoadSettingsIni();
		if (settingsIni == null)
			return;
		SelectSection();
		cacheUsage = (CacheUsageType)Read("cache usage", (int)cacheUsage);
		AutoBalanceFrameRate = Read("auto balance frame rate", AutoBalanceFrameRate);
		TargetFrameRate = Read("target frame rate", TargetFrameRate);
		MouseXSensitivity = Read("mouse x sensitivity", MouseXSensitivity);
		MouseYSensitivity = Read("mouse y sensitivity", MouseYSensitivity);
		InvertMouse = Read("invert mouse", InvertMouse);
	}

	public static void SaveSettings()
	{
		if (settingsIni == null)
			return;
		SelectSection();
		Write("cache usage", (int)cacheUsage);
		Write("auto balance frame rate", AutoBalanceFrameRate);
		Write("target frame rate", TargetFrameRate);
		Write("mouse x sensitivity", MouseXSensitivity);
		Write("mouse y sensitivity", MouseYSensitivity);
		Write("invert mouse", InvertMouse);
		settingsIni.WriteToDisk();
		Debug.Log("Settings saved");
	}

	static void SelectSection()
	{
		if (!settingsIni.ContainsSection(SECTION))
			settingsIni.AddSection(SECTION);
		settingsIni.SetSection(SECTION);
	}

	/// <summary>
	/// A missing or unreadable value keeps the default.
	/// </summary>
	static T Read<T>(string key, T defaultValue)
	{
		try
		{
			return (T)Convert.ChangeType(settingsIni.GetString(key, Convert.ToString(defaultValue, CultureInfo.InvariantCulture)), typeof(T), CultureInfo.InvariantCulture);
		}
		catch (Exception)
		{
			return defaultValue;
		}
	}

	static void Write(string key, object value)
	{
		settingsIni.SetString(key, Convert.ToString(value, CultureInfo.InvariantCulture));
	}
}
