/*
 * Drives a launched game through the profile panel, the settings panel, the teacher dashboard and
 * the email field, and checks what reaches the in-memory app server store and PlayerPrefs. Later
 * tests save a design as demo, then restart the player in worker mode with environment settings
 * and wait for it to finish queued render, export, web-scene, web-mesh and import jobs. Each test
 * owns its Game through a using declaration. Worker tests also hold an Environ, which is declared
 * later, so it is disposed first and its variables are cleared before the game goes.
 */
using System.Linq;
using AppServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Profile, settings, teacher links and the product-creator worker.</summary>
	public class ProfileTests
	{
		/// <summary>
		/// Shorthand for the settings singleton that holds the panel's labels, toggles and buttons.
		/// </summary>
		static UserSettings Settings => UserSettings.Instance;

		/// <summary>
		/// Launches a fresh game and logs in, failing the test at once if the login is refused. The
		/// caller owns the returned game and must dispose it.
		/// </summary>
		static Game LoggedIn(string user = "demo", string password = "demo123")
		{
			Game game = new Game();
			game.Launch();
			Assert.True(game.LogIn(user, password));
			return game;
		}

		[Fact]
		public void TheProfileShowsTheServersStatsAndSavesNameAndDescription()
		{
			using Game game = LoggedIn();
			User demo = game.Store.FindUser("demo");
			// The teacher is made to follow demo before the profile opens, so the follows label is
			// expected to read "1".
			game.Store.FindUser("teacher").Following.Add(demo.Id);
			game.Click("User Settings/buttonProfile");
			game.Click("ShowUserSettings");
			Assert.True(game.RunUntil(() => Settings.followsLabel.text == "1"));
			game.Type("User Settings/nameInput", "Dee");
			game.Type("User Settings/descriptionInput", "I make boats");
			game.Click("SetUserInfo");
			// The save reaches the store asynchronously, so the test waits on the description
			// first. The name, sent in the same save, is checked only after that.
			Assert.True(game.RunUntil(() => demo.Description == "I make boats"));
			Assert.Equal("Dee", demo.DisplayName);
		}

		[Theory]
		[InlineData("", "I make boats", "demo", "I make boats")] // an emptied name is sent as the previous one
		[InlineData("", "", "", "")] // nothing changed: nothing is sent
		public void SavingTheProfileSendsOnlyAChange(string name, string description, string sentName, string sentDescription)
		{
			using Game game = LoggedIn();
			User demo = game.Store.FindUser("demo");
			game.Click("User Settings/buttonProfile");
			game.Click("ShowUserSettings");
			game.Type("User Settings/nameInput", name);
			game.Type("User Settings/descriptionInput", description);
			game.Click("SetUserInfo");
			// The condition is always false, so this just runs the game for 1.5 seconds. That
			// gives any save time to arrive before the stored values are compared.
			game.RunUntil(() => false, 1.5f);
			Assert.Equal(sentName, demo.DisplayName);
			Assert.Equal(sentDescription, demo.Description);
		}
			[Fact]
		public void TheSettingsChangeLanguageQualityTogglesWindowAndExit()
		{
			using Game game = LoggedIn();
			User demo = game.Store.FindUser("demo");
			game.Click("User Settings/buttonSettings");
			game.Click("qualityToggle");
			// The state is read after the first click, so the second click must flip it either
			// way.
			bool manual = PlayerPrefs.GetInt("ManualQuality") == 1;
			game.Click("qualityToggle");
			Assert.NotEqual(manual, PlayerPrefs.GetInt("ManualQuality") == 1);
			Player.Commands.Select("qualityPopupList", "Great");
			// The "Great" entry is expected to be stored as quality level 3.
			Assert.Equal(3, PlayerPrefs.GetInt("QualityLevel"));
			// A default of -1 means a missing key also counts as a value the toggle has to change.
			int subtract = PlayerPrefs.GetInt("SubtractIntersectOnDownload", -1);
			game.Click("subtractIntersectProcessingToggle");
			Assert.NotEqual(subtract, PlayerPrefs.GetInt("SubtractIntersectOnDownload", -1));
			game.Click("User Settings/buttonProfile");
			game.Click("ShowUserSettings");
			game.Click("measurementSystemToggle");
			// The toggle reads false once imperial is chosen, and the label switches to the
			// localized imperial text.
			Assert.True(game.RunUntil(() => !Settings.measurementSystemToggle.value && Settings.setMeasurementLabel.text == Text("ImperialLabel")));
			Assert.True(DimensionsManager.Instance.usingImperialSystem);
			Assert.Equal(1, PlayerPrefs.GetInt("imperialMeasurements"));
			// The tips flag is stored per user id and defaults to shown, which is 1.
			bool tips = PlayerPrefs.GetInt("ShowTips_" + demo.Id, 1) == 1;
			game.Click("showTipButtonsCheckbox");
			Assert.NotEqual(tips, PlayerPrefs.GetInt("ShowTips_" + demo.Id, 1) == 1);
			bool full = Screen.fullScreen;
			game.Click("MinMaxWindow");
			Assert.NotEqual(full, Screen.fullScreen);
			Player.Commands.Select("User Settings/languageList", "Japanese (日本人)");
			Assert.Equal("ja-JP", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
			Assert.True(game.RunUntil(() => demo.Language == "ja-JP"));
			game.Click("ExitApplication");
			Assert.True(EngineHost.QuitRequested);
		}

		[Fact]
		public void ALanguagePickedBeforeLoggingInIsNotSentToTheServer()
		{
			using Game game = new Game();
			game.Launch();
			Player.Commands.Select("languageListLogin", "Korean (한국인)");
			Assert.Equal("ko-KR", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
			Assert.Equal(Text("EditorScreen1"), TextPanelState.Instance.fontPopupEx.value); // the text tool's default font, renamed
			Assert.True(game.LogIn("demo", "demo123"));
			// The language picked on the login screen stays local, so the stored user keeps en-GB.
			Assert.Equal("en-GB", game.Store.FindUser("demo").Language);
		}
			[Fact]
		public void ATeacherOpensTheDashboardWithTheSessionsTokenAndTheWebsite()
		{
			using Game game = LoggedIn("teacher", "teacher123");
			game.Click("User Settings/dashboardButton");
			// Answering no must open no URL at all.
			game.Click("dashboardLeaveQuestion/noButton");
			Assert.Empty(EngineHost.OpenedUrls);
			game.Click("User Settings/dashboardButton");
			game.Click("dashboardLeaveQuestion/yesButton");
			// The dashboard URL carries the client's current session token, and it is the only URL
			// opened so far.
			Assert.Equal("https://www.portal.example/dashboard?token=" + SocialManager.Instance.m_sClientSessionToken, EngineHost.OpenedUrls.Single());
			Assert.False(Settings.dashboardLeaveQuestion.activeSelf);
			game.Click("OpenWebsite");
			// Last is used because the dashboard URL is already in the list.
			Assert.Equal("http://" + Player.Scenes.ServerAddress, EngineHost.OpenedUrls.Last());
		}

		[Theory]
		[InlineData("teacher", "teacher123", true)]
		[InlineData("demo", "demo123", false)]
		public void TheDashboardButtonShowsOnlyForTeachers(string user, string password, bool shown)
		{
			using Game game = LoggedIn(user, password);
			Assert.Equal(shown, Settings.dashboardButton.activeSelf);
		}
			/// <summary>demo makes a design with a cube and leaves the editor: the app server saves it and queues its jobs.</summary>
		static Design MakeDesign(Game game)
		{
			Assert.True(game.LogIn("demo", "demo123"));
			// The second argument narrows the click to the Create button under SwitchToEditor.
			game.Click("SwitchToEditor", "Button (Create)");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled));
			game.AddCube();
			Assert.True(game.RunUntil(() => ShapeManager.Instance.dataShapes.Count == 1));
			// Each Escape is followed by a 0.2 second run, so the two presses are handled one
			// after the other on separate frames.
			foreach (KeyCode key in new[] { KeyCode.Escape, KeyCode.Escape })
			{
				EngineHost.TapKey(key);
				game.RunUntil(() => false, 0.2f);
			}
			// Waits for a saved design of owner id 1 whose data is non-empty, which is the point
			// at which the cube has been stored.
			Assert.True(game.RunUntil(() => game.Store.Designs.Any(d => d.OwnerId == 1 && d.Data != "")));
			return game.Store.Designs.Single(d => d.OwnerId == 1 && d.Type != (int)EnuDesignType.Hero); // (the user's hero is saved at login too)
		}

		/// <summary>The player started again in worker mode (PRODUCT_CREATOR) against the same app server; the outside
		/// 3D tool (BlenderExe) is its stand-in in stubs/Blender.</summary>
		static Environ StartWorker(Game game, string product)
		{
			// Clears the first player's engine state and moves persistent data into a "worker"
			// folder. That keeps the worker's files apart from those of the player that made the
			// design.
			EngineHost.Reset();
			EngineHost.PersistentDataPath = System.IO.Path.Combine(game.DataPath, "worker");
			// After the reset, the server address is registered again so the worker talks to the
			// same store.
			Player.Scenes.Register(Player.Scenes.ServerAddress);
			// Resolves five directories up from the test binaries to the repository's
			// stubs/Blender folder.
			string tool = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.AppContext.BaseDirectory, "../../../../../stubs/Blender"));
			(string, string)[] settings = { ("PRODUCT_CREATOR", product), ("BlenderExe", System.IO.Path.Combine(tool, "blender")), ("BlenderScripts", tool) };
			Environ set = new Environ(settings);
			Application.LoadLevel(Player.Scenes.First);
			return set;
		}

		/// <summary>Environment settings, cleared again at the end of the test.</summary>
		sealed class Environ : System.IDisposable
		{
			readonly (string Name, string Value)[] all;
			/// <summary>
			/// Each variable is set for the whole process, so the worker reads them when its scene
			/// loads.
			/// </summary>
			public Environ((string, string)[] settings) { all = settings; foreach (var s in all) System.Environment.SetEnvironmentVariable(s.Name, s.Value); }
			/// <summary>
			/// Setting a variable to null removes it, so a later test starts without worker mode.
			/// </summary>
			public void Dispose() { foreach (var s in all) System.Environment.SetEnvironmentVariable(s.Name, null); }
		}

		[Fact]
		public void TheWorkerRendersTheCoverOfASavedDesign()
		{
			using Game game = new Game();
			game.Launch();
			Design design = MakeDesign(game);
			// Saving the design queued a render job, which stays pending until a worker runs.
			WorkItem render = game.Store.Queue.Single(w => w.Kind == "render" && w.DesignId == design.Id);
			Assert.Equal("pending", render.State);
			using Environ worker = StartWorker(game, "Avatar");
			// The state is passed as the failure message, so a timeout shows how far the job got.
			Assert.True(game.RunUntil(() => render.State == "done", 20f), render.State);
			Assert.True(design.HasCover);
			Assert.NotEmpty(game.Store.Files["covers/" + design.Id + ".jpg"]);
		}
			[Fact]
		public void TheWorkerExportsAnStlMergedByTheOutsideTool()
		{
			using Game game = new Game();
			game.Launch();
			Design design = MakeDesign(game);
			// The export job is queued by hand, with an email address so the finished file can be
			// mailed.
			WorkItem export = new WorkItem { Id = "export-1", Kind = "export", DesignId = design.Id, UserId = 1, Email = "demo@example.org" };
			game.Store.Queue.Add(export);
			using Environ worker = StartWorker(game, "STLFile");
			Assert.True(game.RunUntil(() => export.State == "done", 20f), export.State);
			byte[] stl = game.Store.Files[Store.StlPath(design.Id)];
			// A binary STL has an 84-byte header and triangle count, then 50 bytes per triangle,
			// so 12 triangles give 84 + 600 = 684 bytes.
			Assert.Equal(84 + 12 * 50, stl.Length); // one cube: 12 triangles
			Assert.Contains(game.Store.Outbox, m => m.Kind == "stl_export" && m.To == "demo@example.org");
		}
			[Fact]
		public void TheWorkerBuildsTheWeb3DSceneOfASharedDesign()
		{
			using Game game = new Game();
			game.Launch();
			Design design = MakeDesign(game);
			WorkItem babylon = new WorkItem { Id = "babylon-1", Kind = "babylon", DesignId = design.Id, UserId = 1 };
			game.Store.Queue.Add(babylon);
			using Environ worker = StartWorker(game, "BabylonScene");
			Assert.True(game.RunUntil(() => babylon.State == "done", 20f), babylon.State);
			Assert.Contains("\"meshes\"", System.Text.Encoding.UTF8.GetString(game.Store.Files["babylon/" + design.Id + "/scene.babylon"]));
		}
			[Fact]
		public void TheWorkerWaitsForStoredRequestsThenBuildsTheWebMeshOfTheDesignsShape()
		{
			using Game game = new Game();
			game.Launch();
			Design design = MakeDesign(game);
			using Environ worker = StartWorker(game, "BabylonMeshFromDesign");   // nothing is stored yet
			// The worker runs for a second with no stored request before one is written.
			game.RunUntil(() => false, 1f);
			// The request fields are joined with '&', and the design id is the second field.
			PlayerPrefs.SetString("STLExportRequests", "r1&" + design.Id + "&0&False");
			// Each generated mesh is written under a subfolder named by the first two characters
			// of its name.
			Assert.True(game.RunUntil(() => ProductCreator.Instance.meshesGenerated.Any(m => System.IO.File.Exists(MakerAssets.PATH_EXPORT + m.Substring(0, 2) + "/" + m + ".babylon")), 20f));
		}
			[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void TheWorkerImportsAnUploadedStlOrTellsTheUserWhyNot(bool imported)
		{
			using Game game = new Game();
			// Nothing is launched or logged in here. The import job and its uploaded file go
			// straight into the store, and only the worker runs.
			WorkItem import = new WorkItem { Id = "900", Kind = "import", UserId = 1, FileName = "tetra.stl" };
			game.Store.Queue.Add(import);
			game.Store.Files["stl/import/900/tetra.stl"] = imported ? MeshTests.Tetrahedron() : System.Text.Encoding.ASCII.GetBytes("not a mesh");
			// The mesh count is taken before the worker starts, so the failure case can show that
			// no mesh was added.
			int meshes = game.Store.Meshes.Count;
			using Environ worker = StartWorker(game, "ImportedMesh");
			if (imported)
			{
				Assert.True(game.RunUntil(() => import.State == "done", 20f), import.State);
				Assert.Equal(1, game.Store.Meshes.Last().OwnerId);
				Assert.Equal("", game.Store.Meshes.Last().Category); // in no drawer until its owner completes the import wizard
			}
			else
			{
				// The user is told why; the request goes back to the queue (tried again until its attempts are used up).
				Assert.True(game.RunUntil(() => game.Store.Notifications.Any(n => n.UserId == 1 && n.Text == "NotificationFailedToImport" && n.Message == "No triangles could be read from this file."), 20f));
				// The job is not marked done after the failed read.
				Assert.NotEqual("done", import.State);
				Assert.Equal(meshes, game.Store.Meshes.Count);
			}
		}
			[Theory]
		[InlineData("dee@example.com", "dee@example.com", false)]
		[InlineData("not an address", "demo@example.org", true)]
		public void AnEmailIsSavedOnLeavingTheSettingsOnlyWhenWellFormed(string typed, string stored, bool refused)
		{
			using Game game = LoggedIn();
			// The editor is entered and left once before the settings are opened.
			game.Click("SwitchToEditor", "Button (Create)");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled));
			EngineHost.TapKey(KeyCode.Escape);
			Assert.True(game.RunUntil(() => !ShapeManager.Instance.isEditorEnabled));
			void EditEmail(string email)
			{
				game.Click("User Settings/buttonProfile");
				game.Click("User Settings/buttonSettings");
				game.Type("emailInput", email);
				// Escape leaves the settings, which is when the email is checked and saved.
				EngineHost.TapKey(KeyCode.Escape);
			}
			EditEmail(typed);
			game.RunUntil(() => false, 1.5f);
			// A malformed address leaves the previously stored email in place.
			Assert.Equal(stored, game.Store.FindUser("demo").Email);
			// The refusal popup's localized text appears in the screen text only when the address
			// was refused.
			Assert.Equal(refused, game.Show().Contains(Text("PopupContent65")));
			if (!refused) return;
			game.Click("PopupInfo/buttonCenter"); // corrected in a second round, it is saved
			EditEmail("dee@example.com");
			Assert.True(game.RunUntil(() => game.Store.FindUser("demo").Email == "dee@example.com"));
		}
	}
}
