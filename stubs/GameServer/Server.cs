// A plain stand-in for the game's server, on 127.0.0.1 only. It is not the game's own server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	/// <summary>
	/// Listens on http://127.0.0.1:&lt;port&gt;/ and answers each request through CommandHandler,
	/// one at a time. The data versions it reports, and the data files it serves, are those of
	/// its Resources folder (by default the client's installed ones, so no newer data is fetched).
	/// </summary>
	public sealed class Server : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly CommandHandler handler;
		readonly List<string> commands = new List<string>();
		readonly object gate = new object();
		Thread thread;

		/// <param name="port">0 picks a free port.</param>
		/// <param name="repoRoot">The folder holding Resources; found from the working or program folder when null.</param>
		public Server(int port = 0, string repoRoot = null)
		{
			Url = "http://127.0.0.1:" + (port == 0 ? FreePort() : port);
			listener.Prefixes.Add(Url + "/");
			string resources = Path.Combine(repoRoot ?? FindRepoRoot() ?? ".", "Resources");
			handler = new CommandHandler(ReadObject(Path.Combine(resources, "DataVersions.json")), resources);
		}

		/// <summary>"http://127.0.0.1:&lt;port&gt;"</summary>
		public string Url { get; }

		/// <summary>The commands received, in order.</summary>
		public IReadOnlyList<string> Commands
		{
			get { lock (gate) { return commands.ToArray(); } }
		}

		public void Start()
		{
			listener.Start();
			thread = new Thread(Listen) { IsBackground = true, Name = "GameServer" };
			thread.Start();
		}

		public void Dispose()
		{
			if (listener.IsListening)
			{
				listener.Stop();
			}
			listener.Close();
			thread?.Join(1000);
		}

		void Listen()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception) // Stopped
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception e) // The client went away; keep serving the others.
				{
					Console.Error.WriteLine("GameServer: " + e.Message);
				}
			}
		}

		void Answer(HttpListenerContext context)
		{
			int status;
			JsonNode body;
			lock (gate)
			{
				Request request = Request.Read(context.Request);
				commands.Add(request.Command);
				try
				{
					(status, body) = handler.Handle(request);
				}
				catch (Exception e)
				{
					(status, body) = (500, new JsonObject { ["error"] = e.Message });
				}
			}
			byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString(Json.Options));
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		// The first folder holding both "Resources" and "src", walking up from the working folder,
		// then from the program's folder.
		static string FindRepoRoot()
		{
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					if (Directory.Exists(Path.Combine(dir.FullName, "Resources")) && Directory.Exists(Path.Combine(dir.FullName, "src")))
					{
						return dir.FullName;
					}
				}
			}
			return null;
		}

		// An empty object when the file is absent or not a JSON object.
		static JsonObject ReadObject(string path)
		{
			try
			{
				return JsonNode.Parse(File.ReadAllText(path)) as JsonObject ?? new JsonObject();
			}
			catch (Exception)
			{
				return new JsonObject();
			}
		}
	}
}
