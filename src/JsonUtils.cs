using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Helpers over JSONObject. The ConvertTo... methods read one value, accepting a number, a numeric
/// string or a bool where it makes sense, and give the default for anything else (including null).
/// The GetField...FromJSON methods read a field of an object by its exact name.
/// </summary>
public static class JsonUtils
{
	/// <summary>
	/// Called once per record by ReadBulkJsonData. Returning false stops the read.
	/// </summary>
	public delegate bool LoadJsonRecord(JSONObject obj);

	public static string ConvertToString(JSONObject json, string defaultValue = null)
	{
		if (json == null) return defaultValue;
		switch (json.type) {
		case JSONObject.Type.STRING:
			return json.str;
		case JSONObject.Type.NUMBER:
			return json.n.ToString(CultureInfo.InvariantCulture);
		case JSONObject.Type.BOOL:
			return json.b.ToString();
		}
		return defaultValue;
	}

	public static int ConvertToInteger(JSONObject json, int defaultValue = 0)
	{
		if (json == null) return defaultValue;
		switch (json.type) {
		case JSONObject.Type.NUMBER:
			return (int)json.n;
		case JSONObject.Type.STRING:
			int result;
			if (int.TryParse(json.str, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)) return result;
			break;
		case JSONObject.Type.BOOL:
			return json.b ? 1 : 0;
		}
		return defaultValue;
	}

	private static long ConvertToLong(JSONObject json, long defaultValue = 0)
	{
		if (json == null) return defaultValue;
		switch (json.type) {
		case JSONObject.Type.NUMBER:
			// Read from the printed number: a float would round ids above 2^24.
			return (long)double.Parse(json.ToString(), CultureInfo.InvariantCulture);
		case JSONObject.Type.STRING:
			long result;
			if (long.TryParse(json.str, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)) return result;
			break;
		}
		return defaultValue;
	}

	// A bit mask wider than a double's 53 bits only survives when it is sent as a string.
	public static ulong ConvertToULong(JSONObject json)
	{
		if (json == null) return 0;
		switch (json.type) {
		case JSONObject.Type.NUMBER:
			return (ulong)double.Parse(json.ToString(), CultureInfo.InvariantCulture);
		case JSONObject.Type.STRING:
			ulong result;
			if (ulong.TryParse(json.str, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)) return result;
			break;
		}
		return 0;
	}

	public static float ConvertToFloat(JSONObject json, float defaultValue = 0f)
	{
		if (json == null) return defaultValue;
		switch (json.type) {
		case JSONObject.Type.NUMBER:
			return json.n;
		case JSONObject.Type.STRING:
			float result;
			if (float.TryParse(json.str, NumberStyles.Float, CultureInfo.InvariantCulture, out result)) return result;
			break;
		case JSONObject.Type.BOOL:
			return json.b ? 1f : 0f;
		}
		return defaultValue;
	}

	public static bool ConvertToBool(JSONObject json, bool defaultValue = false)
	{
		if (json == null) return defaultValue;
		switch (json.type) {
		case JSONObject.Type.BOOL:
			return json.b;
		case JSONObject.Type.NUMBER:
			return json.n != 0f;
		case JSONObject.Type.STRING:
			bool result;
			if (bool.TryParse(json.str, out result)) return result;
			int number;
			if (int.TryParse(json.str, out number)) return number != 0;
			break;
		}
		return defaultValue;
	}

	/// <summary>
	/// Dates of the level records, in UTC: a date string (one without a zone counts as UTC), or a
	/// number of seconds since 1970-01-01 UTC. Anything else gives DateTime.MinValue.
	/// </summary>
	public static DateTime ConvertBulkToDate(JSONObject json)
	{
		if (json != null) {
			if (json.type == JSONObject.Type.STRING) {
				DateTime date;
				if (DateTime.TryParse(json.str, CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date)) return date;
			}
			else if (json.type == JSONObject.Type.NUMBER) {
				return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(json.n);
			}
		}
		return DateTime.MinValue;
	}

	public static string ConvertToSimpleDateFormat(DateTime date)
	{
		return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	}

	public static string GetFieldStringFromJSON(JSONObject json, string fieldName, string defaultValue = null)
	{
		if (json == null) return defaultValue;
		return ConvertToString(json.GetField(fieldName), defaultValue);
	}

	/// <summary>
	/// Reads a string field holding Base64 of UTF-8 text, the form names travel in.
	/// </summary>
	public static string GetFieldEncodedStringFromJSON(JSONObject json, string fieldName, string defaultValue = null)
	{
		string encoded = GetFieldStringFromJSON(json, fieldName, null);
		if (encoded == null) return defaultValue;
		return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
	}

	public static int GetFieldIntFromJSON(JSONObject json, string fieldName, int defaultValue = 0)
	{
		if (json == null) return defaultValue;
		return ConvertToInteger(json.GetField(fieldName), defaultValue);
	}

	public static long GetFieldLongFromJSON(JSONObject json, string fieldName, long defaultValue = 0)
	{
		if (json == null) return defaultValue;
		return ConvertToLong(json.GetField(fieldName), defaultValue);
	}

	public static float GetFieldFloatFromJSON(JSONObject json, string fieldName, float defaultValue = 0f)
	{
		if (json == null) return defaultValue;
		return ConvertToFloat(json.GetField(fieldName), defaultValue);
	}

