// Plain stand-in for the game's server: one request as ClientRequests sends it.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// The URL is "<base>/<Command>" or "<base>/<Command>/character=<id>". The body is either the
	/// form ClientRequests makes from a JSONObject (one field per top-level key, the value being the
	/// child's JSON text, strings unquoted) or a raw JSON object.
	/// </summary>
	public sealed class Request
	{
		public string Command;
		public int CharacterId = -1;
		public NameValueCollection Headers;
		public JsonObject Body;

		public static Request Read(HttpListenerRequest http)
		{
			Request request = new Request();
			string[] segments = http.Url.AbsolutePath.Trim('/').Split('/');
			request.Command = Uri.UnescapeDataString(segments[0]);
			if (segments.Length > 1 && segments[1].StartsWith("character=", StringComparison.Ordinal))
			{
				int.TryParse(segments[1].Substring("character=".Length), out request.CharacterId);
			}
			request.Headers = http.Headers;

			string text;
			using (StreamReader reader = new StreamReader(http.InputStream, Encoding.UTF8))
			{
				text = reader.ReadToEnd();
			}
			request.Body = ParseBody(text);
			return request;
		}

		static JsonObject ParseBody(string text)
		{
			JsonObject body = new JsonObject();
			if (string.IsNullOrWhiteSpace(text))
			{
				return body;
			}
			if (text.TrimStart().StartsWith("{", StringComparison.Ordinal))
			{
				JsonObject json = ParseValue(text) as JsonObject;
				if (json != null)
				{
					return json;
				}
			}
			foreach (string pair in text.Split('&'))
			{
				if (pair.Length == 0)
				{
					continue;
				}
				int equals = pair.IndexOf('=');
				string key = WebUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
				string value = equals < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(equals + 1));
				body[key] = ParseValue(value);
			}
			return body;
		}

		// A field holds JSON text, or a plain string sent without quotes.
		static JsonNode ParseValue(string text)
		{
			try
			{
				return JsonNode.Parse(text);
			}
			catch (JsonException)
			{
				return JsonValue.Create(text);
			}
		}

		public string Header(string name)
		{
			return Headers[name];
		}

		public int HeaderInt(string name, int fallback)
		{
			int value;
			return int.TryParse(Header(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
		}

		public JsonNode Field(string name)
		{
			return Json.Get(Body, name);
		}
	}
}
