/*
 * Loads every .schematic file in a folder together with its XML settings file, then picks entries
 * either by a wrapped index or at random, weighted by rarityWeight.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class InjectionFolder
{
	public string name;
	public List<InjectionData> list = new List<InjectionData>();
	private int rarityCount;

	public InjectionFolder( string localPath, string path )
	{
		name = localPath;
		LoadFolder(name, path);
	}
	
	private void LoadFolder(string localPath, string path)
	{
		string[] files = Directory.GetFiles( path, "*.schematic" );
		
		foreach(string file in files)
		{
			// The settings file sits beside the schematic, so "tower.schematic" uses
			// "tower.schematic.xml"; if it is missing, one is created with defaults.
			string xml = file + ".xml";
			InjectionData data;
			if(!File.Exists( xml ))
			{
				data = WriteDefaultInjectionData(xml);
			}
			else
			{
				data = XMLParser.ReadXML(xml, typeof(InjectionData)) as InjectionData;
			}
			list.Add( data );
			// Null entries are still added to the list; GetRandomEntry skips them when the
			// list has more than one entry.
			if(data != null && data.rarityWeight > 0)
			{
				rarityCount += data.rarityWeight;
			}
		}
	}
	
	private InjectionData WriteDefaultInjectionData(string xmlPath)
	{
		InjectionData data = new InjectionData();
		FileInfo fileInfo = new FileInfo(xmlPath);
		// The name is the file name before ".schematic.xml", so "tower.schematic.xml" gives
		// "tower".
		data.name = fileInfo.Name.Substring(0, fileInfo.Name.IndexOf( ".schematic.xml" ));
		if(Steamworks.ObtainedUserData)
		{
			data.creator = Steamworks.SteamName;
		}
		XMLParser.SaveXML(data, typeof(InjectionData), xmlPath);
		return data;
	}
	
	public InjectionData GetEntry(int index)
	{
		if(list.Count == 0)
		{
			return null;
		}
		if(list.Count == 1)
		{
			return list[0];
		}
		index = index % list.Count;
		return list[index];
	}
	
	public int GetRandomEntry(out InjectionData data)
	{
		if(list.Count == 0)
		{
			data = null;
			return -1;
		}
		if(list.Count == 1)
		{
			data = list[0];
			return 0;
		}
		// Draws a number below the positive-weight total and returns the first entry whose running
		// sum exceeds it: weights 1 and 3 give a total of 4, a draw of 0 picks index 0, and draws
		// 1 to 3 pick index 1.
		int rand = WorldScript.random.Next( rarityCount );
		int count = 0;
		for(int i = 0; i < list.Count; i++)
		{
			if(list[i] == null)
			{
				continue;
			}
			count += list[i].rarityWeight;
			if(count > rand)
			{
				data = list[i];
				return i;
			}
		}
		data = list[list.Count-1];
		return (list.Count-1);
	}
}
