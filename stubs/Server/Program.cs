// Stand-in for the Keno game server's process: serves GameServer on 127.0.0.1 until killed.
using System;
using System.Threading;

namespace KenoServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port;
			if (!int.TryParse(Environment.GetEnvironmentVariable("KENO_SERVER_PORT"), out port)) { port = 5080; }
			GameServer server = new GameServer();
			server.Log = Console.Out;
			server.Start(port);
			Console.WriteLine("listening on http://127.0.0.1:" + server.Port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
