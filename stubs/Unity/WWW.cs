// Stand-in for the Unity engine API (UnityEngine.WWW).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	// Real HTTP (GET without a body, POST with one, the given headers) on a background task;
	// file:// URLs and plain paths are read from disk.
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseCookies = false });

		readonly string m_Url;
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		volatile bool m_Done;
		// like Unity's, a request is not done on the frame it was made (a file read neither)
		int m_ReadyFrame;
		string m_Error;
		byte[] m_Bytes = new byte[0];
		AssetBundle m_Bundle;
		Texture2D m_Texture;

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Url = url;
			Begin(postData, headers);
		}

		public string url
		{
			get { return m_Url; }
		}

		public bool isDone
		{
			get { return m_Done && Time.frameCount >= m_ReadyFrame; }
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		/// <summary>
		/// Reports only 0 or 1 here, set to 1 once the request or file read has finished. Unity's
		/// progress instead rises through fractions of 1 while the download runs.
		/// </summary>
		public float progress
		{
			get { return m_Done ? 1f : 0f; }
		}

		// null until isDone and on success; the failure otherwise (e.g. "404 Not Found")
		public string error
		{
			get { return isDone ? m_Error : null; }
		}

		public string text
		{
			get
			{
				if (!m_Done || m_Bytes == null)
					return "";
				return new UTF8Encoding(false).GetString(m_Bytes).TrimStart('\uFEFF');
			}
		}

		// a blank texture (images are not decoded)
		public Texture2D texture
		{
			get
			{
				if (m_Texture == null)
					m_Texture = new Texture2D(2, 2);
				return m_Texture;
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (!m_Done || m_Error != null)
					return null;
				if (m_Bundle == null)
					m_Bundle = AssetBundle.FromBytes(Path.GetFileNameWithoutExtension(m_Url), m_Bytes);
				return m_Bundle;
			}
		}

		/// <summary>
		/// The version is ignored and nothing is cached, so each call makes a new request. Unity
		/// instead keeps downloaded bundles in its cache and reuses one whose version matches.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}

		// UTF-8, letters/digits/-_. kept, space as '+', others as %XX
		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		public void Dispose()
		{
			if (!m_Done)
				m_Cancel.Cancel();
		}

		void Begin(byte[] postData, Dictionary<string, string> headers)
		{
			string path = LocalPath(m_Url);
			m_ReadyFrame = Time.frameCount + 1;
			if (path != null)
			{
				try
				{
					m_Bytes = File.ReadAllBytes(path);
				}
				catch (Exception)
				{
					m_Error = "Couldn't open file " + path;
				}
				m_Done = true;
				return;
			}
			Interlocked.Increment(ref EngineHost.s_PendingRequests);
			Task.Run(() => Send(postData, headers));
		}

		static string LocalPath(string url)
		{
			if (url == null)
				return "";
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				Uri uri;
				if (Uri.TryCreate(url, UriKind.Absolute, out uri))
					return uri.LocalPath;
				return url.Substring(7);
			}
			if (url.Contains("://"))
				return null;
			return url;
		}

		async Task Send(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, m_Url);
				string contentType = "application/x-www-form-urlencoded";
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> header in headers)
					{
						if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
							contentType = header.Value;
						else
							request.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
				}
				using (HttpResponseMessage response = await s_Client.SendAsync(request, m_Cancel.Token).ConfigureAwait(false))
				{
					m_Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
						m_Error = (int)response.StatusCode + " " + (response.ReasonPhrase ?? response.StatusCode.ToString());
				}
			}
			catch (OperationCanceledException)
			{
				m_Error = "Request aborted";
			}
			catch (Exception e)
			{
				m_Error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			finally
			{
				m_Done = true;
				Interlocked.Decrement(ref EngineHost.s_PendingRequests);
			}
		}
	}
}
