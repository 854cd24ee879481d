using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Names and places of a world on disk:
/// &lt;worlds dir&gt;/&lt;world&gt;/world.dat, and &lt;worlds dir&gt;/&lt;world&gt;/Segments/d&lt;cx&gt;_&lt;cy&gt;_&lt;cz&gt;.zip, one archive
/// for each cell of 16x16x16 segments (the cell is the segment base shifted right by 8, as
/// SegmentManagerThread.GetArchive does). Segment files inside an archive (or its .cache folder) are
/// named s&lt;x&gt;_&lt;y&gt;_&lt;z&gt;.dat by the segment's place in the cell, 0..15 each.
/// </summary>
public class DiskArchiver
{
	public static string WORLDS_DIR = "Worlds";
	public static string WORLD_SETTINGS_FILE = "world.dat";
	public static string SEGMENT_DIR = "Segments";
	/// <summary>
	/// The world started when none was chosen in the menu; F1..F10 on the start screen change it.
	/// </summary>
	public static string DEBUG_WORLD_DIR = "World";

	private const string DEBUG_SECTION = "debug";

	/// <summary>
	/// The segment folder of the world last opened, null before any.
	/// </summary>
	private static string mCurrentSegmentPath;

	/// <summary>
	/// Ends with a directory separator.
	/// </summary>
	public string mWorldPath;
	private string mSegmentPath;

	/// <summary>
	/// Makes the world's folder and its segment folder at once.
	/// </summary>
	public DiskArchiver(WorldData data)
	{
		mWorldPath = DiskWorld.GetWorldsDir() + Path.DirectorySeparatorChar + data.mPath + Path.DirectorySeparatorChar;
		mSegmentPath = mWorldPath + SEGMENT_DIR;
		if (!Directory.Exists(mSegmentPath))
		{
			Directory.CreateDirectory(mSegmentPath);
			Debug.Log("Disk thread: created path " + mSegmentPath);
		}
		mCurrentSegmentPath = mSegmentPath;
	}

	public string GetArchivePath(long cx, long cy, long cz)
	{
		return mSegmentPath + Path.DirectorySeparatorChar + "d" + cx + "_" + cy + "_" + cz + ".zip";
	}

	public static string GetCurrentSegmentPath()
	{
		return mCurrentSegmentPath;
	}

	public static string GetSegmentFileName(Segment segment)
	{
		return "s" + ((segment.baseX >> 4) & 15) + "_" + ((segment.baseY >> 4) & 15) + "_" + ((segment.baseZ >> 4) & 15) + ".dat";
	}

	/// <summary>
	/// Reads the cell of an archive from its name or path (d&lt;cx&gt;_&lt;cy&gt;_&lt;cz&gt;.zip); all three are -1
	/// when the name is not one.
	/// </summary>
	public static void GetCoordsFromName(string name, out long x, out long y, out long z)
	{
		x = y = z = -1;
		string[] parts = Path.GetFileNameWithoutExtension(name).Split('_');
		long lx, ly, lz;
		if (parts.Length == 3 && parts[0].StartsWith("d") &&
			long.TryParse(parts[0].Substring(1), out lx) && long.TryParse(parts[1], out ly) && long.TryParse(parts[2], out lz))
		{
			x = lx;
			y = ly;
			z = lz;
		}
	}

	/// <summary>
	/// Keeps the on/off state of the debug displays the console's debug command toggles
	/// (HUDManager.maDebugDisplayNames and mabDebugDisplays) in settings.ini, as a [debug] section
	/// of name=True/False lines.
	/// </summary>
	public static void WriteDebugSettings()
	{
		Common.Ini ini = PersistentSettings.settingsIni;
		if (ini == null)
		{
			return;
		}
		ini.AddSection(DEBUG_SECTION);
		for (int i = 0; i < HUDManager.maDebugDisplayNames.Length; i++)
		{
			ini.SetString(HUDManager.maDebugDisplayNames[i], HUDManager.mabDebugDisplays[i].ToString());
		}
		ini.WriteToDisk();
	}

	/// <summary>
	/// The cache command: "cache &lt;mode&gt;" with a CacheUsageType name or number sets how the segment
	/// cache folders are compressed into their archives; without a mode it shows the current one.
	/// </summary>
	public static void ConsoleCache(string parameters)
	{
		string[] commands = ConsoleHelper.Filter(parameters.Split());
		CacheUsageType usage;
		if (commands.Length == 1 && Enum.TryParse(commands[0], true, out usage) && Enum.IsDefined(typeof(CacheUsageType), usage))
		{
			PersistentSettings.cacheUsage = usage;
			PersistentSettings.SaveSettings();
		}
		else if (commands.Length > 0)
		{
			Console.Log("usage: cache <" + string.Join("|", Enum.GetNames(typeof(CacheUsageType))) + ">");
		}
		Console.Log("Cache usage: " + PersistentSettings.cacheUsage);
	}
}
