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
			DataModelShape cube = DataModelShape.CreateShape(Cube, "", Vector3.zero, Vector3.one * 20);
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
	}
}
