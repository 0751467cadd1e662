using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Shapes and meshes: the shape explorer, importing STL and SVG files, syncing the mesh library.</summary>
	public class MeshTests
	{
		const string Pyramid = "9f2a0000-0000-4000-8000-000000000002", Cube = "c0be0000-0000-4000-8000-000000000001";
		const string Star = "<svg xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M50 5 L61 38 L95 38 L68 58 L79 91 L50 71 L21 91 L32 58 L5 38 L39 38 Z\" fill=\"#ff0000\"/></svg>";

		/// <summary>Logs demo in and opens a new Shaper design, as the README's session does.</summary>
		static void OpenEditor(Game game)
		{
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			game.Click("User Settings/buttonMyDesigns");
			game.Click("SwitchToEditor", "Button (Create)");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && DesignManager.Instance.UIPanel3D.activeInHierarchy));
		}

		/// <summary>Opens the shop and the seeded pack "_1" (the third pack after the built-in ones), and shows a card of it (0: none).</summary>
		static void ShowCard(Game game, int card)
		{
			game.Click("shopButton");
			Assert.True(game.RunUntil(() => ShapeExplorer.Instance.packsGrid.transform.childCount == 3));
			game.Click("packsGrid#3");
			Assert.True(game.RunUntil(() => ShapeExplorer.Instance.cardsGrid.transform.childCount == 2));
			if (card > 0)
				game.Click("cardsGrid#" + card);
		}

		static string WriteFile(Game game, string name, byte[] data)
		{
			string path = Path.Combine(game.DataPath, name);
			Directory.CreateDirectory(game.DataPath);
			File.WriteAllBytes(path, data);
			return path;
		}

		/// <summary>Picks a file with the host's file picker from the shop's import button.</summary>
		static void Import(Game game, string path)
		{
			if (!ShapeExplorer.Instance.rootObject.activeInHierarchy)
				game.Click("shopButton");
			UniFileBrowser.NextPath = path;
			game.Click("importButton");
		}

		/// <summary>A binary STL of a tetrahedron.</summary>
		internal static byte[] Tetrahedron()
		{
			Vector3[] v = { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(0, 10, 0), new Vector3(0, 0, 10) };
			int[][] faces = { new[] { 0, 2, 1 }, new[] { 0, 1, 3 }, new[] { 0, 3, 2 }, new[] { 1, 2, 3 } };
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write(new byte[80]);
			w.Write(faces.Length);
			foreach (int[] f in faces)
			{
				w.Write(new byte[12]);
				foreach (int i in f) { w.Write(v[i].x); w.Write(v[i].y); w.Write(v[i].z); }
				w.Write((short)0);
			}
			return ms.ToArray();
		}

		// Browse a pack and unlock a shape with tokens; the drawer's shape breaks its chains.
		[Fact]
		public void UnlockingAShapeInThePackSpendsItsTokens()
		{
			using var game = new Game();
			OpenEditor(game);
			game.Click("categoryButton");
			game.Click("ShapePanelManager/categoryButtonGrid#3");
			Assert.True(game.RunUntil(() => game.Show().Contains("shape \"Pyramid\"")), game.Show());
			OnDragShape drawn = ReferenceManagerStart.Instance.shape3DInShapePanelGrid.GetComponentsInChildren<OnDragShape>().Single(s => s.uniqueID == Pyramid);
			Assert.True(drawn.lockIconObject.activeInHierarchy);
			ShowCard(game, 2);
			Assert.True(game.RunUntil(() => File.Exists(MakerAssets.PATH_UI_TEXTURES + "shape_pack_small_1.png"))); // the pack's picture, fetched at login
			Assert.Contains("\"Pyramid\" \"A square pyramid\" locked", game.Show());
			game.Click("shapeInfoUnlockButton");
			game.Click("PopupYesNo/buttonLeft");

			AppServer.User demo = game.Store.FindUser("demo");
			Assert.True(game.RunUntil(() => demo.UnlockedMeshes.Contains(Pyramid)));
			Assert.Equal(18, demo.Tokens);
			Assert.Equal("18", UserSettings.Instance.buttonProfileTokensLabel.text);
			Assert.DoesNotContain("locked", game.Show());
			// The unlock refills the drawer: its Pyramid item is a new one, without the lock.
			Assert.True(game.RunUntil(() => ReferenceManagerStart.Instance.shape3DInShapePanelGrid.GetComponentsInChildren<OnDragShape>().Any(s => s.uniqueID == Pyramid && !s.lockIconObject.activeSelf), 2f));
		}

		// The unlock rule: a shape or the whole pack for its cost, nothing with too few tokens.
		[Theory]
		[InlineData("packInfoUnlockButton", 20, 17)]
		[InlineData("shapeInfoUnlockButton", 1, 1)]
		[InlineData("packInfoUnlockButton", 2, 2)]
		public void UnlockCostsTheShapeOrPackPriceAndNeedsEnoughTokens(string button, int tokens, int left)
		{
			using var game = new Game();
			AppServer.User demo = game.Store.FindUser("demo");
			demo.Tokens = tokens;
			OpenEditor(game);
			ShowCard(game, button == "shapeInfoUnlockButton" ? 2 : 0);
			game.Click(button);
			if (left == tokens)
			{
				Assert.DoesNotContain("PopupYesNo", game.Show());
				Assert.True(ShapeExplorer.Instance.flashInsufficientTokensObject.activeSelf);
				game.RunUntil(() => false, 1);
				Assert.Empty(demo.UnlockedMeshes);
			}
			else
			{
				game.Click("PopupYesNo/buttonLeft");
				Assert.True(game.RunUntil(() => demo.UnlockedMeshes.Contains(Pyramid)));
			}
			Assert.Equal(left, demo.Tokens);
		}

		// The app server charges its stored price, not the cost the app sends: the Pyramid's went up from 2 to 5 after the shop showed it.
		[Fact]
		public void TheServerChargesItsOwnPriceNotTheOneTheAppSends()
		{
			using var game = new Game();
			AppServer.User demo = game.Store.FindUser("demo");
			demo.Tokens = 3;
			OpenEditor(game);
			ShowCard(game, 2);
			game.Store.FindMesh(Pyramid).Cost = 5;
			game.Click("shapeInfoUnlockButton");
			game.Click("PopupYesNo/buttonLeft");
			game.RunUntil(() => false, 1);
			Assert.Empty(demo.UnlockedMeshes);
			Assert.Equal(3, demo.Tokens);
		}

		// The lucky dip wins a locked shop shape for a token; once none is left the machine is out of order.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void LuckyDipWinsTheLastLockedShapeThenIsOutOfOrder(bool alreadyUnlocked)
		{
			using var game = new Game();
			AppServer.User demo = game.Store.FindUser("demo");
			if (alreadyUnlocked)
				demo.UnlockedMeshes.Add(Pyramid);
			OpenEditor(game);
			game.Click("shopButton");
			game.Click("luckyDipButton");
			Assert.Equal(alreadyUnlocked, ShapeExplorer.Instance.outOfOrderSign.activeSelf);
			game.Click("luckyDipMachine");
			if (!alreadyUnlocked)
			{
				Assert.True(game.RunUntil(() => game.Show().Contains("luckyDipRewardCard/titleLabel: \"Pyramid\"")), game.Show());
				Assert.True(ShapeExplorer.Instance.outOfOrderSign.activeSelf);
				Assert.True(MeshManager.Instance.GetMeshData(Pyramid).unlocked);
			}
			else
				game.RunUntil(() => false, 1);
			Assert.Equal(alreadyUnlocked ? 20 : 19, demo.Tokens);
			Assert.Contains(Pyramid, demo.UnlockedMeshes);
		}

		[Theory]
		[InlineData("pyr", "Pyramid")]
		[InlineData("dodecahedron", null)]
		public void SearchShowsTheMatchingShapesOrNoResults(string term, string found)
		{
			using var game = new Game();
			OpenEditor(game);
			game.Click("shopButton");
			game.Type("searchInput", term);
			Assert.True(game.RunUntil(() => ShapeExplorer.Instance.searchResultsLabel.gameObject.activeSelf));
			Assert.Equal("Results for \"" + term + "\"", ShapeExplorer.Instance.searchResultsLabel.text);
			Assert.Equal(found == null, ShapeExplorer.Instance.noResultsLabelObject.activeSelf);
			Assert.Equal(found == null ? new string[0] : new[] { found },
				ShapeExplorer.Instance.cardsGrid.GetComponentsInChildren<Card>().Select(c => c.dataModelMesh.meshName).ToArray());
		}

		// Your own shape: its info is edited (popup and title input) and it is added to the design from its card.
		[Fact]
		public void YourShapesInfoIsEditedAndTheShapeAddedToTheDesign()
		{
			using var game = new Game();
			OpenEditor(game);
			Import(game, WriteFile(game, "star.svg", Encoding.UTF8.GetBytes(Star)));
			Assert.True(game.RunUntil(() => game.Store.Meshes.Any(m => m.Name == "star")));
			string id = game.Store.Meshes.Single(m => m.Name == "star").Id;
			game.Click("PopupInfo/buttonCenter");
			game.Click("shopButton");
			game.Type("searchInput", "star");
			Assert.True(game.RunUntil(() => ShapeExplorer.Instance.cardsGrid.transform.childCount == 1));
			game.Click("cardsGrid#1");
			Assert.Contains("displayCard/titleLabel: \"star\"", game.Show()); // the imported file's name
			game.Click("shapeInfoEditObject");
			game.Type("PopupEditMesh/titleInput", "Star");
			game.Type("PopupEditMesh/descriptionInput", "A red star");
			game.Click("PopupEditMesh/buttonLeft");
			AppServer.Mesh mesh = game.Store.FindMesh(id);
			Assert.True(game.RunUntil(() => mesh.Description == "A red star"));
			Assert.Equal("Star", mesh.Name);
			game.Type("rightPanelTitle", "Big star");
			Assert.True(game.RunUntil(() => mesh.Name == "Big star"));

			int shapes = ShapeManager.Instance.dataShapes.Count;
			game.Click("addToDesignButton");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.dataShapes.Count == shapes + 1));
			Assert.Equal(id, ShapeManager.Instance.dataShapes.Last().modelBase.meshUID);
			Assert.False(ShapeExplorer.Instance.rootObject.activeSelf);
		}

		[Theory]
		[InlineData("https://example.org/pyramid", true)]
		[InlineData("", false)]
		public void AttributionLinkOpensTheShapesSource(string link, bool opens)
		{
			using var game = new Game();
			game.Store.FindMesh(Pyramid).SourceLink = link;
			OpenEditor(game);
			ShowCard(game, 2);
			int opened = EngineHost.OpenedUrls.Count;
			game.Click("attributionLabel");
			Assert.Equal(opens ? new[] { link } : new string[0], EngineHost.OpenedUrls.Skip(opened).ToArray());
		}

		// An SVG file is converted on the device into a shape of the design and the drawer, and sent to the server.
		[Fact]
		public void ImportingAnSvgMakesAShapeInTheDesignAndTheDrawer()
		{
			using var game = new Game();
			OpenEditor(game);
			Import(game, WriteFile(game, "star.svg", Encoding.UTF8.GetBytes(Star)));
			Assert.True(game.RunUntil(() => game.Store.Meshes.Any(m => m.Name == "star")));
			AppServer.Mesh mesh = game.Store.Meshes.Single(m => m.Name == "star");
			Assert.Equal(game.Store.FindUser("demo").Id, mesh.OwnerId);
			Assert.True(game.Store.Files.ContainsKey(AppServer.Store.MeshPath(mesh.Id)));
			Assert.Equal(mesh.Id, ShapeManager.Instance.dataShapes.Single().modelBase.meshUID);
			Assert.Contains("#1 shape \"star\"", game.Show());
			Assert.Contains("popup Popups/PopupInfo: \"" + Text("PopupTitle52") + "\"", game.Show());
		}

		// An STL goes to the server for validation; the worker's import queue gets the file.
		[Fact]
		public void ImportingAnStlUploadsItForValidation()
		{
			using var game = new Game();
			OpenEditor(game);
			Import(game, WriteFile(game, "my tetra.stl", Tetrahedron()));
			Assert.True(game.RunUntil(() => game.Show().Contains("inAppNotificationLabel: \"" + Text("NotificationMeshUploaded") + "\"")), game.Show());
			AppServer.WorkItem item = game.Store.Queue.Single(w => w.Kind == "import");
			Assert.Equal("my_tetra.stl", item.FileName);
			Assert.Equal(Tetrahedron(), game.Store.Files["stl/import/" + item.Id + "/my_tetra.stl"]);
		}

		[Theory]
		[InlineData("big.stl", 20000001L, "PopupContentFileSizeError")]
		[InlineData("big.svg", 20000001L, "PopupContentFileSizeError")]
		[InlineData("shape.obj", 10L, "PopupContent35")]
		public void ImportRefusesTooLargeOrUnknownFiles(string name, long size, string message)
		{
			using var game = new Game();
			OpenEditor(game);
			string path = Path.Combine(game.DataPath, name);
			using (FileStream f = File.Create(path))
				f.SetLength(size);
			Import(game, path);
			Assert.True(game.RunUntil(() => game.Show().Contains("\"" + Text(message) + "\"")), game.Show());
			game.RunUntil(() => false, 0.5f);
			Assert.DoesNotContain(game.Store.Queue, w => w.Kind == "import"); // (the new hero made at login is queued for its picture)
			Assert.Empty(ShapeManager.Instance.dataShapes);
		}

		/// <summary>What the server worker leaves once it has made an uploaded STL into a mesh: the mesh and a "mesh_ready" notification.</summary>
		static string WorkerImported(Game game)
		{
			string id = "7e570000-0000-4000-8000-0000000000aa";
			game.Store.Meshes.Add(new AppServer.Mesh { Id = id, OwnerId = game.Store.FindUser("demo").Id, Name = "tetra", Type = 1, ImportId = 7 });
			game.Store.Files[AppServer.Store.MeshPath(id)] = game.Store.Files[AppServer.Store.MeshPath(Cube)];
			game.Store.Notifications.Add(new AppServer.Notification { Id = 500, UserId = game.Store.FindUser("demo").Id, Type = "mesh_ready", Text = "Your shape tetra is ready", DesignId = id });
			return id;
		}

		// The import wizard on a validated STL, opened in a design or at the module selection: scale, rotate, title, cost, licence, then the mesh is completed.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void TheImportWizardCompletesAValidatedStl(bool inDesign)
		{
			using var game = new Game();
			string id = WorkerImported(game);
			const string tent = "7e570000-0000-4000-8000-0000000000ab"; // imported before, in the "_imported" drawer on the server but not yet on this device
			game.Store.Meshes.Add(new AppServer.Mesh { Id = tent, OwnerId = game.Store.FindUser("demo").Id, Name = "Tent", Type = 1, Category = "_imported" });
			game.Store.Files[AppServer.Store.MeshPath(tent)] = game.Store.Files[AppServer.Store.MeshPath(Cube)];
			if (inDesign)
				OpenEditor(game);
			else
			{
				// A returning user's (one whose hero is saved): the editor has shown no design since the start.
				game.Store.Designs.Add(new AppServer.Design { Id = "hero-1", OwnerId = game.Store.FindUser("demo").Id, Type = (int)EnuDesignType.Hero });
				game.Store.FindUser("demo").CurrentDrawer = "_imported"; // loaded at login, into the shop's own pack too
				game.Launch();
				Assert.True(game.LogIn("demo", "demo123"));
			}
			Assert.True(game.RunUntil(() => NotificationsManager.Instance.inAppNotificationObject.activeSelf));
			game.Click("inAppNotificationObject");
			Assert.True(game.RunUntil(() => MeshImporter.Instance.CurrentObject != null));
			Assert.Contains("stageScale/title: \"Scale\"", game.Show());
			game.Click("okayButtonObject");
			Quaternion turn = MeshImporter.Instance.CurrentObject.transform.rotation;
			Assert.Contains("controls: rotate_x at (", game.Show());
			Assert.True(Player.Commands.Run("drag rotate_x 0 -40", TextWriter.Null)); // the handle where the wizard's model camera draws it
			Assert.StartsWith("x : ", MeshImporter.Instance.snapRotationLabel.text); // turned on its x handle
			Assert.NotEqual(turn, MeshImporter.Instance.CurrentObject.transform.rotation);
			game.Click("okayButtonObject");
			game.Type("meshTitleInput", "Tetra");
			game.Click("okayButtonObject");
			Player.Commands.Select("costSlider", "0.2");
			game.Click("okayButtonObject");
			game.Click("noButton");
			game.Type("licenseUrlInput", "https://example.org/tetra");
			game.Click("okayButtonObject");

			AppServer.Mesh mesh = game.Store.FindMesh(id);
			Assert.True(game.RunUntil(() => mesh.Name == "Tetra"), game.Show());
			Assert.Equal(10, mesh.Cost);
			Assert.Equal("https://example.org/tetra", mesh.SourceLink);
			Assert.Contains(game.Store.FindUser("demo").Drawer, e => e.MeshId == id);
			Assert.True(game.RunUntil(() => game.Store.Files.ContainsKey("meshes/" + id + "_lrg.jpg")));
			Assert.True(File.Exists(MakerAssets.PATH_MESHES + id + "_lrg.png"));
			Assert.Contains("\"" + Text("PopupTitleMeshReady") + "\"", game.Show());
			Assert.False(MeshImporter.Instance.panel.activeSelf);
			game.Click("PopupInfo/buttonCenter");
			if (!inDesign)
				game.Click("Shaper");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled));
			game.Click("categoryButton");
			game.Click("ShapePanelManager/categoryButtonGrid#2"); // "_imported": both show, once each, whether it was loaded or the drawer asks the server
			Assert.True(game.RunUntil(() => game.Show().Contains("shape3DInShapePanelGrid: #1 shape \"Tetra\" | #2 shape \"Tent\"\n")), game.Show());
			game.Click("shopButton");
			game.Click("packsGrid#2"); // the shop's own "_imported" pack
			Assert.True(game.RunUntil(() => ShapeExplorer.Instance.cardsGrid.transform.childCount == 2), game.Show());
			Assert.Matches("cardsGrid: #1 \"Tetra\"[^|]*\\| #2 \"Tent\"", game.Show());
		}

		// The wizard's last tab: an own mesh needs the licence box ticked, another's its source; a title needs 3 letters.
		[Theory]
		[InlineData("yesButton", false, "Tetra", "licenseErrorObject")]
		[InlineData("noButton", false, "Tetra", "urlErrorObject")]
		[InlineData("yesButton", true, "Te", "PopupContentShortTitle")]
		[InlineData("yesButton", true, "Tetra", null)]
		public void TheWizardChecksLicenceAndTitle(string mine, bool ticked, string title, string refusal)
		{
			using var game = new Game();
			string id = WorkerImported(game);
			OpenEditor(game);
			Assert.True(game.RunUntil(() => NotificationsManager.Instance.inAppNotificationObject.activeSelf));
			game.Click("inAppNotificationObject");
			Assert.True(game.RunUntil(() => MeshImporter.Instance.CurrentObject != null));
			game.Click("tabDetails");
			game.Type("meshTitleInput", title);
			game.Click("tabLicence");
			game.Click(mine);
			if (ticked)
				game.Click("licenseToggle");
			game.Click("okayButtonObject");
			game.RunUntil(() => false, 1);
			Assert.Equal(refusal == null ? "Tetra" : "tetra", game.Store.FindMesh(id).Name);
			Assert.Equal(refusal != null, MeshImporter.Instance.panel.activeSelf);
			if (refusal == "licenseErrorObject")
				Assert.True(MeshImporter.Instance.licenseErrorObject.activeSelf);
			else if (refusal == "urlErrorObject")
				Assert.True(MeshImporter.Instance.urlErrorObject.activeSelf);
			else if (refusal != null)
				Assert.Contains("\"" + Text(refusal) + "\"", game.Show());
		}

		// Undoing a shape just drawn takes its mesh out of the drawer, on the device and on the server.
		[Fact]
		public void UndoingADrawnShapeTakesItOutOfTheDrawer()
		{
			using var game = new Game();
			OpenEditor(game);
			foreach (string line in new[] { "click CreateOrEditMesh", "tap 600 300", "tap 680 300", "tap 640 380", "click FinishMeshCreation" })
				Player.Commands.Run(line, TextWriter.Null);
			Assert.True(game.RunUntil(() => ShapeCapture.Instance.rootPanel.activeSelf));
			game.Click("captureButton");
			AppServer.User demo = game.Store.FindUser("demo");
			Assert.True(game.RunUntil(() => demo.Drawer.Count == 1 && ShapeManager.Instance.dataShapes.Count == 1));
			string id = demo.Drawer[0].MeshId;
			Assert.Contains("#1 shape \"Shape\"", game.Show());
			game.Click("Undo");
			Assert.True(game.RunUntil(() => demo.Drawer.Count == 0 && !game.Show().Contains("shape \"Shape\"")), game.Show());
			Assert.Empty(ShapeManager.Instance.dataShapes);
			Assert.DoesNotContain(id, HandleSocialEvents.Instance.meshInCategoriesIds["_drawn"]);
			Assert.Equal("", game.Store.FindMesh(id).Category); // nor does the server list it under "_drawn" at the next login
		}

		// A mesh the server doesn't have (it was unreachable when the mesh was made, or it lost it) is sent again at the next login.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void MeshesMissingOnTheServerAreSyncedAtTheNextLogin(bool serverDownWhileMaking)
		{
			using var first = new Game();
			OpenEditor(first);
			if (serverDownWhileMaking)
				first.Server.Stop();
			Import(first, WriteFile(first, "star.svg", Encoding.UTF8.GetBytes(Star)));
			Assert.True(first.RunUntil(() => MeshManager.Instance.Meshes.Values.Any(m => m.meshName == "star")));
			string id = MeshManager.Instance.Meshes.Values.Single(m => m.meshName == "star").uniqueID;
			if (!serverDownWhileMaking)
				Assert.True(first.RunUntil(() => first.Store.FindMesh(id) != null));
			first.RunUntil(() => false, 1);

			using var second = new Game(); // a new session on the same device (it logs in by itself), against a server without the mesh
			EngineHost.PersistentDataPath = first.DataPath;
			second.Launch();
			Assert.True(second.RunUntil(() => second.Store.FindMesh(id) != null));
			Assert.Equal("star", second.Store.FindMesh(id).Name);
			Assert.Equal(second.Store.FindUser("demo").Id, second.Store.FindMesh(id).OwnerId);
		}
	}
}
