// Stand-in for the game's app server: the console entry point (--port N or APP_SERVER_PORT, default 8085; "quit" on stdin stops it).
using System;
using System.Threading;

namespace AppServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 8085;
			string env = Environment.GetEnvironmentVariable("APP_SERVER_PORT");
			if (!string.IsNullOrEmpty(env) && !int.TryParse(env, out port))
			{
				Console.Error.WriteLine("APP_SERVER_PORT is not a number: " + env);
				return 2;
			}
			int at = Array.IndexOf(args, "--port");
			if (at >= 0 && (at + 1 >= args.Length || !int.TryParse(args[at + 1], out port)))
			{
				Console.Error.WriteLine("usage: AppServer [--port N]");
				return 2;
			}

			Server server = new Server();
			server.Start(port);
			Console.WriteLine("App server listening on " + server.BaseUrl + " (type quit to stop)");

			ManualResetEventSlim stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
					if (line.Trim() == "quit")
						break;
				// End of input (e.g. stdin closed or redirected from /dev/null) keeps serving until killed.
				if (line != null)
					stop.Set();
			}) { IsBackground = true }.Start();
			stop.Wait();
			server.Stop();
			return 0;
		}
	}
}