	public static bool GetFieldBoolFromJSON(JSONObject json, string fieldName, bool defaultValue)
	{
		if (json == null) return defaultValue;
		return ConvertToBool(json.GetField(fieldName), defaultValue);
	}

	/// <summary>
	/// The field of an object whose name matches ignoring case, or null.
	/// </summary>
	public static JSONObject GetFieldWithoutCase(JSONObject json, string fieldName)
	{
		if (json == null || json.type != JSONObject.Type.OBJECT || json.keys == null || fieldName == null) return null;
		for (int i = 0; i < json.keys.Count; i++) {
			if (string.Equals(json.keys[i], fieldName, StringComparison.OrdinalIgnoreCase)) {
				return json.list[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Like GetFieldWithoutCase, but only a value of the given type is returned. Only the object's
	/// own fields are searched, not nested objects.
	/// </summary>
	public static JSONObject FindKeyInJSON(JSONObject json, string fieldName, JSONObject.Type type)
	{
		JSONObject field = GetFieldWithoutCase(json, fieldName);
		return (field != null && field.type == type) ? field : null;
	}

	/// <summary>
	/// The bulk format sends many records of the same shape as one table:
	/// {"Columns":["levelkey","score",...],"Rows":[["city0",120,...],...]}.
	/// Each row is handed to onRecord as an object whose fields are named by the columns; a null
	/// cell leaves its field out. The read stops when onRecord returns false.
	/// </summary>
	public static void ReadBulkJsonData(JSONObject bulk, LoadJsonRecord onRecord)
	{
		if (bulk == null || onRecord == null) return;
		JSONObject columns = GetFieldWithoutCase(bulk, "Columns");
		JSONObject rows = GetFieldWithoutCase(bulk, "Rows");
		if (columns == null || rows == null || columns.type != JSONObject.Type.ARRAY || rows.type != JSONObject.Type.ARRAY) return;

		for (int r = 0; r < rows.list.Count; r++) {
			JSONObject row = rows.list[r];
			if (row == null || row.type != JSONObject.Type.ARRAY) continue;

			JSONObject record = new JSONObject(JSONObject.Type.OBJECT);
			for (int c = 0; c < columns.list.Count && c < row.list.Count; c++) {
				JSONObject cell = row.list[c];
				if (cell == null || cell.type == JSONObject.Type.NULL) continue;
				record.AddField(ConvertToString(columns.list[c], c.ToString()), cell);
			}
			if (!onRecord(record)) return;
		}
	}

	public static JSONObject Vector3ToJSON(Vector3 v)
	{
		JSONObject json = new JSONObject(JSONObject.Type.ARRAY);
		json.Add(FloatToJSON(v.x));
		json.Add(FloatToJSON(v.y));
		json.Add(FloatToJSON(v.z));
		return json;
	}

	private static JSONObject FloatToJSON(float value)
	{
		return new JSONObject(value.ToString("R", CultureInfo.InvariantCulture));
	}

	// [x, y, z]; missing components are 0.
	public static Vector3 Vector3FromJSON(JSONObject json)
	{
		Vector3 v = Vector3.zero;
		if (json != null && json.type == JSONObject.Type.ARRAY) {
			if (json.list.Count > 0) v.x = ConvertToFloat(json.list[0]);
			if (json.list.Count > 1) v.y = ConvertToFloat(json.list[1]);
			if (json.list.Count > 2) v.z = ConvertToFloat(json.list[2]);
		}
		return v;
	}

	public static JSONObject IntArrayToJSON(int[] values)
	{
		JSONObject json = new JSONObject(JSONObject.Type.ARRAY);
		if (values != null) {
			foreach (int value in values) {
				json.Add(value);
			}
		}
		return json;
	}

	public static int[] IntArrayFromJSON(JSONObject json)
	{
		if (json == null || json.type != JSONObject.Type.ARRAY) return new int[0];
		int[] values = new int[json.list.Count];
		for (int i = 0; i < values.Length; i++) {
			values[i] = ConvertToInteger(json.list[i]);
		}
		return values;
	}

	/// <summary>
	/// {"key": value, ...} with each key as its ToString(); int values stay numbers, anything else
	/// is written as its ToString().
	/// </summary>
	public static JSONObject DictToJSON<K, V>(Dictionary<K, V> dict)
	{
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		if (dict == null) return json;
		foreach (KeyValuePair<K, V> kvp in dict) {
			object value = kvp.Value;
			if (value is int) json.AddField(kvp.Key.ToString(), (int)value);
			else json.AddField(kvp.Key.ToString(), value == null ? null : value.ToString());
		}
		return json;
	}

	// Reverse of DictToJSON for int keys and values; keys that are not integers are skipped.
	public static Dictionary<int, int> JSONToDictII(JSONObject json)
	{
		Dictionary<int, int> dict = new Dictionary<int, int>();
		if (json == null || json.type != JSONObject.Type.OBJECT || json.keys == null) return dict;
		for (int i = 0; i < json.keys.Count; i++) {
			int key;
			if (int.TryParse(json.keys[i], out key)) {
				dict[key] = ConvertToInteger(json.list[i]);
			}
		}
		return dict;
	}
}
