using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The editor's common jobs: new designs per module, opening, saving, leaving, undo/redo, finishing, canvas settings.</summary>
	public class EditorTests
	{
		const string Cube = "c0be0000-0000-4000-8000-000000000001";

		/// <summary>Logged in with a new design of the module (a button of the module selection) open in the editor.</summary>
		static Game NewDesign(string module = "Shaper", Action<Game> seed = null, string user = "demo")
		{
			Game game = new Game();
			seed?.Invoke(game);
			game.Launch();
			Assert.True(game.LogIn(user, user + "123"));
			Assert.True(game.RunUntil(() => PopupManager.Instance.currentMenuPopup != null));
			game.Click(module);
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null), game.Show());
			return game;
		}

		/// <summary>A key pressed and released, as the player's key command does.</summary>
		static void Key(KeyCode key)
		{
			EngineHost.TapKey(key);
			EngineHost.RunFrames(2);
		}

		static List<string> Meshes(string data)
		{
			List<DataModelShape> shapes = new List<DataModelShape>();
			DesignInfo.ShapesFromByteArray(Convert.FromBase64String(data), shapes);
			return shapes.ConvertAll(s => s.modelBase.meshUID);
		}

		/// <summary>A shared design of a cube on the server (not on this device), its card opened from the gallery of all designs.</summary>
		static Game AtCard(string id, string owner, bool customisable = true, int cost = 0)
		{
			Game game = new Game();
			DataModelShape cube = new DataModelShape();
			cube.modelBase.meshUID = Cube;
			cube.modelBase.keyframes = new List<DataModel.DataKeyframe> { new DataModel.DataKeyframe { scaleX = 20, scaleY = 20, scaleZ = 20,
				colorPrimary = new DataModel.SerializableColor(200, 80, 40, 255), colorSecondary = new DataModel.SerializableColor(100, 100, 100, 255),
				colorOutline = new DataModel.SerializableColor(40, 40, 40, 255), colorGradient = new DataModel.SerializableColor(0, 0, 0, 255) } };
			game.Store.Designs.Add(new AppServer.Design
			{
				Id = id, OwnerId = game.Store.FindUser(owner).Id, Title = "Tower", Type = (int)EnuDesignType.Shaper, IsShared = true, IsCustomisable = customisable, Cost = cost,
				Data = Convert.ToBase64String(DesignInfo.ShapesToByteArray(new List<DataModelShape> { cube }))
			});
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			game.Click("User Settings/buttonMyDesigns");
			game.Click("ChangeGallery", use: "DesignManager/buttonGallery");
			Assert.True(game.RunUntil(() => game.Show().Contains("\"Tower\"")), game.Show());
			game.Click("wrapContent#1");
			Assert.True(game.RunUntil(() => DesignManager.Instance.selectedDesign?.globalUID == id));
			return game;
		}

		static string DataFile(Game game, string folder, string name) => Path.Combine(game.DataPath, "127", folder, name);

		// A module of the module selection opens a new design in that module's editor, with that module's panel.
		[Theory]
		[InlineData("Shaper", EnuDesignType.Shaper)]
		[InlineData("Blocker", EnuDesignType.Voxel)]
		[InlineData("Doodler", EnuDesignType.Doodler)]
		[InlineData("Character", EnuDesignType.Avatar)]
		[InlineData("Toy Designer", EnuDesignType.ToyDesigner)]
		[InlineData("Gears", EnuDesignType.Gears)]
		public void ANewDesignOpensInTheChosenModule(string module, EnuDesignType type)
		{
			using Game game = NewDesign(module);
			DesignInfo design = ShapeManager.Instance.GetDesign();
			Assert.Equal(type, design.designType);
			Assert.True(design.neverSaved);
			Assert.True(PopupManager.Instance.currentMenuPopup == null);
			Assert.True(ReferenceManagerSplash.Instance.editorShapesCamera.enabled);
			DesignManager dm = DesignManager.Instance;
			GameObject panel = type switch { EnuDesignType.Voxel => dm.UIPanelVoxel, EnuDesignType.Doodler => dm.UIPanelDoodler, EnuDesignType.Avatar => ReferenceManagerStart.Instance.UIPanelAvatar, _ => dm.UIPanel3D };
			Assert.True(game.RunUntil(() => panel.activeInHierarchy, 2));
		}

		// Your design, saved on the server only, opens with Edit: its data comes from GetDesignData, its mesh is downloaded.
		[Fact]
		public void EditOpensYourDesignFromTheServer()
		{
			using Game game = AtCard("tower-1", "demo");
			game.Click("SwitchToEditor", "Button (Edit)");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.shapes.Count == 1), game.Show());
			Assert.Equal("tower-1", ShapeManager.Instance.GetDesign().globalUID);
			Assert.Equal(Cube, ShapeManager.Instance.dataShapes[0].modelBase.meshUID);
			Assert.True(File.Exists(DataFile(game, "Meshes", Cube + ".msh")));
		}

		// Customising another user's design opens your copy; saving it records the original as its parent.
		[Fact]
		public void CustomisingAnotherUsersDesignSavesYourCopyWithItsParent()
		{
			using Game game = AtCard("tower-2", "maker");
			game.Click("SwitchToEditor", "Button (Customise)");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.shapes.Count == 1), game.Show());
			DesignInfo copy = ShapeManager.Instance.GetDesign();
			Assert.NotEqual("tower-2", copy.globalUID);
			Assert.Equal("tower-2", copy.parentUID);
			game.AddCube();
			game.Click("backButton");
			Assert.True(game.RunUntil(() => game.Store.FindDesign(copy.globalUID) != null));
			AppServer.Design saved = game.Store.FindDesign(copy.globalUID);
			Assert.Equal((game.Store.FindUser("demo").Id, "tower-2"), (saved.OwnerId, saved.ParentId));
			Assert.Equal(new List<string> { Cube, Cube }, Meshes(saved.Data));
			Assert.Single(Meshes(game.Store.FindDesign("tower-2").Data));
		}

		// The curator's offer on a customised design is taken: its stored price is spent, the unchanged copy is saved as yours and its shapes move.
		[Fact]
		public void TakingTheOfferOnACustomisedDesignSpendsItsPriceAndSavesYourCopy()
		{
			using Game game = AtCard("tower-2", "maker", cost: 5);
			game.Click("SwitchToEditor", "Button (Customise)");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.shapes.Count == 1), game.Show());
			string copy = ShapeManager.Instance.GetDesign().globalUID;
			game.Click("buyDesignButton");
			// The spend and the save are two requests of their own; either may land first.
			Assert.True(game.RunUntil(() => game.Store.FindDesign(copy) != null && game.Store.FindUser("demo").Tokens != 20));
			AppServer.Design saved = game.Store.FindDesign(copy);
			Assert.Equal((game.Store.FindUser("demo").Id, "tower-2", 15), (saved.OwnerId, saved.ParentId, game.Store.FindUser("demo").Tokens));
			Vector3 before = ShapeManager.Instance.shapes[0].transform.position;
			Player.Commands.Run("drag shape#1 100 0", TextWriter.Null);
			Assert.NotEqual(before, ShapeManager.Instance.shapes[0].transform.position);
		}

		// A design its author didn't make customisable is not opened; the card says so.
		[Fact]
		public void ADesignThatIsNotCustomisableIsNotOpened()
		{
			using Game game = AtCard("tower-3", "maker", customisable: false);
			game.Click("SelectedGalleryItem");
			Assert.True(game.RunUntil(() => game.Show().Contains("\"" + Text("PopupTitle58") + "\"")), game.Show());
			Assert.False(ShapeManager.Instance.isEditorEnabled);
		}

		// Autosave sends the design; leaving saves <uid>.psv with its snapshots and sends it again; Resume reopens the same shapes.
		// Only a user's first design gets the "first design" popup (maker owns seeded designs).
		[Theory]
		[InlineData("demo", true)]
		[InlineData("maker", false)]
		public void ADesignIsSavedAndReopensWithTheSameShapes(string user, bool first)
		{
			using Game game = NewDesign(user: user);
			game.AddCube();
			string id = ShapeManager.Instance.GetDesign().globalUID;
			Assert.True(game.RunUntil(() => game.Store.FindDesign(id)?.Data != null, 20), "no autosave");
			Assert.True(File.Exists(DataFile(game, "Designs", id + ".psv")));
			Assert.False(File.Exists(DataFile(game, "Designs", id + ".jpg")), "an autosave takes no snapshot");
			game.AddCube();
			Key(KeyCode.Escape);
			Key(KeyCode.Escape);
			Assert.True(game.RunUntil(() => !ShapeManager.Instance.isEditorEnabled && SelectedGalleryItem.Instance.gameObject.activeInHierarchy));
			Assert.True(game.RunUntil(() => Meshes(game.Store.FindDesign(id).Data).Count == 2));
			foreach (string file in new[] { ".psv", ".jpg", "_thumb.jpg" })
				Assert.True(File.Exists(DataFile(game, "Designs", id + file)), file);
			DesignInfo local = new DesignInfo();
			local.Deserialize(File.ReadAllBytes(DataFile(game, "Designs", id + ".psv")));
			Assert.Equal(new List<string> { Cube, Cube }, local.shapeList.ConvertAll(s => s.modelBase.meshUID));

			Assert.Equal(first, game.Show().Contains("\"" + Text("PopupTitle2") + "\""));
			if (first) game.Click("PopupInfo/buttonCenter");
			game.Click("SelectedGalleryItem");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.shapes.Count == 2));
			Assert.Equal(id, ShapeManager.Instance.GetDesign().globalUID);
			Assert.Equal(local.shapeList.ConvertAll(s => s.GetPosition(0)), ShapeManager.Instance.dataShapes.ConvertAll(s => s.GetPosition(0)));
		}

		// The Continue button resumes the design last open in the editor, once its card is closed.
		[Fact]
		public void ContinueReopensTheLastDesignWithNoCardSelected()
		{
			using Game game = NewDesign();
			game.AddCube();
			string id = ShapeManager.Instance.GetDesign().globalUID;
			Key(KeyCode.Escape);
			Key(KeyCode.Escape);
			Assert.True(game.RunUntil(() => !ShapeManager.Instance.isEditorEnabled));
			game.Click("HideDesignDetailsPanel");   // the design's card is closed
			game.Click("SwitchToEditor", "Button (Continue)");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.shapes.Count == 1), game.Show());
			Assert.Equal(id, ShapeManager.Instance.GetDesign().globalUID);
		}

		// An empty new design is dropped when left, not saved.
		[Fact]
		public void AnEmptyNewDesignIsNotSaved()
		{
			using Game game = NewDesign();
			string id = ShapeManager.Instance.GetDesign().globalUID;
			Key(KeyCode.Escape);
			Assert.True(game.RunUntil(() => !ShapeManager.Instance.isEditorEnabled));
			game.RunUntil(() => false, 1);
			Assert.Null(game.Store.FindDesign(id));
			Assert.Null(DesignManager.Instance.GetDesign(id));
			Assert.False(File.Exists(DataFile(game, "Designs", id + ".psv")));
		}

		// The back button leaves the editor (saving) for the design's card, then the gallery, then the module selection.
		[Fact]
		public void TheBackButtonLeavesTheEditor()
		{
			using Game game = NewDesign();
			game.AddCube();
			string id = ShapeManager.Instance.GetDesign().globalUID;
			game.Click("backButton");
			Assert.True(game.RunUntil(() => !ShapeManager.Instance.isEditorEnabled && game.Store.FindDesign(id) != null));
			Assert.True(SelectedGalleryItem.Instance.gameObject.activeInHierarchy);
			game.Click("PopupInfo/buttonCenter");
			game.Click("backButton");
			Assert.True(game.RunUntil(() => ReferenceManagerStart.Instance.homePageCamera.enabled && !SelectedGalleryItem.Instance.gameObject.activeInHierarchy));
			game.Click("backButton");
			Assert.True(game.RunUntil(() => game.Show().Contains("popup ModuleSelection")), game.Show());
		}

		// The shaper's undo and redo (the buttons and Ctrl+Z / Ctrl+Y); undo with nothing to undo changes nothing.
		[Fact]
		public void UndoAndRedoInTheShaper()
		{
			using Game game = NewDesign();
			game.Click("Undo");
			Assert.Empty(ShapeManager.Instance.shapes);
			game.AddCube();
			game.AddCube();
			game.Click("Undo");
			Assert.Single(ShapeManager.Instance.shapes);
			game.Click("Undo");
			Assert.Empty(ShapeManager.Instance.shapes);
			game.Click("Redo");
			Assert.Single(ShapeManager.Instance.shapes);
			EngineHost.PressKey(KeyCode.LeftControl);
			Key(KeyCode.Y);
			Assert.Equal(2, ShapeManager.Instance.shapes.Count);
			Key(KeyCode.Z);
			EngineHost.ReleaseKey(KeyCode.LeftControl);
			Assert.Single(ShapeManager.Instance.shapes);
			Assert.Equal(Cube, ShapeManager.Instance.dataShapes[0].modelBase.meshUID);
		}

		// The blocker's undo and redo of clearing the blocks of a saved design.
		[Fact]
		public void UndoAndRedoInTheBlocker()
		{
			using Game game = new Game();
			game.Launch();
			PicaVoxel.Volume volume = new GameObject("blocks").AddComponent<PicaVoxel.Volume>();
			volume.CreateNew(8, 8, 8);
			for (int x = 0; x < 3; x++) volume.SetVoxelAtArrayPosition(x, 0, 0, new PicaVoxel.Voxel { data = 1 });
			game.Store.Designs.Add(new AppServer.Design { Id = "wall-1", OwnerId = game.Store.FindUser("demo").Id, Title = "Wall", Type = (int)EnuDesignType.Voxel, Data = "",
				OtherData = "MEv1" + Convert.ToBase64String(volume.SaveForSerialize()) });
			Assert.True(game.LogIn("demo", "demo123"));
			Assert.True(game.RunUntil(() => DesignManager.Instance.GetDesign("wall-1") != null));
			game.Click("User Settings/buttonMyDesigns");
			Assert.True(game.RunUntil(() => game.Show().Contains("\"Wall\"")), game.Show());
			game.Click("wrapContent#1");
			game.Click("SwitchToEditor", "Button (Edit)");
			ModifyTerrain terrain = Singleton<World>.Instance.modifyTerrain;
			int Blocks() => terrain.voxelObject.GetCurrentFrame().Voxels.Count(v => v.Active);
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && Blocks() == 3), game.Show());
			game.Click("ClearAll");
			Assert.Equal(0, Blocks());
			game.Click("Undo");
			Assert.Equal(3, Blocks());
			game.Click("Redo");
			Assert.Equal(0, Blocks());
		}
		/// <summary>A cube design finished up to the finish screen, titled Robot.</summary>
		static Game Finished(int tokens = 20)
		{
			Game game = NewDesign(seed: g => g.Store.FindUser("demo").Tokens = tokens);
			game.AddCube();
			game.Click("ShapePanelManager/finishButton");
			Assert.True(game.RunUntil(() => CompleteStepsHandler.Instance.completeMasterPanel.activeInHierarchy));
			game.Type("polaroidTitleInput", "Robot");
			return game;
		}

		// Finishing takes a snapshot, names, describes and publishes the design, saves its image and posts it to the
		// activity feed for 2 tokens.
		[Fact]
		public void FinishingPublishesTheDesign()
		{
			using Game game = Finished();
			string id = ShapeManager.Instance.GetDesign().globalUID;
			game.Type("polaroidDescriptionInput", "A small robot");
			game.Click("saveImageButton");
			// The image goes to the device's pictures and the steps go on: after the post, the last step's button ends the screen.
			Assert.True(game.RunUntil(() => File.Exists(Path.Combine(game.DataPath, "DCIM", "CyneRa", "Robot.png"))));
			game.Click("broadcastButton");
			game.Type("broadcastInput", "Look at my robot");
			game.Click("broadcastTermsToggle");
			game.Click("sendButton");
			Assert.True(game.RunUntil(() => game.Store.Outbox.Any(m => m.Kind == "activity_feed") && game.Store.FindUser("demo").Tokens == 18));
			Assert.Equal(id + ": Look at my robot", game.Store.Outbox.Single(m => m.Kind == "activity_feed").Text);
			game.Click("PopupInfo/buttonCenter");
			game.Click("CompleteStepsHandler/finishButton");
			Assert.True(game.RunUntil(() => !ShapeManager.Instance.isEditorEnabled));
			AppServer.Design saved = game.Store.FindDesign(id);
			Assert.Equal(("Robot", "A small robot", true), (saved.Title, saved.Description, saved.IsShared));
			Assert.True(File.Exists(DataFile(game, "Designs", id + ".jpg")));
		}

		// The activity-feed post needs 2 tokens, a message and the terms ticked; otherwise it says which is missing.
		[Theory]
		[InlineData(1, "Look", true, "broadcastErrorTokens")]
		[InlineData(20, "", true, "descriptionError")]
		[InlineData(20, "Look", false, "broadcastErrorTerms")]
		public void APostToTheActivityFeedIsRefused(int tokens, string message, bool terms, string error)
		{
			using Game game = Finished(tokens);
			game.Click("broadcastButton");
			game.Type("broadcastInput", message);
			if (terms) game.Click("broadcastTermsToggle");
			game.Click("sendButton");
			CompleteStepsHandler steps = CompleteStepsHandler.Instance;
			Assert.Equal(new[] { error }, new[] { steps.broadcastErrorTokens, steps.descriptionError, steps.broadcastErrorTerms }.Where(e => e.activeSelf).Select(e => e.name));
			game.RunUntil(() => false, 0.5f);
			Assert.DoesNotContain(game.Store.Outbox, m => m.Kind == "activity_feed");
			Assert.Equal(tokens, game.Store.FindUser("demo").Tokens);
		}

		// Canvas settings: a background swatch (its custom colour kept in PlayerPrefs), the base size (clamped), zoom,
		// measurements on/off and imperial units.
		[Fact]
		public void CanvasSettings()
		{
			using Game game = NewDesign();
			DesignInfo design = ShapeManager.Instance.GetDesign();
			game.Click("backgroundColour2");
			Color swatch = ReferenceManagerStart.Instance.bgColorButtons[2].transform.Find("color").GetComponent<UISprite>().color;
			Assert.True(ColorUtility.TryParseHtmlString(design.bgColor, out Color bg));
			Assert.True(Mathf.Abs(bg.g - swatch.g) < 0.01f && Mathf.Abs(bg.b - swatch.b) < 0.01f, design.bgColor);
			game.Click("backgroundColour2");
			Assert.True(ReferenceManagerStart.Instance.backgroundCustomColorPanel.activeInHierarchy);
			game.Click("backgroundCustomColorPicker");
			Assert.Equal(design.bgColor, "#" + PlayerPrefs.GetString("BG_backgroundColour2"));

			game.Type("baseWidthInput", "200");
			Assert.Contains("baseWidthInput = \"150\"", game.Show());
			Assert.Contains("baseDepthInput = \"80\"", game.Show());
			Assert.Equal(1.1f / 32f * 150f, ReferenceManagerEditor.Instance.baseObject.transform.localScale.x, 3);

			Camera camera = ReferenceManagerSplash.Instance.editorShapesCamera;
			float fov = camera.fieldOfView;
			game.Click("ZoomIn");
			Assert.True(camera.fieldOfView < fov);
			game.Click("ZoomToNormal");
			Assert.Equal(fov, camera.fieldOfView);

			game.Click("ToggleDimensions");
			Assert.Equal((1, Text("EditorScreenMeasurementsOn")), (PlayerPrefs.GetInt("dimensionsEnabled"), ReferenceManagerStart.Instance.messageLabel.text));
			game.Click("ToggleDimensions");
			Assert.Equal((0, Text("EditorScreenMeasurementsOff")), (PlayerPrefs.GetInt("dimensionsEnabled"), ReferenceManagerStart.Instance.messageLabel.text));

			game.Click("ShowUserSettings");
			game.Click("measurementSystemToggle");
			Assert.True(game.RunUntil(() => PlayerPrefs.GetInt("imperialMeasurements") == 1 && DimensionsManager.Instance.usingImperialSystem));
			Assert.Contains("setMeasurementLabel: \"" + Text("ImperialLabel") + "\"", game.Show());
		}
	}
}
