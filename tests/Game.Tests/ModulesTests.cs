/*
 * Drives the player's editors end to end through text commands and checks the engine and the
 * server store after each step. Each test builds a Game and logs demo in. It then opens a module
 * through Editor, OpenHero or DeckOrder, or seeds game.Store before launching so that login loads
 * the seeded design. Do sends command lines through the static Commands runner and fails on any
 * "error:" output, and RunUntil waits on engine state between steps. LeaveAndSave, Reopen and
 * Finish must follow an open editor: each closes or reopens it and waits for the store or editor
 * to settle before a test reads the saved Data or OtherData back with DesignInfo.
 */
using System;
using System.IO;
using System.Linq;
using DataModel;
using PicaVoxel;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The Blocker, Doodler, Character, Hero and Gears editors, driven by the player's commands.</summary>
	public class ModulesTests
	{
		// Where the editor's camera shows the middle of the blocks' floor.
		const string Floor = "600 228";

		/// <summary>Runs player command lines; a command the player refuses fails the test.</summary>
		static void Do(params string[] lines)
		{
			// Lines run in order, and a failing assertion stops the rest, so no later line runs
			// against the state a refused command left behind.
			foreach (string line in lines)
			{
				// A fresh writer for each line, so an "error:" from one command cannot fail a
				// later one.
				StringWriter output = new StringWriter();
				Commands.Run(line, output);
				Assert.DoesNotContain("error:", output.ToString());
			}
		}

		/// <summary>Logs demo in and opens a new design of the module the module selection names.</summary>
		static Game Editor(string module, EnuDesignType type)
		{
			// The blocker's selection is static and outlives a test's engine world.
			VoxelPersistance.BrushSourceBounds = null;
			VoxelPersistance.Brush = null;
			Game game = new Game();
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			Do("click " + module);
			// Waits for both the editor and a design of the asked type, since the editor may be on
			// before its design is set; the null-conditional keeps a missing design from throwing
			// while waiting. game.Show() is the failure message, so a timeout prints the screen.
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign()?.designType == type), game.Show());
			// A few more frames let the new editor settle before the first tap.
			Do("frames 10");
			// The caller owns the returned game and disposes it with using.
			return game;
		}

		/// <summary>Leaves the editor (the design is saved) and gives the server's copy of it.</summary>
		static AppServer.Design LeaveAndSave(Game game, string id)
		{
			// Two Escapes leave the editor; Do fails if either is refused.
			Do("key Escape", "key Escape");
			// Waits until the editor is off and the store holds a design with this id, the sign
			// that the save reached the server.
			Assert.True(game.RunUntil(() => !ShapeManager.Instance.isEditorEnabled && game.Store.Designs.Any(d => d.Id == id)), game.Show());
			Do("wait 1");
			// Single throws if the store holds no design, or more than one, with the id.
			return game.Store.Designs.Single(d => d.Id == id);
		}

		/// <summary>Opens the user's first design in the gallery again.</summary>
		static void Reopen(Game game, EnuDesignType type)
		{
			// An info popup, when shown, is closed first so the Escape and gallery clicks reach
			// the screens under it.
			if (game.Show().Contains("PopupInfo")) Do("click PopupInfo/buttonCenter");
			// The entry clicked is wrapContent#1, so a user with several designs reopens whichever
			// one the gallery lists first.
			Do("key Escape", "wait 1", "click wrapContent#1", "wait 1", "click SwitchToEditor name=\"Button (Edit)\"");
			// Same wait as Editor: the editor on and a design of the given type loaded.
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign()?.designType == type), game.Show());
			Do("frames 10");
		}

		/// <summary>Finishes the open design from its editor's finish button: titled on the finish screen, whose skip button (a first finish's) leaves for the gallery.</summary>
		static void Finish(Game game, string button, string id, string title)
		{
			Do("click " + button);
			// The finish screen is ready once its master panel is active in the hierarchy.
			Assert.True(game.RunUntil(() => CompleteStepsHandler.Instance.completeMasterPanel.activeInHierarchy), game.Show());
			Do("type polaroidTitleInput " + title, "click skipButton");
			// Reading the title back through FindDesign checks that the finished design reached
			// the store under its new title.
			Assert.True(game.RunUntil(() => !ShapeManager.Instance.isEditorEnabled && game.Store.FindDesign(id).Title == title), game.Show());
		}

		/// <summary>
		/// These properties are read afresh on each use, so they always show the current world's
		/// terrain and frame, also after a save and reopen.
		/// </summary>
		static ModifyTerrain Terrain => Singleton<World>.Instance.modifyTerrain;

		static Voxel[] Blocks => Terrain.voxelObject.GetCurrentFrame().Voxels;

		/// <summary>
		/// Counts active voxels only; inactive slots of the frame array are empty cells.
		/// </summary>
		static int BlockCount => Blocks.Count(v => v.Active);

		[Fact]
		public void BlocksArePlacedEditedAndSavedAsMEv1DataThatReadsBackTheSame()
		{
			using Game game = Editor("Blocker", EnuDesignType.Voxel);
			string id = ShapeManager.Instance.GetDesign().globalUID;
			// Slider 1 gives blocks of 5 a side, 125 cells each; tapping the same spot twice
			// places two.
			Do("slide ReferenceManagerStart/blockSizeSlider 1", "click selectableAdd", "tap " + Floor, "tap " + Floor);
			Assert.Equal(250, BlockCount);                              // two blocks of 5 a side, one against the other
			Do("click Maker3DChangeColor use=paletteColour2", "click selectablePaint", "tap " + Floor);
			// The colour the paint tool used, read back from the static selection.
			int painted = VoxelPersistance.SelectedColor;
			Assert.Contains(Blocks, v => v.data == painted);
			// Subtract removes some blocks but not all: the range below checks that at least one
			// is left and at least one was taken.
			Do("click selectableSubtract", "tap " + Floor);
			int kept = BlockCount;
			Assert.InRange(kept, 1, 249);
			Do("click selectableCamera", "tap " + Floor);
			Assert.Equal(kept, Terrain._selectedPoints.Count);          // the connected blocks
			// A copy of the selection before the move, to compare with afterwards.
			PicaVoxelPoint[] before = Terrain._selectedPoints.ToArray();
			Do("drag " + Floor + " 30 0");                              // moved along the floor
			Assert.Equal(kept, BlockCount);
			// The deepest z stays the same, so the drag keeps the selection on the floor; the
			// changed X + 100·Y minimum shows it moved within the floor's plane.
			Assert.Equal(before.Max(p => p.Z), Terrain._selectedPoints.Max(p => p.Z));
			Assert.NotEqual(before.Min(p => p.X + 100 * p.Y), Terrain._selectedPoints.Min(p => p.X + 100 * p.Y));
			// Duplicating doubles the count: the copy's blocks are added alongside the kept ones.
			Do("tap MenuIcon", "tap DuplicateIcon");
			Assert.Equal(2 * kept, BlockCount);
			Do("tap DeleteIcon");                                       // the copy, which is the selection
			Assert.Equal(kept, BlockCount);
			Do("click ClearAll");
			Assert.Equal(0, BlockCount);
			// Undo restores the blocks ClearAll removed.
			Do("click Undo");
			Assert.Equal(kept, BlockCount);
			// Clone keeps a copy of the data, since Blocks reads the live frame, which the reopen
			// replaces.
			Voxel[] made = (Voxel[])Blocks.Clone();

			AppServer.Design saved = LeaveAndSave(game, id);
			Assert.Equal((int)EnuDesignType.Voxel, saved.Type);
			// Blocker designs are saved in OtherData, beginning with the "MEv1" mark that sets
			// them apart from the older format read in AnOldBlockerDesignIsReadIntoTheVolume.
			Assert.StartsWith("MEv1", saved.OtherData);
			Reopen(game, EnuDesignType.Voxel);
			// Compares every slot's data in order, so the reopened volume matches cell for cell,
			// empty cells included.
			Assert.Equal(made.Select(v => v.data), Blocks.Select(v => v.data));
			Assert.Contains(kept + " blocks", game.Show());
		}

		[Fact]
		public void ASelectionIsRaisedAndExtrudedSeenSideOn()
		{
			using Game game = Editor("Blocker", EnuDesignType.Voxel);
			Do("slide ReferenceManagerStart/blockSizeSlider 1", "click selectableAdd", "tap " + Floor, "click selectableCamera", "tap " + Floor,
				"drag 100 300 0 150");                                      // the view turned side-on shows the 3D handles
			// The largest z of the selection; with z running downwards, that is its lowest layer.
			int bottom = Terrain._selectedPoints.Max(p => p.Z);
			Do("drag RaiseIcon 0 40");                                  // up: z runs downwards
			// Raising moves blocks without adding any, so the count stays at 125.
			Assert.Equal(125, BlockCount);
			Assert.True(Terrain._selectedPoints.Max(p => p.Z) < bottom);
			Do("drag ExtrudeIcon 0 40");                                // taller
			// Extruding adds blocks, so the count grows past 125.
			Assert.True(BlockCount > 125);
		}

		[Fact]
		public void ASelectionTurnedSideOnKeepsItsBlocks()
		{
			using Game game = Editor("Blocker", EnuDesignType.Voxel);
			Do("slide ReferenceManagerStart/blockSizeSlider 1", "click selectableAdd", "tap " + Floor, "tap " + Floor, "click selectableCamera", "tap " + Floor,
				"drag 100 300 0 150");                                      // side-on: the 3D handle turns it about the upright axis
			// The 250 selected points before turning: two blocks of 5 a side.
			PicaVoxelPoint[] before = Terrain._selectedPoints.ToArray();
			Do("drag Rotate3DIcon -45 50");                             // a quarter turn: its 5 by 5 side turns onto itself
			// SetEquals ignores order, so the turned points may be listed differently but must be
			// the same cells.
			Assert.True(Terrain._selectedPoints.SetEquals(before));
			Assert.Equal(250, BlockCount);
			Do("drag Rotate3DIcon 30 0", "drag Rotate3DIcon 30 0");    // a few degrees, twice
			// Small turns leave all 250 blocks in the volume and all of them selected.
			Assert.Equal((250, 250), (BlockCount, Terrain._selectedPoints.Count));
		}

		[Fact]
		public void ASmallSelectionMovesByADragOnItAndItsMenuIsTapped()
		{
			using Game game = Editor("Blocker", EnuDesignType.Voxel);
			// Slider 0.5 gives one block of 3 a side: 27 cells.
			Do("slide ReferenceManagerStart/blockSizeSlider 0.5", "click selectableAdd", "tap " + Floor, "click selectableCamera", "tap " + Floor);
			PicaVoxelPoint[] before = Terrain._selectedPoints.ToArray();
			Do("drag 594 210 30 0");                                    // on its blocks, off the handles drawn at its corners
			Assert.Equal(27, BlockCount);
			// The X + 100·Y minimum differs, so the selection moved.
			Assert.NotEqual(before.Min(p => p.X + 100 * p.Y), Terrain._selectedPoints.Min(p => p.X + 100 * p.Y));
			Do("tap MenuIcon", "tap DuplicateIcon");
			// The duplicate adds another 27.
			Assert.Equal(54, BlockCount);
		}

		/// <summary>
		/// Each case places one block n a side, so n³ cells: 1³ = 1, 3³ = 27, 5³ = 125.
		/// </summary>
		[Theory]
		[InlineData(0f, 1)]      // the slider's first step: blocks of 1
		[InlineData(0.5f, 27)]   // the middle: 3 a side
		[InlineData(1f, 125)]    // the last: 5 a side
		public void TheBlockSizeSliderSetsHowManyBlocksAClickPlaces(float slider, int blocks)
		{
			using Game game = Editor("Blocker", EnuDesignType.Voxel);
			// InvariantCulture keeps the decimal point a dot, so 0.5 is sent as "0.5" under any
			// culture.
			Do("slide ReferenceManagerStart/blockSizeSlider " + slider.ToString(System.Globalization.CultureInfo.InvariantCulture), "click selectableAdd", "tap " + Floor);
			Assert.Equal(blocks, BlockCount);
		}

		[Fact]
		public void TheLargeEditingAreaAndGridLinesSettingsShapeTheNextBlockerDesign()
		{
			using Game game = new Game();
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			// Both settings are switched before the Blocker opens, so they apply to the design it
			// creates.
			Do("click \"User Settings/blockerEditingAreaToggle\"", "click \"User Settings/blockerGridToggle\"", "click Blocker");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled));
			// With the large editing area on, the volume is 80 cells wide.
			Assert.Equal(80, Terrain.voxelObject.XSize);
			// Each palette colour is a tile of the colour texture; with lines on, its rim is grey.
			Texture2D colours = Singleton<World>.Instance.coloursTexture;
			// One rim pixel is expected grey, and the pixel beside it, one row up, carries palette
			// colour 1.
			Assert.Equal((Color32)Color.grey, (Color32)colours.GetPixel(4, 0));
			Assert.Equal(Volume.PaletteColors[1], (Color32)colours.GetPixel(5, 1));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void AnOldBlockerDesignIsReadIntoTheVolume(bool dense)
		{
			using Game game = new Game();
			// Before "MEv1": records of x, y, z (stored flipped against 79) and type; byte 3's top bits give the block size (index 2: size 2),
			// whose records are halved into a 40 volume. A payload of 576000 bytes is instead a dense grid of one type a cell, in x, z, y order.
			byte[] records = { 10, 4, 0, 2 | (2 << 5), 12, 4, 0, 3 };
			if (dense)
			{
				// The dense payload of exactly that length sets byte 3 to the same size bits and
				// puts types 2 and 3 at two cell offsets, so both cases expect the same volume.
				records = new byte[576000];
				records[3] = 2 << 5;
				records[10 * 4800 + 4] = 2;
				records[12 * 4800 + 4] = 3;
			}
			// Seeded before Launch so login finds the design among the user's own; OtherData holds
			// the base64 payload.
			game.Store.Designs.Add(new AppServer.Design { Id = "old-blocks", OwnerId = game.Store.FindUser("demo").Id, Title = "Old", Type = (int)EnuDesignType.Voxel,
				OtherData = Convert.ToBase64String(records) });
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			Assert.True(game.RunUntil(() => DesignManager.Instance.ownedDesigns.Any(d => d.globalUID == "old-blocks")));
			Do("click \"User Settings/buttonMyDesigns\"");
			Assert.True(game.RunUntil(() => game.Show().Contains("\"Old\"")), game.Show());
			Do("click wrapContent#1", "wait 1", "click SwitchToEditor name=\"Button (Edit)\"");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign()?.designType == EnuDesignType.Voxel), game.Show());
			// Size-2 records are halved into a 40 volume: x 10 → 5, x 12 → 6, y 4 → 2, and z 0
			// flipped against 79 gives 79, halved to 39.
			Assert.Equal(40, Terrain.voxelObject.XSize);
			Assert.Equal(2, BlockCount);
			Assert.Equal(3, Terrain.voxelObject.GetVoxelAtArrayPosition(new PicaVoxelPoint(5, 2, 39)).Value.data);   // type 2, one up: slot 0 is empty
			// Type 3 is likewise stored as 4.
			Assert.Equal(4, Terrain.voxelObject.GetVoxelAtArrayPosition(new PicaVoxelPoint(6, 2, 39)).Value.data);
		}

		[Fact]
		public void APictureBecomesBlocksWhoseHeightFollowsItsBrightness()
		{
			using Game game = Editor("Blocker", EnuDesignType.Voxel);
			// Left half black, right half white.
			Texture2D picture = new Texture2D(2, 1);
			picture.SetPixels(new[] { Color.black, Color.white });
			picture.Apply();
			// The picture is written under the game's data path, and the image command then reads
			// it.
			string file = Path.Combine(game.DataPath, "picture.png");
			File.WriteAllBytes(file, picture.EncodeToPNG());
			Do("click ShowImageFileBrowser", "image " + file, "wait 1");
			Assert.True(game.RunUntil(() => BlockCount > 0));

			Frame frame = Terrain.voxelObject.GetCurrentFrame();
			// Counts the active cells of one column; the index runs x first, then y, then z,
			// matching how the frame stores its voxels.
			int Height(int x, int y) => Enumerable.Range(0, frame.ZSize).Count(z => frame.Voxels[x + frame.XSize * (y + frame.YSize * z)].Active);
			Assert.Equal(1, Height(0, 0));     // black leaves one block
			Assert.Equal(11, Height(39, 0));   // white: 10 + 1
			Assert.All(Enumerable.Range(0, 40), x => Assert.InRange(Height(x, 19), 1, 11));   // 40 x 20 pixels, each a column
			// Row 20 lies past the 20 picture rows, so it holds no column.
			Assert.Equal(0, Height(0, 20));
		}

		[Fact]
		public void AWhitePictureGivesTheTallestRelief()
		{
			using Game game = Editor("Blocker", EnuDesignType.Voxel);
			Texture2D picture = new Texture2D(2, 2);
			// Four white pixels.
			picture.SetPixels(Enumerable.Repeat(Color.white, 4).ToArray());
			string file = Path.Combine(game.DataPath, "white.png");
			File.WriteAllBytes(file, picture.EncodeToPNG());
			Do("click ShowImageFileBrowser", "image " + file, "wait 1");
			Assert.Equal(40 * 40 * 11, BlockCount);                     // every column 10 + 1 high
		}

		[Fact]
		public void CapturedBlocksGoIntoTheDrawerAndAreInsertedFromIt()
		{
			using Game game = Editor("Blocker", EnuDesignType.Voxel);
			string id = ShapeManager.Instance.GetDesign().globalUID;
			Do("slide ReferenceManagerStart/blockSizeSlider 1", "click selectableAdd", "tap " + Floor, "click selectableCamera", "tap " + Floor,
				"tap MenuIcon", "tap CaptureIcon", "click captureButton", "wait 1");
			Assert.Contains("shape3DInVoxelGrid: #1 shape \"Capture\"", game.Show());
			Do("click shape3DInVoxelGrid#1", "wait 1");
			Assert.Equal(250, BlockCount);                              // a second block of 5, where there is room
			// Single asserts that the insert used exactly one mesh, the capture.
			string mesh = Singleton<World>.Instance.meshesUsed.Single();
			Assert.True(game.RunUntil(() => game.Store.FindMesh(mesh) != null));   // sent with AddMesh

			// The saved design lists that mesh in MeshesUsed.
			Assert.Equal(mesh, LeaveAndSave(game, id).MeshesUsed);

			// A second design: no first-design popup this time, so both Escapes reach the editor while it saves.
			Do("click PopupInfo/buttonCenter", "key Escape", "wait 1", "click backButton", "wait 1", "click Blocker");
			// Waits for a new design, one whose id differs from the first.
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign()?.globalUID != id), game.Show());
			Do("frames 10", "click shape3DInVoxelGrid#1", "wait 1");
			// The second design, built from the same capture, lists the same mesh.
			Assert.Equal(mesh, LeaveAndSave(game, ShapeManager.Instance.GetDesign().globalUID).MeshesUsed);

			using Game device = new Game(game.Store);                  // on a new device the capture is in the drawer, and again after another category
			device.Launch();
			// Login alone is not enough: the social data must finish loading before the drawer is
			// filled.
			Assert.True(device.LogIn("demo", "demo123") && device.RunUntil(() => !HandleSocialEvents.Instance.IsWaitingForData));
			Do("click Blocker");
			Assert.True(device.RunUntil(() => device.Show().Contains("shape3DInVoxelGrid: #1 shape \"Capture\"")), device.Show());
			// Switching to the second category and back refills the grid, which must still list
			// the capture.
			Do("click categoryButton", "click VoxelPanelManager/categoryButtonGrid#2", "wait 1", "click categoryButton", "click VoxelPanelManager/categoryButtonGrid#1", "wait 1");
			Assert.Contains("shape3DInVoxelGrid: #1 shape \"Capture\"", device.Show());
		}

		static PaintCurveMeshComponent Painter => Singleton<DoodlerIO>.Instance.painter;

		[Fact]
		public void DoodlesAreDrawnOnTheModelEditedAndSavedWithIt()
		{
			using Game game = Editor("Doodler", EnuDesignType.Doodler);
			string id = ShapeManager.Instance.GetDesign().globalUID;
			// A new doodle starts on the plaque model.
			Assert.Equal("plaque_icon", Painter.Doodle.scene);
			// Two strokes on the model, each making one curve.
			Do("drag 610 340 60 40", "drag 610 400 50 -30");
			Assert.Equal(2, Painter.Doodle.curves.Count);
			Do("click UndoDoodle");
			Assert.Single(Painter.Doodle.curves);
			Do("tap 640 360", "click DeleteDoodle");                    // picks the curve, deletes it
			Assert.Empty(Painter.Doodle.curves);
			// PopupYesNo's left button confirms the clear.
			Do("drag 610 340 60 40", "click ClearAll", "click PopupYesNo/buttonLeft");
			Assert.Empty(Painter.Doodle.curves);
			// Swapping the model also asks first; confirming clears the curves, and one new stroke
			// is drawn on the keyring.
			Do("click keyring_icon", "click PopupYesNo/buttonLeft", "drag 610 340 60 40");
			Assert.Contains("model \"keyring_icon\", 1 curves", game.Show());

			AppServer.Design saved = LeaveAndSave(game, id);
			DesignInfo read = new DesignInfo();
			// Doodles are saved in Data as base64 in the format DoodleFromByteArray reads.
			read.DoodleFromByteArray(Convert.FromBase64String(saved.Data));
			Assert.Equal("keyring_icon", read.doodleData.scene);
			Assert.Single(read.doodleData.curves);
			Reopen(game, EnuDesignType.Doodler);
			Assert.Contains("model \"keyring_icon\", 1 curves", game.Show());
			// A first finish: titled Keyring and left through the skip button.
			Finish(game, "doodlerFinishButton", id, "Keyring");
		}

		[Theory]
		[InlineData("keyring_icon")]   // swapping the model
		[InlineData("ClearAll")]       // clearing the curves
		public void ADoodleKeepsItsCurvesWhenTheQuestionIsAnsweredNo(string button)
		{
			using Game game = Editor("Doodler", EnuDesignType.Doodler);
			// One stroke, then the button's question answered with the right button, which keeps
			// the curves.
			Do("drag 610 340 60 40", "click " + button, "click PopupYesNo/buttonRight");
			Assert.Single(Painter.Doodle.curves);
			Assert.Equal("plaque_icon", Painter.Doodle.scene);
		}

		[Fact]
		public void AStrokeOffTheModelDrawsNothing()
		{
			using Game game = Editor("Doodler", EnuDesignType.Doodler);
			// A stroke near the screen's corner misses the model, so no curve is made.
			Do("drag 100 100 60 40");
			Assert.Empty(Painter.Doodle.curves);
		}

		[Fact]
		public void ACharacterIsBuiltSavedAsBoneDataAndReopensTheSame()
		{
			using Game game = Editor("Character", EnuDesignType.Avatar);
			string id = ShapeManager.Instance.GetDesign().globalUID;
			// The avatar is built after the editor opens, so the test waits for it before
			// clicking.
			Assert.True(game.RunUntil(() => Controller.Instance.GetAvatar() != null));
			Do("click ButtonFemale", "click ButtonPose");
			// Pose mode sets the controller's mode to "bones".
			Assert.Equal("bones", Controller.Instance.currentMode);
			Do("click ButtonSliders", "click legs");
			// The screen text confirms that the female figure and the legs sliders are shown.
			Assert.True(game.RunUntil(() => game.Show().Contains("female figure, sliders mode (legs)")), game.Show());

			AppServer.Design saved = LeaveAndSave(game, id);
			DesignInfo read = new DesignInfo();
			read.BoneInfoFromByteArray(Convert.FromBase64String(saved.Data));
			// One saved position for each bone name.
			Assert.Equal(Controller.BoneNames.Length, read.characterBoneData.bonePositions.Length);
			// The saved left upper leg x matches the female rest position to 3 decimal places, so
			// the female figure was saved.
			Assert.Equal(Controller.RestPositions(true)[Controller.BoneIndex("LeftUpLeg")].x, read.characterBoneData.bonePositions[Controller.BoneIndex("LeftUpLeg")].x, 3);
			Reopen(game, EnuDesignType.Avatar);
			// Reopening reloads the avatar; the test waits for loading to end before reading
			// isFemale.
			Assert.True(game.RunUntil(() => !Controller.Instance.loading));
			Assert.True(Controller.Instance.isFemale);
			Finish(game, "completeAvatarButton", id, "Anna");
		}

		[Fact]
		public void ALegsSliderLengthensTheFigureWhichIsSavedAndReopened()
		{
			using Game game = Editor("Character", EnuDesignType.Avatar);
			string id = ShapeManager.Instance.GetDesign().globalUID;
			Assert.True(game.RunUntil(() => Controller.Instance.GetAvatar() != null));
			Do("click legs");
			Assert.Equal(0.5f, Commands.Find("legsSliders/lengthSlider").GetComponent<UISlider>().value); // the legs as built
			Do("slide legsSliders/lengthSlider 0.8");
			Assert.Contains("sliders mode (legs), 113.2 mm tall", game.Show()); // legs 1.3 times as long, from 100 mm
			AppServer.Design saved = LeaveAndSave(game, id);
			DesignInfo read = new DesignInfo();
			read.BoneInfoFromByteArray(Convert.FromBase64String(saved.Data));
			// LeftLeg's y, -22 as built, scaled by 1.3 gives -28.6, compared to 3 places.
			Assert.Equal(-22f * 1.3f, read.characterBoneData.bonePositions[Controller.BoneIndex("LeftLeg")].y, 3);
			Reopen(game, EnuDesignType.Avatar);
			Assert.True(game.RunUntil(() => !Controller.Instance.loading));
			Do("click legs");
			// The same height shows after reopening, so the scaled bones were read back.
			Assert.Contains("sliders mode (legs), 113.2 mm tall", game.Show());
		}

		[Fact]
		public void ABoneTurnedWithItsPoseHandleIsSavedPosed()
		{
			using Game game = Editor("Character", EnuDesignType.Avatar);
			string id = ShapeManager.Instance.GetDesign().globalUID;
			Assert.True(game.RunUntil(() => Controller.Instance.GetAvatar() != null));
			// Tapping a bone's target selects that bone for posing.
			Do("click ButtonPose", "tap Head/BoneTarget");
			Assert.Equal("Head", Controller.Instance.characterPoser.CurrentBone.name);           // the head, not the chest before it
			Do("tap RightForeArm/BoneTarget");
			Assert.Equal("RightForeArm", Controller.Instance.characterPoser.CurrentBone.name);   // its own target, not the hand's under it
			Do("tap LeftHand/BoneTarget");
			Assert.Contains("controls: rotate_x at (", game.Show()); // its pose handles, as show lists them
			Do("drag rotate_x 0 40");
			Assert.Matches("bone \"LeftHand\" turned \\((?!0, 0, 0\\))", game.Show()); // turned, as show prints it
			AppServer.Design saved = LeaveAndSave(game, id);
			DesignInfo read = new DesignInfo();
			read.BoneInfoFromByteArray(Convert.FromBase64String(saved.Data));
			// Rotations are stored per bone, at the bone's index in Controller's list.
			SerializableVector3 hand = read.characterBoneData.boneRotations[Controller.BoneIndex("LeftHand")];
			Assert.True(hand.x != 0f && hand.y == 0f && hand.z == 0f, hand.x + " " + hand.y + " " + hand.z); // about its own x axis only
		}

		/// <summary>
		/// Read afresh on each use; this fails until the user's hero has loaded, which OpenHero
		/// waits for.
		/// </summary>
		static DataModelHero HeroData => DesignManager.Instance.GetUserHero().heroData;

		/// <summary>
		/// Maps each part's mesh id to its mesh name, in the order of the part list.
		/// </summary>
		static string[] HeroParts => HeroData.parts.Select(p => MeshManager.Instance.GetMeshData(p.meshUID).meshName).ToArray();

		/// <summary>Opens the logged-in user's hero in its editor.</summary>
		static void OpenHero(Game game)
		{
			// The hero loads after login, so the button is clicked only once it has.
			Assert.True(game.RunUntil(() => DesignManager.Instance.GetUserHero() != null));
			Do("click \"User Settings/buttonHero\"");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign()?.designType == EnuDesignType.Hero), game.Show());
		}

		[Fact]
		public void TheHeroGetsPartsAndColoursAndIsSavedWhenFinished()
		{
			using Game game = new Game();
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			OpenHero(game);
			// Hair's second grid entry is spiky; Preset (1) picks hair colour 1.
			Do("click Hair", "click partGrid#2", "wait 1", "click \"Preset (1)\"");
			Assert.Equal(new[] { "spiky" }, HeroParts);
			// The saved hair colour is converted back to a Color to compare with the editor's
			// palette entry.
			Assert.Equal(HeroEditor.Instance.hairColours[1], (Color)DataModelShape.SerializableColorToColor32(HeroData.hairColor));
			Do("click Costume", "click partGrid#2", "wait 1", "click Skin", "click \"Skin (dark)\"");
			// The cape follows the hair: the parts keep the order in which they were put on.
			Assert.Equal(new[] { "spiky", "cape" }, HeroParts);
			// Finish saves and leaves the editor; two seconds let both settle before the store is
			// read.
			Do("click finishButton", "wait 2");
			Assert.False(ShapeManager.Instance.isEditorEnabled);

			// Single: the user has exactly one hero design in the store.
			AppServer.Design saved = game.Store.Designs.Single(d => d.Type == (int)EnuDesignType.Hero);
			DesignInfo read = new DesignInfo();
			read.HeroDataFromByteArray(Convert.FromBase64String(saved.Data));
			Assert.Equal(2, read.heroData.parts.Count);
			Assert.Equal(140, read.heroData.skinColor.r);   // the dark skin
		}

		[Fact]
		public void ALockedPartIsNotPutOnAndResetTakesThePartsOff()
		{
			using Game game = new Game();
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			OpenHero(game);
			Do("click resetButton", "wait 1");   // a new hero, with no part list yet: the reset is still kept for undo
			Assert.True(ShapeManager.Instance.undoButton.isEnabled);
			Do("click Head", "click partGrid#2", "wait 1");   // the crown: 5 tokens, not bought
			// A locked part leaves the list unchanged: null if it was never set, or empty after
			// the reset.
			Assert.True(HeroData.parts == null || HeroData.parts.Count == 0);
			Do("click Hair", "click partGrid#2", "wait 1", "click resetButton", "wait 1");
			// After a part has gone on, reset empties the list rather than setting it to null.
			Assert.Empty(HeroData.parts);
		}

		[Fact]
		public void ASavedHeroIsShownAtLogin()
		{
			using Game game = new Game();
			// Spiky hair, the cape (the costume: a texture on the body) and wings on the back, put on while the cape loads.
			const string wings = "4e20000a-0000-4000-8000-000000000005";
			// The wings mesh is added to the store as a public hero-back mesh.
			game.Store.Meshes.Add(new AppServer.Mesh { Id = wings, Name = "wings", Type = (int)MeshType.HeroBack, IsPublic = true, Category = "_hero" });
			DesignInfo hero = new DesignInfo { designType = EnuDesignType.Hero, heroData = new DataModelHero() };
			hero.heroData.parts = new[] { "4e20000a-0000-4000-8000-000000000001", "4e20000a-0000-4000-8000-000000000003", wings }
				.Select(id => new DataHeroPartSetup { meshUID = id }).ToList();
			// The hero is seeded before Launch, its part list in Data as HeroDataToByteArray
			// writes it.
			game.Store.Designs.Add(new AppServer.Design { Id = "hero-1", OwnerId = game.Store.FindUser("demo").Id, Type = (int)EnuDesignType.Hero,
				Data = Convert.ToBase64String(hero.HeroDataToByteArray()) });
			game.Launch();
			// Registered after Launch and before login, so loading the wings finds an object under
			// "back/wings"; that object is the spiky hair's model.
			EngineHost.RegisterResource("back/wings", Resources.Load<GameObject>("hair/spiky"));
			Assert.True(game.LogIn("demo", "demo123"));
			// displayedParts[0] is the hair slot.
			Assert.True(game.RunUntil(() => HeroEditor.Instance.displayedParts[0] != null), game.Show());
			Assert.Equal("spiky", HeroEditor.Instance.displayedParts[0].name);
			// The back slot's index is its MeshType's distance from HeroHair.
			Assert.True(game.RunUntil(() => HeroEditor.Instance.displayedParts[MeshType.HeroBack - MeshType.HeroHair] != null), game.Show());
		}

		static ViewShape[] Gears => ShapeManager.Instance.shapes.Select(g => g.GetComponent<ViewShape>()).ToArray();

		[Fact]
		public void TheGearMachineTurnsAndAGearsTeethAreSetAndSaved()
		{
			using Game game = Editor("Gears", EnuDesignType.Gears);
			string id = ShapeManager.Instance.GetDesign().globalUID;
			ViewShape first = Assert.Single(Gears);                    // a new machine has its powered gear
			Assert.True(first.dataModelShape.modelBase.hasPower);
			// After running for half a second, the powered gear has turned.
			Do("click ButtonStart", "wait 0.5");
			Assert.NotEqual(0f, first.transform.localEulerAngles.z);
			Do("click ButtonStop");
			// The angle at the stop must not change over the next 0.3 seconds.
			float stopped = first.transform.localEulerAngles.z;
			Do("wait 0.3");
			Assert.Equal(stopped, first.transform.localEulerAngles.z);

			Do("click shape3DInGearsGrid#2", "wait 1", "tap ShearIcon");   // the custom gear, its settings
			ViewShape second = Gears[1];
			// The vertex count before the change, to show that the mesh was rebuilt.
			int vertices = second.GetComponent<MeshFilter>().sharedMesh.vertexCount;
			Do("slide \"Slider (Count)\" 1");
			Assert.Equal(40, second.dataModelShape.modelBase.toothCount);
			Assert.True(second.GetComponent<MeshFilter>().sharedMesh.vertexCount > vertices);   // the teeth are rebuilt

			var read = new System.Collections.Generic.List<DataModelShape>();
			// Gears are saved in Data as a shape list, which is read here into the read list.
			DesignInfo.ShapesFromByteArray(Convert.FromBase64String(LeaveAndSave(game, id).Data), read);
			// Only the first gear is powered.
			Assert.Equal(new[] { true, false }, read.Select(s => s.modelBase.hasPower));
			Assert.Equal(40, read[1].modelBase.toothCount);
			Reopen(game, EnuDesignType.Gears);
			// The reopened machine shows both gears with their saved teeth.
			Assert.Contains("gears: 10 teeth (powered), 40 teeth", game.Show());
		}

		/// <summary>
		/// Slider 0 to 1 gives 6 to 40 teeth; 0.5 gives 23, which is 6 + (40 − 6) / 2.
		/// </summary>
		[Theory]
		[InlineData(0f, 6)]
		[InlineData(0.5f, 23)]
		[InlineData(1f, 40)]
		public void TheTeethSliderRunsFromTheFewestToTheMostTeeth(float slider, int teeth)
		{
			using Game game = Editor("Gears", EnuDesignType.Gears);
			Do("click shape3DInGearsGrid#2", "wait 1", "tap ShearIcon", "slide \"Slider (Count)\" " + slider.ToString(System.Globalization.CultureInfo.InvariantCulture));
			Assert.Equal(teeth, Gears[1].dataModelShape.modelBase.toothCount);
			// The settings label shows the same count as text.
			Assert.Equal(teeth.ToString(), GameObject.Find("value_label").GetComponent<UILabel>().text);
		}

		/// <summary>demo in the deck variant (APPLICATION=Pictodeck, as the player reads it) in a new deck design, its order options open.</summary>
		static Game DeckOrder()
		{
			Game game = new Game();
			// The variable is read at Launch; the finally clears it so later tests start without
			// it, even if Launch throws.
			Environment.SetEnvironmentVariable("APPLICATION", "Pictodeck");
			try { game.Launch(); }
			finally { Environment.SetEnvironmentVariable("APPLICATION", null); }
			Assert.True(game.LogIn("demo", "demo123"));
			Do("click Shaper");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null), game.Show());
			// Buy opens the order options, which the deck tests read.
			Do("frames 10", "click \"Button (Buy)\"", "frames 2");
			return game;
		}

		/// <summary>
		/// A price from the store's buy options; throws if the list or item is missing.
		/// </summary>
		static int Price(Game game, string list, string item) => game.Store.BuyOptions[list][item];

		[Fact]
		public void ADeckOrderIsPricedFromTheServersWidthShippingTrucksAndWheels()
		{
			using Game game = DeckOrder();
			Assert.Contains("shape #1 \"Rectangle\"", game.Show());       // a new deck design starts with its deck
			// The shipment choices are the server's shipment price keys, in their order.
			Assert.Equal(game.Store.BuyOptions["shipmentPrices"].Keys, BuyOptions.Instance.listShipment.items);
			Do("select listWidths \"8.25 in\"", "select listShipment Europe", "click completeDeck");
			// A complete deck costs the deck width plus shipping plus standard trucks plus
			// standard wheels.
			int sum = Price(game, "deckPrices", "8.25 in") + Price(game, "shipmentPrices", "Europe") + Price(game, "truckPrices", "standard") + Price(game, "wheelPrices", "standard");
			Assert.Equal("$" + sum, BuyOptions.Instance.totalPrice.text);
		}

		[Fact]
		public void ABasicDeckHasNoTrucksOrWheelsAndACompleteOneHasStandardOnes()
		{
			using Game game = DeckOrder();
			// Choosing pro wheels and then a basic deck sets both trucks and wheels to none.
			Do("select listWidths \"7.75 in\"", "click completeDeck", "select listWheels pro", "click basicDeck");
			Assert.False(BuyOptions.Instance.additionalOptions.activeSelf);
			Assert.Equal(new object[] { "none", "none" }, new[] { BuyOptions.Instance.currentTrucks["name"], BuyOptions.Instance.currentWheels["name"] });
			// The basic total adds the none prices of trucks and wheels to the deck's price.
			Assert.Equal("$" + (Price(game, "deckPrices", "7.75 in") + Price(game, "truckPrices", "none") + Price(game, "wheelPrices", "none")), BuyOptions.Instance.totalPrice.text);
			Do("click completeDeck");
			// Switching back to complete brings standard wheels, not the pro ones chosen before.
			Assert.Equal(new object[] { "standard", "standard" }, new[] { BuyOptions.Instance.currentTrucks["name"], BuyOptions.Instance.currentWheels["name"] });
		}

		[Fact]
		public void TheDeckWheelsColourButtonShowsAndHidesItsPicker()
		{
			using Game game = DeckOrder();
			// Closing the order options first lets the click reach the colour button.
			Do("click \"BuyOptions/Button (Close)\"", "click wheelsColorButton");
			Assert.True(ShapeManager.Instance.wheelsColorPicker.gameObject.activeSelf);
			Do("click wheelsColorButton");
			// A second click hides the picker.
			Assert.False(ShapeManager.Instance.wheelsColorPicker.gameObject.activeSelf);
		}
	}
}
