/*
 * An INI file of [Section] headers and key=value lines. The file is read once when the object is
 * made (a missing file gives an empty one); values are read and set by section and key, typed by
 * the default or value given, in the invariant culture. Flush writes every section back to the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace STA.Settings
{
	public class INIFile
	{
		private readonly FileInfo file;
		private readonly Dictionary<string, Dictionary<string, string>> sections =
			new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

		public INIFile(FileInfo file)
		{
			this.file = file;
			file.Refresh();
			if (!file.Exists)
			{
				return;
			}
			Dictionary<string, string> section = null;
			foreach (string raw in File.ReadAllLines(file.FullName, Encoding.UTF8))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line[0] == ';' || line[0] == '#')
				{
					continue;
				}
				if (line[0] == '[' && line[line.Length - 1] == ']')
				{
					section = GetSection(line.Substring(1, line.Length - 2).Trim());
					continue;
				}
				int eq = line.IndexOf('=');
				// Lines before the first section or without '=' carry no value.
				if (section != null && eq > 0)
				{
					section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
				}
			}
		}

		private Dictionary<string, string> GetSection(string name)
		{
			Dictionary<string, string> section;
			if (!sections.TryGetValue(name, out section))
			{
				section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				sections[name] = section;
			}
			return section;
		}

		/// <summary>
		/// The stored value converted to T, or defaultValue when the key is missing or its text
		/// does not convert.
		/// </summary>
		public T GetValue<T>(string section, string key, T defaultValue)
		{
			Dictionary<string, string> values;
			string text;
			if (!sections.TryGetValue(section, out values) || !values.TryGetValue(key, out text))
			{
				return defaultValue;
			}
			try
			{
				return (T) Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
			{
				return defaultValue;
			}
		}

		public void SetValue<T>(string section, string key, T value)
		{
			GetSection(section)[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public void Flush()
		{
			var text = new StringBuilder();
			foreach (var section in sections)
			{
				text.Append('[').Append(section.Key).Append("]\n");
				foreach (var pair in section.Value)
				{
					text.Append(pair.Key).Append('=').Append(pair.Value).Append('\n');
				}
				text.Append('\n');
			}
			file.Directory.Create();
			File.WriteAllText(file.FullName, text.ToString(), new UTF8Encoding(false));
			file.Refresh();
		}
	}
}
