using System;
using System.Collections.Generic;
using System.IO;

namespace Ini
{
	/// <summary>
	/// Reads and writes one INI file ("[section]" lines followed by "key=value" lines). Every call
	/// reads the file again, so changes another process made are seen.
	/// </summary>
	public class IniFile
	{
		public string path;

		public IniFile(string INIPath)
		{
			path = INIPath;
		}

		/// <summary>
		/// A null key removes the whole section, a null value removes the key.
		/// </summary>
		public void IniWriteValue(string Section, string Key, string Value)
		{
			List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
			int start = FindSection(lines, Section);
			if (start == -1)
			{
				if (Key == null || Value == null) return;
				lines.Add("[" + Section + "]");
				lines.Add(Key + "=" + Value);
			}
			else
			{
				int end = start + 1;
				while (end < lines.Count && !lines[end].TrimStart().StartsWith("[")) end++;
				if (Key == null)
				{
					lines.RemoveRange(start, end - start);
				}
				else
				{
					int keyIdx = FindKey(lines, start + 1, end, Key);
					if (Value == null)
					{
						if (keyIdx != -1) lines.RemoveAt(keyIdx);
					}
					else if (keyIdx != -1)
						lines[keyIdx] = Key + "=" + Value;
					else
						lines.Insert(end, Key + "=" + Value);
				}
			}
			File.WriteAllLines(path, lines.ToArray());
		}

		/// <summary>
		/// Returns "" when the file, the section or the key does not exist.
		/// </summary>
		public string IniReadValue(string Section, string Key)
		{
			if (!File.Exists(path)) return "";
			List<string> lines = new List<string>(File.ReadAllLines(path));
			int start = FindSection(lines, Section);
			if (start == -1) return "";
			int end = start + 1;
			while (end < lines.Count && !lines[end].TrimStart().StartsWith("[")) end++;
			int keyIdx = FindKey(lines, start + 1, end, Key);
			if (keyIdx == -1) return "";
			string line = lines[keyIdx];
			return line.Substring(line.IndexOf('=') + 1).Trim();
		}

		private static int FindSection(List<string> lines, string section)
		{
			for (int i = 0; i < lines.Count; i++)
			{
				if (string.Equals(lines[i].Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}

		private static int FindKey(List<string> lines, int start, int end, string key)
		{
			for (int i = start; i < end; i++)
			{
				int eq = lines[i].IndexOf('=');
				if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}
	}
}
