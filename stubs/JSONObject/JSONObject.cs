// Replacement for the JSONObject library (called members only): real JSON parsing and printing.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// One JSON value. An OBJECT keeps its values in list and their names in keys, in the same order;
/// an ARRAY keeps its values in list (keys is null). STRING uses str, NUMBER n, BOOL b.
/// </summary>
public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public bool b;

	// Numbers are kept as double so that long ids print exactly; callers read them as float.
	private double number;

	public float n
	{
		get { return (float)number; }
	}

	public float f
	{
		get { return (float)number; }
	}

	/// <summary>Number of values in an OBJECT or ARRAY; 0 for anything else.</summary>
	public int Count
	{
		get { return list == null ? 0 : list.Count; }
	}

	public JSONObject this[int index]
	{
		get { return list[index]; }
	}

	public JSONObject()
	{
	}

	public JSONObject(Type t)
	{
		SetType(t);
	}

	/// <summary>Parses str. Empty or malformed text gives a NULL object (the callers pass no strict).</summary>
	public JSONObject(string str, bool strict = false)
	{
		JSONObject parsed;
		if (!string.IsNullOrEmpty(str) && new Parser(str).TryParseDocument(out parsed))
		{
			CopyFrom(parsed);
		}
	}

	private void SetType(Type t)
	{
		type = t;
		if (t == Type.OBJECT)
		{
			list = new List<JSONObject>();
			keys = new List<string>();
		}
		else if (t == Type.ARRAY)
		{
			list = new List<JSONObject>();
		}
	}

	private void CopyFrom(JSONObject other)
	{
		type = other.type;
		list = other.list;
		keys = other.keys;
		str = other.str;
		b = other.b;
		number = other.number;
	}

	private static JSONObject StringValue(string val)
	{
		if (val == null)
		{
			return new JSONObject(Type.NULL);
		}
		JSONObject obj = new JSONObject(Type.STRING);
		obj.str = val;
		return obj;
	}

	private static JSONObject NumberValue(double val)
	{
		JSONObject obj = new JSONObject(Type.NUMBER);
		obj.number = val;
		return obj;
	}

	// A float is stored as the shortest decimal that reads back as the same float, so 0.1f prints
	// as 0.1 rather than 0.100000001490116.
	private static JSONObject NumberValue(float val)
	{
		return NumberValue(double.Parse(val.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
	}

	private static JSONObject BoolValue(bool val)
	{
		JSONObject obj = new JSONObject(Type.BOOL);
		obj.b = val;
		return obj;
	}

	#region Objects
	public void AddField(string name, string val) { AddField(name, StringValue(val)); }
	public void AddField(string name, int val) { AddField(name, NumberValue((double)val)); }
	public void AddField(string name, long val) { AddField(name, NumberValue((double)val)); }
	public void AddField(string name, float val) { AddField(name, NumberValue(val)); }
	public void AddField(string name, bool val) { AddField(name, BoolValue(val)); }

	/// <summary>Appends a field (a NULL object becomes an OBJECT). A null value is stored as JSON null.</summary>
	public void AddField(string name, JSONObject obj)
	{
		if (type == Type.NULL)
		{
			SetType(Type.OBJECT);
		}
		if (keys == null)
		{
			keys = new List<string>();
		}
		if (list == null)
		{
			list = new List<JSONObject>();
		}
		keys.Add(name);
		list.Add(obj ?? new JSONObject(Type.NULL));
	}

	public void SetField(string name, int val) { SetField(name, NumberValue((double)val)); }
	public void SetField(string name, bool val) { SetField(name, BoolValue(val)); }

	/// <summary>Replaces the value of the first field called name, or adds the field when absent.</summary>
	public void SetField(string name, JSONObject obj)
	{
		int index = keys == null ? -1 : keys.IndexOf(name);
		if (index >= 0)
		{
			list[index] = obj ?? new JSONObject(Type.NULL);
		}
		else
		{
			AddField(name, obj);
		}
	}

	/// <summary>The value of the first field called name, or null.</summary>
	public JSONObject GetField(string name)
	{
		if (type != Type.OBJECT || keys == null)
		{
			return null;
		}
		int index = keys.IndexOf(name);
		return index >= 0 ? list[index] : null;
	}

	/// <summary>Sets field to the string value called name, or to fallback when there is none. True when found.</summary>
	public bool GetField(ref string field, string name, string fallback)
	{
		JSONObject obj = GetField(name);
		if (obj != null && obj.type == Type.STRING)
		{
			field = obj.str;
			return true;
		}
		field = fallback;
		return false;
	}

	public bool HasField(string name)
	{
		return GetField(name) != null;
	}
	#endregion

	#region Arrays
	public void Add(int val) { Add(NumberValue((double)val)); }

	/// <summary>Appends a value (a NULL object becomes an ARRAY). A null value is stored as JSON null.</summary>
	public void Add(JSONObject obj)
	{
		if (type == Type.NULL)
		{
			SetType(Type.ARRAY);
		}
		if (list == null)
		{
			list = new List<JSONObject>();
		}
		list.Add(obj ?? new JSONObject(Type.NULL));
	}
	#endregion

	#region Printing
	public override string ToString()
	{
		return ToString(false);
	}

	/// <summary>JSON text; pretty puts each value on its own line, indented with tabs.</summary>
	public string ToString(bool pretty)
	{
		StringBuilder builder = new StringBuilder();
		Print(builder, pretty, 0);
		return builder.ToString();
	}

	private void Print(StringBuilder builder, bool pretty, int depth)
	{
		switch (type)
		{
			case Type.STRING:
				PrintString(builder, str);
				break;
			case Type.NUMBER:
				PrintNumber(builder, number);
				break;
			case Type.BOOL:
				builder.Append(b ? "true" : "false");
				break;
			case Type.OBJECT:
			case Type.ARRAY:
				bool isObject = type == Type.OBJECT;
				builder.Append(isObject ? '{' : '[');
				int count = Count;
				for (int i = 0; i < count; i++)
				{
					if (i > 0)
					{
						builder.Append(',');
					}
					if (pretty)
					{
						builder.Append('\n');
						builder.Append('\t', depth + 1);
					}
					if (isObject)
					{
						PrintString(builder, keys[i]);
						builder.Append(pretty ? ": " : ":");
					}
					list[i].Print(builder, pretty, depth + 1);
				}
				if (pretty && count > 0)
				{
					builder.Append('\n');
					builder.Append('\t', depth);
				}
				builder.Append(isObject ? '}' : ']');
				break;
			default:
				builder.Append("null");
				break;
		}
	}

	// Whole numbers print without decimals; others in the shortest form that reads back exactly.
	private static void PrintNumber(StringBuilder builder, double val)
	{
		if (val == System.Math.Floor(val) && System.Math.Abs(val) < 1e15)
		{
			builder.Append(((long)val).ToString(CultureInfo.InvariantCulture));
		}
		else
		{
			builder.Append(val.ToString("R", CultureInfo.InvariantCulture));
		}
	}

	private static void PrintString(StringBuilder builder, string val)
	{
		if (val == null)
		{
			builder.Append("null");
			return;
		}
		builder.Append('"');
		foreach (char c in val)
		{
			switch (c)
			{
				case '"': builder.Append("\\\""); break;
				case '\\': builder.Append("\\\\"); break;
				case '\b': builder.Append("\\b"); break;
				case '\f': builder.Append("\\f"); break;
				case '\n': builder.Append("\\n"); break;
				case '\r': builder.Append("\\r"); break;
				case '\t': builder.Append("\\t"); break;
				default:
					if (c < ' ')
					{
						builder.Append("\\u").Append(((int)c).ToString("x4"));
					}
					else
					{
						builder.Append(c);
					}
					break;
			}
		}
		builder.Append('"');
	}
	#endregion

	public static implicit operator bool(JSONObject o)
	{
		return (object)o != null;
	}

	/// <summary>
	/// The form posted to the server: one field per top-level key, its value the child's JSON text
	/// (a string child gives its plain text, without quotes).
	/// </summary>
	public static implicit operator WWWForm(JSONObject obj)
	{
		WWWForm form = new WWWForm();
		if (obj != null && obj.type == Type.OBJECT)
		{
			for (int i = 0; i < obj.list.Count; i++)
			{
				JSONObject val = obj.list[i];
				form.AddField(obj.keys[i], val.type == Type.STRING ? val.str : val.ToString());
			}
		}
		return form;
	}

	/// <summary>Recursive-descent reader of one JSON document.</summary>
	private class Parser
	{
		private readonly string text;
		private int pos;

		public Parser(string text)
		{
			this.text = text;
		}

		/// <summary>One value, with nothing but white space around it.</summary>
		public bool TryParseDocument(out JSONObject result)
		{
			result = null;
			SkipWhite();
			if (!TryParseValue(out result))
			{
				return false;
			}
			SkipWhite();
			return pos == text.Length;
		}

		private void SkipWhite()
		{
			while (pos < text.Length && char.IsWhiteSpace(text[pos]))
			{
				pos++;
			}
		}

		private bool TryParseValue(out JSONObject result)
		{
			result = null;
			if (pos >= text.Length)
			{
				return false;
			}
			char c = text[pos];
			if (c == '{')
			{
				return TryParseList(Type.OBJECT, '}', out result);
			}
			if (c == '[')
			{
				return TryParseList(Type.ARRAY, ']', out result);
			}
			if (c == '"')
			{
				string s;
				if (!TryParseString(out s))
				{
					return false;
				}
				result = StringValue(s);
				return true;
			}
			if (Match("true"))
			{
				result = BoolValue(true);
				return true;
			}
			if (Match("false"))
			{
				result = BoolValue(false);
				return true;
			}
			if (Match("null"))
			{
				result = new JSONObject(Type.NULL);
				return true;
			}
			return TryParseNumber(out result);
		}

		private bool Match(string word)
		{
			if (string.CompareOrdinal(text, pos, word, 0, word.Length) == 0)
			{
				pos += word.Length;
				return true;
			}
			return false;
		}

		// An OBJECT ({"name": value, ...}) or an ARRAY ([value, ...]); pos is at its opening bracket.
		private bool TryParseList(Type t, char close, out JSONObject result)
		{
			result = new JSONObject(t);
			pos++;
			SkipWhite();
			if (pos < text.Length && text[pos] == close)
			{
				pos++;
				return true;
			}
			while (true)
			{
				SkipWhite();
				if (t == Type.OBJECT)
				{
					string key;
					if (pos >= text.Length || text[pos] != '"' || !TryParseString(out key))
					{
						return false;
					}
					SkipWhite();
					if (pos >= text.Length || text[pos] != ':')
					{
						return false;
					}
					pos++;
					SkipWhite();
					result.keys.Add(key);
				}
				JSONObject val;
				if (!TryParseValue(out val))
				{
					return false;
				}
				result.list.Add(val);
				SkipWhite();
				if (pos >= text.Length)
				{
					return false;
				}
				char c = text[pos++];
				if (c != ',')
				{
					return c == close;
				}
			}
		}

		private bool TryParseString(out string result)
		{
			result = null;
			pos++; // opening quote
			StringBuilder builder = new StringBuilder();
			while (pos < text.Length)
			{
				char c = text[pos++];
				if (c == '"')
				{
					result = builder.ToString();
					return true;
				}
				if (c != '\\')
				{
					builder.Append(c);
					continue;
				}
				if (pos >= text.Length)
				{
					return false;
				}
				char e = text[pos++];
				switch (e)
				{
					case '"': builder.Append('"'); break;
					case '\\': builder.Append('\\'); break;
					case '/': builder.Append('/'); break;
					case 'b': builder.Append('\b'); break;
					case 'f': builder.Append('\f'); break;
					case 'n': builder.Append('\n'); break;
					case 'r': builder.Append('\r'); break;
					case 't': builder.Append('\t'); break;
					case 'u':
						int code;
						if (pos + 4 > text.Length || !int.TryParse(text.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
						{
							return false;
						}
						builder.Append((char)code);
						pos += 4;
						break;
					default:
						return false;
				}
			}
			return false;
		}

		private bool TryParseNumber(out JSONObject result)
		{
			result = null;
			int start = pos;
			while (pos < text.Length && "+-0123456789.eE".IndexOf(text[pos]) >= 0)
			{
				pos++;
			}
			double val;
			if (pos == start || !double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
			{
				return false;
			}
			result = NumberValue(val);
			return true;
		}
	}
}
