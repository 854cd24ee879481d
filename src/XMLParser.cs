using System;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// Reads and writes the game's XML data files with XmlSerializer.
/// </summary>
public static class XMLParser
{
	public static object ReadXML(string path, Type t)
	{
		using (FileStream stream = File.OpenRead(path))
		{
			return new XmlSerializer(t).Deserialize(stream);
		}
	}

	public static void SaveXML(object obj, Type t, string path)
	{
		using (FileStream stream = File.Create(path))
		{
			new XmlSerializer(t).Serialize(stream, obj);
		}
	}
}
