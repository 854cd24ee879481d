/*
 * Loads biome definitions from XML files into a static table keyed by name. LoadEntries first
 * reads every *.biome.xml in the bundled default folder, then those in the matching folder under
 * the player's persistent data path, so a player file with an existing name replaces the default
 * entry. Each file passes through ReadEntry, which turns backslashes in injection paths into
 * forward slashes. GetBiome can look names up only after LoadEntries has built the table.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;


public class Biome
{
}

public class BiomeInjectionCategoryEntry
{
	public string name;

	[XmlArray]
	[XmlArrayItem("injection")]
	public string[] injections;
}

public class BiomeEntry
{
	/// <summary>
	/// Subfolder under the persistent Injections directory that CreateDirectories creates and
	/// LoadEntries scans for player overrides.
	/// </summary>
	public static string DEFAULT_BIOME_FOLDER = "Basic";
	
	public string name;

	[XmlArray]
	[XmlArrayItem("category")]
	public BiomeInjectionCategoryEntry[] categories;

	public static bool mBiomeEntriesLoaded;
	public static Dictionary<string,BiomeEntry> mBiomeEntries;

	public static void LoadEntries()
	{
		// The override folder has to exist before Directory.GetFiles scans it, or that call
		// throws.
		CreateDirectories();
		mBiomeEntries = new Dictionary<string, BiomeEntry>();
		string basePath = ("Default") + Path.DirectorySeparatorChar + ("Injections");
		string overridePath = Application.persistentDataPath + Path.DirectorySeparatorChar + ("Injections") + Path.DirectorySeparatorChar + DEFAULT_BIOME_FOLDER;
		string[] files = Directory.GetFiles(basePath, "*.biome.xml");

		foreach(string file in files) 
		{
			BiomeEntry bn = ReadEntry(file);
			BiomeEntry bnCheck;
			// A later file whose name is already present replaces the earlier entry instead of
			// throwing on a duplicate key.
			if(mBiomeEntries.TryGetValue(bn.name, out bnCheck))
			{
				mBiomeEntries[bn.name] = bn;
			}
			else
			{
				mBiomeEntries.Add(bn.name, bn);
			}
		}
		Debug.Log("Loaded " + files.Length + " biome definitions");
		files = Directory.GetFiles(overridePath, "*.biome.xml");
		foreach (string file in files)
		{
			BiomeEntry bn = ReadEntry(file);
			BiomeEntry bnCheck;
			if (mBiomeEntries.TryGetValue (bn.name, out bnCheck)) {
				mBiomeEntries [bn.name] = bn;
			} else {
				mBiomeEntries.Add (bn.name, bn);			
			}
		}
		Debug.Log("Loaded " + files.Length + " player override biome definitions");
		mBiomeEntriesLoaded = true;
	}

	private static void CreateDirectories()
	{
		Directory.CreateDirectory(Application.persistentDataPath + Path.DirectorySeparatorChar + ("Injections") + Path.DirectorySeparatorChar + DEFAULT_BIOME_FOLDER);
	}

	private static BiomeEntry ReadEntry(string path)
	{
		// A file with no categories, or a category with no injections, leaves a null array, which
		// the loops below skip.
		BiomeEntry bn = (BiomeEntry)XMLParser.ReadXML(path, typeof(BiomeEntry));
		foreach (BiomeInjectionCategoryEntry cat in bn.categories ?? new BiomeInjectionCategoryEntry[0])
		{
			if (cat.injections == null)
				continue;
			for (int i = 0; i < cat.injections.Length; i++)
			{
				cat.injections [i] = cat.injections [i].Replace ("\\", "/");
			}
		}
		return bn;
	}

	public static BiomeEntry GetBiome(string name)
	{
		BiomeEntry be = null;
		// Returns null for an unknown name; this throws if LoadEntries has not yet built
		// mBiomeEntries.
		mBiomeEntries.TryGetValue (name, out be);
		return be;
	}
}
