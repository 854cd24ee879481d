using System;
using System.Collections.Generic;
using System.IO;

namespace Common
{
	/// <summary>
	/// An ini file: "[section]" lines, each followed by "key=value" lines. Keys are read and
	/// written in the current section, which AddSection and SetSection choose. Section and key
	/// names ignore case; lines starting with ';' or '#' are comments and are not kept.
	/// </summary>
	public class Ini
	{
		private string mFileName;
		private Dictionary<string, Dictionary<string, string>> maSections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, string> mCurrentSection;

		public Ini(string path, bool loadFromDisk)
		{
			mFileName = path;
			if (!loadFromDisk)
				return;

			foreach (string lLine in File.ReadAllLines(path))
			{
				string line = lLine.Trim();
				if (line.Length == 0 || line[0] == ';' || line[0] == '#')
					continue;

				if (line[0] == '[' && line[line.Length - 1] == ']')
				{
					AddSection(line.Substring(1, line.Length - 2).Trim());
					continue;
				}

				// Lines before the first section or without '=' are skipped.
				int lnEquals = line.IndexOf('=');
				if (mCurrentSection != null && lnEquals > 0)
					SetString(line.Substring(0, lnEquals).Trim(), line.Substring(lnEquals + 1).Trim());
			}
		}

		/// <summary>
		/// Later WriteToDisk calls write to this path.
		/// </summary>
		public void ChangeFileName(string path)
		{
			mFileName = path;
		}

		public void WriteToDisk()
		{
			using (StreamWriter writer = new StreamWriter(mFileName))
			{
				foreach (KeyValuePair<string, Dictionary<string, string>> section in maSections)
				{
					writer.WriteLine("[" + section.Key + "]");
					foreach (KeyValuePair<string, string> pair in section.Value)
						writer.WriteLine(pair.Key + "=" + pair.Value);
					writer.WriteLine();
				}
			}
		}

		/// <summary>
		/// Adds the section if it is new, and makes it the current one.
		/// </summary>
		public void AddSection(string section)
		{
			if (!maSections.TryGetValue(section, out mCurrentSection))
			{
				mCurrentSection = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				maSections.Add(section, mCurrentSection);
			}
		}

		/// <summary>
		/// Makes an existing section the current one (check with ContainsSection first).
		/// </summary>
		public void SetSection(string section)
		{
			mCurrentSection = maSections[section];
		}

		public bool ContainsSection(string section)
		{
			return maSections.ContainsKey(section);
		}

		public bool ContainsKey(string key)
		{
			return mCurrentSection.ContainsKey(key);
		}

		public void SetString(string key, string value)
		{
			mCurrentSection[key] = value;
		}

		public string GetString(string key, string defaultValue)
		{
			string value;
			if (mCurrentSection.TryGetValue(key, out value))
				return value;
			return defaultValue;
		}
	}
}
