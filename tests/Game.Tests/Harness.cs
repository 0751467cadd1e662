global using static Game.Tests.Texts;
using System;
using System.IO;
using Player;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// The game as the player starts it: the app server stand-in in-process (seed it before Launch), a fresh data folder
	/// and PlayerPrefs, the player's scene builders registered; Launch loads the first scene up to the login screen.
	/// </summary>
	/// <summary>A localisation key's text, as the game shows it.</summary>
	public static class Texts
	{
		public static string Text(string key) => SmartLocalization.LanguageManager.Instance.GetTextValue(key);
	}

	public sealed class Game : IDisposable
	{
		public readonly AppServer.Server Server;
		public readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

		/// <summary>A new device: its own data folder, on the seeded server or one over the given store (a returning user's).</summary>
		public Game(AppServer.Store store = null)
		{
			Server = new AppServer.Server(store ?? AppServer.Server.LoadSeed());
			EngineHost.Reset();
			EngineHost.PersistentDataPath = DataPath;
			Server.Start();
			Scenes.Register("127.0.0.1:" + Server.Port);
		}

		public AppServer.Store Store => Server.Store;

		public void Launch() => Assert.True(Scenes.Launch(), "the login screen did not show");

		/// <summary>The test's own grant of a school licence (the licence server stand-in refuses every code): the code
		/// "SCHOOL01" of "Example School" with "Class A" and "Class B", held by the named users, in Class A.</summary>
		public void GiveSchoolLicence(params string[] users)
		{
			Store.Codes.Add(new AppServer.LicenceCode { Id = 1, Code = "SCHOOL01", Description = "Example School",
				Categories = { new AppServer.Category { Id = 1, Name = "Class A" }, new AppServer.Category { Id = 2, Name = "Class B" } } });
			foreach (string user in users)
				(Store.FindUser(user).CodeId, Store.FindUser(user).CategoryId) = (1, 1);
		}

		/// <summary>Types the name and password into the login screen and clicks log in; true once logged in and the editor scene is loaded.</summary>
		public bool LogIn(string user, string password)
		{
			Type("existingUsernameInputStep1", user);
			Type("passwordStep1Input", password);
			Click("loginButtonStep1");
			return RunUntil(() => SocialManager.IsLoggedIn && ReferenceManagerEditor.Instance != null && ReferenceManagerEditor.Instance.hasStarted);
		}

		/// <summary>A click type of EventManager (optionally the button's name and objectToUse) or an object's name/path (list#n for an item).</summary>
		public GameObject Click(string target, string name = null, string use = null) => Commands.Click(target, name, use);

		public void Type(string input, string text) => Commands.Type(input, text);

		public bool RunUntil(Func<bool> condition, float seconds = 10f) => EngineHost.RunUntil(condition, seconds);

		/// <summary>Adds a cube from the open shaper design's drawer (the seeded pack's first shape).</summary>
		public void AddCube()
		{
			int shapes = ShapeManager.Instance.shapes.Count;
			Click("categoryButton");
			Click("ShapePanelManager/categoryButtonGrid#3");
			Assert.True(RunUntil(() => Show().Contains("shape \"Cube\"")), Show());
			Click("shape3DInShapePanelGrid#1");
			Assert.True(RunUntil(() => ShapeManager.Instance.shapes.Count == shapes + 1));
		}

		/// <summary>What the player's show command prints.</summary>
		public string Show()
		{
			StringWriter w = new StringWriter();
			Commands.Show(w);
			return w.ToString();
		}

		public void Dispose()
		{
			EngineHost.Reset();
			Server.Stop();
			try { Directory.Delete(DataPath, true); } catch (IOException) { }
		}
	}
}
