// The player: starts the app server stand-in (unless APP_SERVER names one), builds the first scene and runs the frame loop,
// reading one command a line from standard input or from the script file named on the command line.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string server = Environment.GetEnvironmentVariable("APP_SERVER");
			AppServer.Server local = null;
			if (string.IsNullOrEmpty(server))
			{
				local = new AppServer.Server();
				local.Start();
				server = "127.0.0.1:" + local.Port;
			}
			string data = null;
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")))
				EngineHost.PersistentDataPath = data = Path.Combine(Path.GetTempPath(), "player-" + Environment.ProcessId);
			Console.WriteLine("app server: " + server + ", data: " + Application.persistentDataPath);

			bool script = args.Length > 0 || Console.IsInputRedirected;
			TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
			BlockingCollection<string> lines = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = input.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();

			Scenes.Register(server);
			if (!Scenes.Launch() && SocialManager.Instance?.isImageMaker != true) Console.WriteLine("the login screen did not show (the log on standard error says why)"); // the worker shows none
			Commands.Show(Console.Out);
			try
			{
				while (!EngineHost.QuitRequested)
				{
					if (!lines.TryTake(out string line, 0))
					{
						if (lines.IsCompleted) break;
						EngineHost.Frame();
						continue;
					}
					if (script && line.Trim().Length > 0) Console.WriteLine("> " + line);
					if (!Commands.Run(line, Console.Out)) break;
				}
			}
			finally
			{
				EngineHost.Quit();
				local?.Stop();
				if (data != null) try { Directory.Delete(data, true); } catch (IOException) { }
			}
			return 0;
		}
	}
}
