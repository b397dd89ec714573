// Plain stand-in for the game's server: small JSON helpers for the requests and the replies.
using System;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static class Json
	{
		// Base64 text keeps its '+' and '/' instead of \u escapes.
		public static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		/// <summary>
		/// The client reads its keys case-insensitively, so the server does too.
		/// </summary>
		public static JsonNode Get(JsonObject json, string name)
		{
			if (json == null)
			{
				return null;
			}
			foreach (var pair in json)
			{
				if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
				{
					return pair.Value;
				}
			}
			return null;
		}

		public static int Int(JsonNode node, int fallback)
		{
			return (int)Number(node, fallback);
		}

		public static double Number(JsonNode node, double fallback)
		{
			JsonValue value = node as JsonValue;
			if (value == null)
			{
				return fallback;
			}
			double result;
			switch (value.GetValueKind())
			{
				case JsonValueKind.Number:
					return double.Parse(value.ToJsonString(), CultureInfo.InvariantCulture);
				case JsonValueKind.String:
					return double.TryParse(value.GetValue<string>(), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : fallback;
				case JsonValueKind.True:
					return 1;
				case JsonValueKind.False:
					return 0;
			}
			return fallback;
		}

		public static string Str(JsonNode node)
		{
			if (node == null)
			{
				return null;
			}
			JsonValue value = node as JsonValue;
			if (value != null && value.GetValueKind() == JsonValueKind.String)
			{
				return value.GetValue<string>();
			}
			return node.ToJsonString();
		}

		public static string ToBase64(string text)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		}

		/// <summary>Null when the text is not Base64 of UTF-8.</summary>
		public static string FromBase64(string text)
		{
			try
			{
				return Encoding.UTF8.GetString(Convert.FromBase64String(text ?? string.Empty));
			}
			catch (FormatException)
			{
				return null;
			}
		}

		public static string TimeText(DateTime utc)
		{
			return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
		}
	}
}
