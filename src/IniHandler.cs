/*
 * Loads the settings ini from the user's persistent data folder, seeding that file from a bundled
 * default copy when it does not exist yet.
 */
using UnityEngine;
using System.IO;

public class IniHandler
{
	public static string SETTINGS_INI_FILE = "settings.ini";
	
	public static Common.Ini LoadSettingsIni()
	{
		
		string lSettingsIniPath = Application.persistentDataPath + Path.DirectorySeparatorChar + SETTINGS_INI_FILE;
		if(File.Exists(lSettingsIniPath))
		{
			Debug.Log("Loading " + SETTINGS_INI_FILE + " file from: " + lSettingsIniPath);
			return new Common.Ini(lSettingsIniPath, true);
		} else {
			// Relative path, resolved against the working directory; if it is absent the method
			// returns null.
			var lDefaultIniPath =  "Default" + Path.DirectorySeparatorChar  + SETTINGS_INI_FILE;
			if(!File.Exists(lDefaultIniPath))
			{
				Debug.LogError("Could not find ini in data dir at: " + lDefaultIniPath);
				return null;
			}
			
			Debug.Log("Loading " + SETTINGS_INI_FILE + " file from: " + lDefaultIniPath);
			Common.Ini ini = new Common.Ini(lDefaultIniPath, true);
			// Retargeting before writing saves the defaults as the user file, so later calls take
			// the first branch.
			ini.ChangeFileName(lSettingsIniPath);
			
			//Writes the default settings to the user's settings.ini
			ini.WriteToDisk();
		
			return ini; //return the default settings.ini as a last resort..
		}
	}
	
	/// <summary>
	/// Builds a settings file under the application data Default folder with a config section and
	/// an empty world path, then writes it.
	/// </summary>
	private static Common.Ini CreateDefaultSettingsFile()
	{
		string iniFilePath = Application.dataPath + Path.DirectorySeparatorChar + "Default" + Path.DirectorySeparatorChar + SETTINGS_INI_FILE;
		Common.Ini ini = new Common.Ini(iniFilePath, false);
		ini.AddSection("config");
		
		//Insert values
		ini.SetString("world path", string.Empty);
		
		ini.WriteToDisk();
		return ini;
	}
}
