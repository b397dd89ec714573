// A plain stand-in for the game's server: run it on its own.
using System;
using System.Threading;

namespace GameServer
{
	/// <summary>
	/// dotnet run --project stubs/GameServer -- &lt;port&gt; [repo root holding Resources]
	/// Serves on 127.0.0.1 until killed.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 0;
			if (args.Length > 0 && !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: GameServer <port> [repo root]");
				return 2;
			}
			Server server = new Server(port, args.Length > 1 ? args[1] : null);
			server.Start();
			Console.WriteLine("GameServer listening on " + server.Url);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
