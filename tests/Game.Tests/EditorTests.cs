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
		static Game NewDesign(string module = "Shaper", Action<Game> seed = null)
		{
			Game game = new Game();
			seed?.Invoke(game);
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			Assert.True(game.RunUntil(() => PopupManager.Instance.currentMenuPopup != null));
			game.Click(module);
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null), game.Show());
			return game;
		}

		/// <summary>Adds a cube from the shaper's drawer.</summary>
		static void AddCube(Game game)
		{
			int shapes = ShapeManager.Instance.shapes.Count;
			game.Click("categoryButton");
			game.Click("ShapePanelManager/categoryButtonGrid#3");
			Assert.True(game.RunUntil(() => game.Show().Contains("shape \"Cube\"")), game.Show());
			game.Click("shape3DInShapePanelGrid#1");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.shapes.Count == shapes + 1));
		}

		static List<string> Meshes(string data)
		{
			List<DataModelShape> shapes = new List<DataModelShape>();
			DesignInfo.ShapesFromByteArray(Convert.FromBase64String(data), shapes);
			return shapes.ConvertAll(s => s.modelBase.meshUID);
		}

		/// <summary>A design of a cube on the server (not on this device).</summary>
		static AppServer.Design CubeDesign(Game game, string id, string owner, bool customisable = true)
		{
			DataModelShape cube = new DataModelShape();
			cube.modelBase.meshUID = Cube;
			cube.modelBase.keyframes = new List<DataModel.DataKeyframe> { new DataModel.DataKeyframe { scaleX = 20, scaleY = 20, scaleZ = 20,
				colorPrimary = new DataModel.SerializableColor(200, 80, 40, 255), colorSecondary = new DataModel.SerializableColor(100, 100, 100, 255),
				colorOutline = new DataModel.SerializableColor(40, 40, 40, 255), colorGradient = new DataModel.SerializableColor(0, 0, 0, 255) } };
			AppServer.Design d = new AppServer.Design
			{
				Id = id, OwnerId = game.Store.FindUser(owner).Id, Title = "Tower", Type = (int)EnuDesignType.Shaper, IsShared = true, IsCustomisable = customisable,
				Data = Convert.ToBase64String(DesignInfo.ShapesToByteArray(new List<DataModelShape> { cube }))
			};
			game.Store.Designs.Add(d);
			return d;
		}

		static string File(Game game, string folder, string name) => Path.Combine(game.DataPath, "127", folder, name);

		// Job 25: a module of the module selection opens a new design in that module's editor, with that module's panel.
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

		// Job 26: your design, saved on the server only, opens with Edit: its data comes from GetDesignData, its mesh is downloaded.
		[Fact]
		public void EditOpensYourDesignFromTheServer()
		{
			using Game game = new Game();
			CubeDesign(game, "tower-1", "demo");
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			Assert.True(game.RunUntil(() => DesignManager.Instance.GetDesign("tower-1") != null));
			game.Click("UserSettings/buttonMyDesigns");
			Assert.True(game.RunUntil(() => game.Show().Contains("\"Tower\"")), game.Show());
			game.Click("wrapContent#1");
			Assert.True(game.RunUntil(() => DesignManager.Instance.selectedDesign?.globalUID == "tower-1"));
			game.Click("SwitchToEditor", "Button (Edit)");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.shapes.Count == 1), game.Show());
			Assert.Equal("tower-1", ShapeManager.Instance.GetDesign().globalUID);
			Assert.Equal(Cube, ShapeManager.Instance.dataShapes[0].modelBase.meshUID);
			Assert.True(System.IO.File.Exists(File(game, "Meshes", Cube + ".msh")));
		}
		// Job 26: customising another user's design opens your copy; saving it records the original as its parent.
		[Fact]
		public void CustomisingAnotherUsersDesignSavesYourCopyWithItsParent()
		{
			using Game game = new Game();
			CubeDesign(game, "tower-2", "maker");
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			game.Click("UserSettings/buttonMyDesigns");
			game.Click("ChangeGallery", use: "DesignManager/buttonGallery");
			Assert.True(game.RunUntil(() => game.Show().Contains("\"Tower\"")), game.Show());
			game.Click("wrapContent#1");
			Assert.True(game.RunUntil(() => DesignManager.Instance.selectedDesign?.globalUID == "tower-2"));
			game.Click("SwitchToEditor", "Button (Customise)");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.shapes.Count == 1), game.Show());
			DesignInfo copy = ShapeManager.Instance.GetDesign();
			Assert.NotEqual("tower-2", copy.globalUID);
			Assert.Equal("tower-2", copy.parentUID);
			AddCube(game);
			game.Click("backButton");
			Assert.True(game.RunUntil(() => game.Store.FindDesign(copy.globalUID) != null));
			AppServer.Design saved = game.Store.FindDesign(copy.globalUID);
			Assert.Equal((game.Store.FindUser("demo").Id, "tower-2"), (saved.OwnerId, saved.ParentId));
			Assert.Equal(new List<string> { Cube, Cube }, Meshes(saved.Data));
			Assert.Single(Meshes(game.Store.FindDesign("tower-2").Data));
		}
	}
}
