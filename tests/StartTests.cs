/*
 * Checks that the app start reaches the menu with the server's account, both directly and through
 * a proxy that delays each request. LateServer listens on a free loopback port, and its Listen
 * loop hands every accepted request to PassOn in its own task. PassOn waits 0.5 s, forwards the
 * request to the target server and copies the reply back. Dispose closes the listener, which ends
 * the loop.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void TheStartReachesTheMenuWithTheServersAccount()
	{
		GameStart.ToMenu();

		Assert.Equal("Menu", EngineHost.ActiveScene);
		Assert.Contains("ServerUpdate", GameStart.Server.Commands);
		Assert.True(AccountManager.Instance.AccountID != 0);
		// The menu's player must hold the very character object that is selected, not just an
		// equal one.
		Assert.Same(CharacterManager.Instance.SelectedCharacter, MenuManager.Instance.Player.CurrentCharacter);
		Assert.Equal(0, EngineHost.ExceptionCount);
	}

	// A returning device (its cookie holds the account) started as the README says
	// shows the waiting box's text while its account loads and reaches the menu with that account,
	// the server's replies 0.5 s late, and with no delay.
	[Fact]
	public void AReturningDeviceReachesItsAccountWhenTheServersReplyIsLate()
	{
		GameStart.FirstStart();
		long id = AccountManager.Instance.AccountID;
		using (LateServer late = new LateServer(GameStart.Server.Url)) {
			GameStart.Restart(late.Url);
			GameStart.Until(() => MenuManager.Instance != null);
			Assert.Equal("Waiting for account data", MenuManager.Instance.waitingBox.messageText.text);
			GameStart.ToLoadedMenu();
			Assert.Equal(id, AccountManager.Instance.AccountID);
		}
		// Restarting against the server itself covers the no-delay case with the same device.
		GameStart.Restart(GameStart.Server.Url);
		GameStart.ToLoadedMenu();
		Assert.Equal(id, AccountManager.Instance.AccountID);
	}

	// A listener in front of the server stand-in that passes each request on 0.5 s late.
	sealed class LateServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly HttpClient client = new HttpClient();
		readonly string target;

		public LateServer(string target)
		{
			this.target = target;
			// Port 0 lets the OS choose a free port, and the probe is stopped so HttpListener can
			// bind that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			Task.Run(Listen);
		}

		public string Url { get; }

		async Task Listen()
		{
			while (listener.IsListening) {
				HttpListenerContext context;
				try {
					context = await listener.GetContextAsync();
				}
				catch (Exception) { // stopped
					return;
				}
				// This task is not awaited, so requests that arrive together are delayed side by
				// side rather than queued 0.5 s each.
				_ = Task.Run(() => PassOn(context));
			}
		}

		async Task PassOn(HttpListenerContext context)
		{
			await Task.Delay(500);
			HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), target + context.Request.RawUrl);
			if (context.Request.HasEntityBody) {
				request.Content = new StreamContent(context.Request.InputStream);
				request.Content.Headers.TryAddWithoutValidation("Content-Type", context.Request.ContentType);
			}
			// Host is left out because it would name the proxy rather than the target, and
			// Content-Type was already set on the content above.
			foreach (string name in context.Request.Headers.AllKeys.Where(h => h != "Host" && h != "Content-Type" && h != "Content-Length")) {
				request.Headers.TryAddWithoutValidation(name, context.Request.Headers[name]);
			}
			HttpResponseMessage reply = await client.SendAsync(request);
			byte[] body = await reply.Content.ReadAsByteArrayAsync();
			context.Response.StatusCode = (int)reply.StatusCode;
			context.Response.ContentType = reply.Content.Headers.ContentType?.ToString();
			await context.Response.OutputStream.WriteAsync(body);
			context.Response.Close();
		}

		public void Dispose()
		{
			listener.Close();
		}
	}
}
