/*
 * Stand-in for the JSONObject plug-in (global JSONObject): a JSON value (null, string, number,
 * bool, object or array) that the game builds with AddField/Add, reads with GetField, parses from
 * text and prints as compact or indented JSON. Object fields keep their order; strings are
 * escaped when printed and unescaped when parsed. Like the plug-in, AddField turns an array into
 * an object (its items keyed by index) and Add turns a non-array into an array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public double n;
	public bool b;

	public JSONObject(Type t)
	{
		type = t;
		if (t == Type.ARRAY || t == Type.OBJECT)
			list = new List<JSONObject>();
		if (t == Type.OBJECT)
			keys = new List<string>();
	}

	/// <summary>Parses JSON text; strict asks for an object or array at the top. Text that does not parse gives a NULL object and a warning.</summary>
	public JSONObject(string str, bool strict = false)
	{
		try
		{
			var text = (str ?? "").Trim();
			if (strict && !(text.StartsWith("{") || text.StartsWith("[")))
				throw new FormatException("not an object or array");
			int pos = 0;
			var parsed = Parse(text, ref pos);
			SkipWhitespace(text, ref pos);
			if (pos != text.Length)
				throw new FormatException("unexpected text at " + pos);
			CopyFrom(parsed);
		}
		catch (FormatException e)
		{
			Debug.LogWarning("JSONObject: improper JSON formatting: " + e.Message);
			type = Type.NULL;
		}
	}

	private JSONObject() { }

	public int Count
	{
		// A value with no list (a string, number, bool or null) counts 0 in this stub, unlike the
		// JSONObject plug-in, which gives -1.
		get { return list == null ? 0 : list.Count; }
	}

	public void Add(JSONObject obj)
	{
		if (obj == null)
			return;
		if (type != Type.ARRAY)
		{
			type = Type.ARRAY;
			if (list == null)
				list = new List<JSONObject>();
		}
		list.Add(obj);
	}

	public void AddField(string name, string val)
	{
		AddField(name, val == null ? new JSONObject(Type.NULL) : new JSONObject { type = Type.STRING, str = val });
	}

	public void AddField(string name, int val)
	{
		AddField(name, new JSONObject { type = Type.NUMBER, n = val });
	}

	public void AddField(string name, bool val)
	{
		AddField(name, new JSONObject { type = Type.BOOL, b = val });
	}

	public void AddField(string name, JSONObject obj)
	{
		if (obj == null)
			return;
		if (type != Type.OBJECT)
		{
			keys = new List<string>();
			if (type == Type.ARRAY)
				for (int i = 0; i < list.Count; i++)
					keys.Add(i.ToString(CultureInfo.InvariantCulture));
			else if (list == null)
				list = new List<JSONObject>();
			type = Type.OBJECT;
		}
		keys.Add(name);
		list.Add(obj);
	}

	/// <summary>The first field of that name, or null.</summary>
	public JSONObject GetField(string name)
	{
		if (type != Type.OBJECT)
			return null;
		int i = keys.IndexOf(name);
		return i < 0 ? null : list[i];
	}

	/// <summary>Sets field to the named string field's value; false (field unchanged) when there is none.</summary>
	public bool GetField(ref string field, string name)
	{
		var obj = GetField(name);
		if (obj == null || (obj.type != Type.STRING && obj.type != Type.NULL))
			return false;
		field = obj.str;
		return true;
	}

	public bool GetField(ref int field, string name)
	{
		var obj = GetField(name);
		if (obj == null || obj.type != Type.NUMBER)
			return false;
		field = (int)obj.n;
		return true;
	}

	public bool GetField(ref bool field, string name)
	{
		var obj = GetField(name);
		if (obj == null || obj.type != Type.BOOL)
			return false;
		field = obj.b;
		return true;
	}

	public override string ToString()
	{
		return ToString(false);
	}

	public string ToString(bool pretty)
	{
		var builder = new StringBuilder();
		Print(builder, pretty, 0);
		return builder.ToString();
	}

	private void Print(StringBuilder builder, bool pretty, int depth)
	{
		switch (type)
		{
			case Type.STRING: PrintString(builder, str); break;
			case Type.NUMBER: builder.Append(n.ToString("R", CultureInfo.InvariantCulture)); break;
			case Type.BOOL: builder.Append(b ? "true" : "false"); break;
			case Type.NULL: builder.Append("null"); break;
			default:
				bool isObject = type == Type.OBJECT;
				builder.Append(isObject ? '{' : '[');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0)
						builder.Append(',');
					if (pretty)
						builder.Append('\n').Append('\t', depth + 1);
					if (isObject)
					{
						PrintString(builder, keys[i]);
						builder.Append(pretty ? ": " : ":");
					}
					list[i].Print(builder, pretty, depth + 1);
				}
				if (pretty && list.Count > 0)
					builder.Append('\n').Append('\t', depth);
				builder.Append(isObject ? '}' : ']');
				break;
		}
	}

	private static void PrintString(StringBuilder builder, string s)
	{
		builder.Append('"');
		foreach (char c in s)
		{
			switch (c)
			{
				case '"': builder.Append("\\\""); break;
				case '\\': builder.Append("\\\\"); break;
				case '\n': builder.Append("\\n"); break;
				case '\r': builder.Append("\\r"); break;
				case '\t': builder.Append("\\t"); break;
				case '\b': builder.Append("\\b"); break;
				case '\f': builder.Append("\\f"); break;
				default:
					if (c < ' ')
						builder.Append("\\u").Append(((int)c).ToString("x4"));
					else
						builder.Append(c);
					break;
			}
		}
		builder.Append('"');
	}

	private void CopyFrom(JSONObject other)
	{
		type = other.type;
		list = other.list;
		keys = other.keys;
		str = other.str;
		n = other.n;
		b = other.b;
	}

	private static void SkipWhitespace(string s, ref int pos)
	{
		while (pos < s.Length && char.IsWhiteSpace(s[pos]))
			pos++;
	}

	private static JSONObject Parse(string s, ref int pos)
	{
		SkipWhitespace(s, ref pos);
		if (pos >= s.Length)
			throw new FormatException("unexpected end");
		char c = s[pos];
		if (c == '{' || c == '[')
		{
			bool isObject = c == '{';
			var result = new JSONObject(isObject ? Type.OBJECT : Type.ARRAY);
			pos++;
			SkipWhitespace(s, ref pos);
			if (pos < s.Length && s[pos] == (isObject ? '}' : ']'))
			{
				pos++;
				return result;
			}
			while (true)
			{
				if (isObject)
				{
					SkipWhitespace(s, ref pos);
					string key = ParseString(s, ref pos);
					SkipWhitespace(s, ref pos);
					Expect(s, ref pos, ':');
					result.keys.Add(key);
				}
				result.list.Add(Parse(s, ref pos));
				SkipWhitespace(s, ref pos);
				if (pos < s.Length && s[pos] == ',')
				{
					pos++;
					continue;
				}
				Expect(s, ref pos, isObject ? '}' : ']');
				return result;
			}
		}
		if (c == '"')
			return new JSONObject { type = Type.STRING, str = ParseString(s, ref pos) };
		foreach (var literal in new[] { "true", "false", "null" })
		{
			if (string.CompareOrdinal(s, pos, literal, 0, literal.Length) == 0)
			{
				pos += literal.Length;
				return literal == "null" ? new JSONObject(Type.NULL) : new JSONObject { type = Type.BOOL, b = literal == "true" };
			}
		}
		int start = pos;
		while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0)
			pos++;
		double value;
		if (pos == start || !double.TryParse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			throw new FormatException("unexpected character at " + start);
		return new JSONObject { type = Type.NUMBER, n = value };
	}

	private static void Expect(string s, ref int pos, char c)
	{
		if (pos >= s.Length || s[pos] != c)
			throw new FormatException("expected '" + c + "' at " + pos);
		pos++;
	}

	private static string ParseString(string s, ref int pos)
	{
		Expect(s, ref pos, '"');
		var builder = new StringBuilder();
		while (true)
		{
			if (pos >= s.Length)
				throw new FormatException("unterminated string");
			char c = s[pos++];
			if (c == '"')
				return builder.ToString();
			if (c != '\\')
			{
				builder.Append(c);
				continue;
			}
			if (pos >= s.Length)
				throw new FormatException("unterminated string");
			char e = s[pos++];
			switch (e)
			{
				case 'n': builder.Append('\n'); break;
				case 'r': builder.Append('\r'); break;
				case 't': builder.Append('\t'); break;
				case 'b': builder.Append('\b'); break;
				case 'f': builder.Append('\f'); break;
				case 'u':
					if (pos + 4 > s.Length)
						throw new FormatException("bad escape at " + pos);
					builder.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
					pos += 4;
					break;
				default: builder.Append(e); break;
			}
		}
	}
}
