/*
 * The game's text lookup. Each sheet is a text resource "Language/<sheet>", a table with one
 * line a key: the first line names the columns ("key", then one LanguageCode name a column), the
 * others hold the key and its text in each language, separated by tabs; "\n" in a text stands
 * for a line break. SwitchLanguage picks the column; until then the first language column is used.
 */
using System.Collections.Generic;
using QuateVia;
using UnityEngine;

public static class Language
{
	public const string DEFAULT_SHEET = "GraphoUnity";
	private const string RESOURCE_FOLDER = "Language/";

	private static string currentLanguage;
	private static readonly Dictionary<string, Dictionary<string, string>> sheets = new Dictionary<string, Dictionary<string, string>>();

	public static void SwitchLanguage(LanguageCode language)
	{
		currentLanguage = language.ToString();
		sheets.Clear();
	}

	public static bool Has(string key, string sheet = DEFAULT_SHEET)
	{
		return key != null && GetSheet(sheet).ContainsKey(key);
	}

	/// <summary>
	/// The text of key in the current language; an empty string when the sheet, the key or its
	/// text is missing.
	/// </summary>
	public static string Get(string key, string sheet = DEFAULT_SHEET)
	{
		string text;
		if (key != null && GetSheet(sheet).TryGetValue(key, out text))
			return text;
		Debug.LogWarning("No text for " + key + " in sheet " + sheet);
		return string.Empty;
	}

	private static Dictionary<string, string> GetSheet(string sheet)
	{
		Dictionary<string, string> texts;
		if (sheets.TryGetValue(sheet, out texts))
			return texts;

		texts = new Dictionary<string, string>();
		sheets[sheet] = texts;
		TextAsset table = Resources.Load<TextAsset>(RESOURCE_FOLDER + sheet);
		if (table == null)
			return texts;

		string[] lines = table.text.Replace("\r", "").Split('\n');
		string[] header = lines[0].Split('\t');
		int column = currentLanguage == null ? 1 : System.Array.IndexOf(header, currentLanguage);
		if (column < 1) {
			Debug.LogWarning("Sheet " + sheet + " has no column for " + currentLanguage);
			return texts;
		}
		for (int i = 1; i < lines.Length; i++) {
			string[] cells = lines[i].Split('\t');
			if (cells[0].Length > 0 && column < cells.Length)
				texts[cells[0]] = cells[column].Replace("\\n", "\n");
		}
		return texts;
	}
}
