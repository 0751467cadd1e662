/*
 * Drives the Shaper editor end to end through a Game instance. OpenShaper launches the game, logs
 * the demo account in and opens a design with the cube's drawer category showing. Each test then
 * feeds typed player command lines through Do and checks the shape list, meshes, transforms and
 * data model exposed by ShapeManager and the other singletons. The helpers keep no state of their
 * own: Shapes, Shape and Selected read ShapeManager.Instance again on every call, so each check
 * sees what the last command left behind. Waits go through RunUntil, and Assert.True fails the
 * test if RunUntil returns false.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The Shaper: a new Shaper design of demo's, edited with the player's clicks, keys and mouse.</summary>
	public class ShaperTests
	{
		/// <summary>
		/// Mesh UIDs of the first two drawer entries, checked against a shape's modelBase.meshUID
		/// to tell which entry was added; Pyramid is locked unless added to the user's
		/// UnlockedMeshes.
		/// </summary>
		const string Cube = "c0be0000-0000-4000-8000-000000000001", Pyramid = "9f2a0000-0000-4000-8000-000000000002";

		/// <summary>Logs demo in and opens a new Shaper design (or one of the module named); the drawer shows the seeded category of the cube.</summary>
		static Game OpenShaper(System.Action<Game> beforeLaunch = null, string module = null)
		{
			Game game = new Game();
			// Runs before Launch, so seeded store unlocks or PlayerPrefs are in place when the
			// game first reads them.
			beforeLaunch?.Invoke(game);
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			// With no module the Create button opens a new design; otherwise the module is clicked
			// by its label through the command runner.
			if (module == null) game.Click("SwitchToEditor", name: "Button (Create)");
			else Do("click \"" + module + "\"");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null));
			// Opens the drawer on its third category; OpenShaper returns only once the Cube is
			// listed there.
			Do("click categoryButton", "click ShapePanelManager/categoryButtonGrid#3");
			// game.Show() is the failure message, so a timeout prints the screen's text.
			Assert.True(game.RunUntil(() => game.Show().Contains("shape \"Cube\"")), game.Show());
			return game;
		}

		/// <summary>Player command lines, as typed.</summary>
		static void Do(params string[] lines)
		{
			// Each line goes through the player's command runner; what it writes is discarded.
			foreach (string line in lines) Player.Commands.Run(line, TextWriter.Null);
		}

		static GameObject AddCube(Game game)
		{
			// The count is taken before the click, so once the list has grown by one the new shape
			// is at index count; e.g. with one shape already, it waits for 2 and returns
			// Shapes[1].
			int count = Shapes.Length;
			Do("click shape3DInShapePanelGrid#1");
			Assert.True(game.RunUntil(() => Shapes.Length == count + 1));
			return Shapes[count].gameObject;
		}

		/// <summary>
		/// Rebuilt from ShapeManager's list on every read, in that list's order, so indexes follow
		/// layer order.
		/// </summary>
		static ViewShape[] Shapes => ShapeManager.Instance.shapes.Select(s => s.GetComponent<ViewShape>()).ToArray();

		/// <summary>
		/// One-based, like the shape#n commands: Shape(1) is Shapes[0].
		/// </summary>
		static ViewShape Shape(int n) => Shapes[n - 1];

		/// <summary>
		/// Local bounds of the shared mesh; the object's Transform is not applied.
		/// </summary>
		static Vector3 Size(ViewShape shape) => shape.GetComponent<MeshFilter>().sharedMesh.bounds.size;

		/// <summary>
		/// Inclusive on both sides: Near(-10, -10.04) passes, Near(-10, -10.06) fails.
		/// </summary>
		static void Near(float expected, float actual, float tolerance = 0.05f) => Assert.InRange(actual, expected - tolerance, expected + tolerance);

		static bool Selected(int n) => ShapeManager.Instance.selectedShapes.Contains(Shape(n).gameObject);

		[Fact]
		public void AddingACubeFromTheDrawerBuildsItsMeshStandingOnTheBase()
		{
			using Game game = OpenShaper();
			AddCube(game);
			ViewShape cube = Shape(1);
			Assert.Equal(Cube, cube.dataModelShape.modelBase.meshUID);
			Assert.Equal(new Vector3(20, 20, 20), Size(cube));
			// 36 triangle indices are 12 triangles, two per face of the box.
			Assert.Equal(36, cube.GetComponent<MeshFilter>().sharedMesh.triangles.Length);
			// Centre 10 units along -z, half of the 20-unit depth, so one face lies at z 0.
			Near(-10f, cube.transform.localPosition.z);
			Assert.True(Selected(1));
			Assert.Contains("shape #1 \"Cube\"", game.Show());
		}

		// A second cube, or the Pyramid (unlocked, its mesh not yet on the device: added once downloaded), stands on the first.
		[Theory]
		[InlineData(1)]
		[InlineData(2)]
		public void ACubeAddedOverAnotherIsStackedOnIt(int second)
		{
			using Game game = OpenShaper(g => g.Store.FindUser("demo").UnlockedMeshes.Add(Pyramid));
			AddCube(game);
			Do("click shape3DInShapePanelGrid#" + second);
			Assert.True(game.RunUntil(() => Shapes.Length == 2));
			Assert.Equal(second == 1 ? Cube : Pyramid, Shape(2).dataModelShape.modelBase.meshUID);
			// Stacked one cube depth further: the first's centre is at -10, so the second's is at
			// -30, whichever mesh it is.
			Near(-30f, Shape(2).transform.localPosition.z);
		}

		[Fact]
		public void InTheToyDesignerASecondShapeAttachesToTheFreePointOfTheFirst()
		{
			using Game game = OpenShaper(module: "Toy Designer");
			AddCube(game);
			Vector3 top = ShapeManager.Instance.selectedAttachmentPoint.transform.position; // the cube's one point, on its top
			AddCube(game);
			// The new shape takes the point's x and y exactly and differs only in z.
			Assert.Equal((top.x, top.y), (Shape(2).transform.position.x, Shape(2).transform.position.y));
			Assert.True(Shape(2).transform.position.z < Shape(1).transform.position.z); // on the first, which stays
			Assert.True(Selected(2));
			Assert.False(PlayerPrefs.HasKey("LastExceptionDate")); // no exception showing the points (the game's crash reports count them)
		}

		[Fact]
		public void ALockedShapeOpensTheShapeExplorerInsteadOfBeingAdded()
		{
			using Game game = OpenShaper();
			// Entry 2 is the Pyramid, locked here because no unlock is seeded.
			Do("click shape3DInShapePanelGrid#2");
			Assert.True(game.RunUntil(() => ShapeExplorer.Instance.rootObject.activeSelf));
			Assert.Empty(Shapes);
			Do("click ShapeExplorer/closeButton", "frames 2"); // from its card back to the packs, listed once
			// A second listing of the packs would leave more than 3 children.
			Assert.Equal(3, ShapeExplorer.Instance.packsGrid.transform.childCount);
		}

		// In the Shaper: ZoomIn narrows the view a step, Alt-drag zooms out or in, within the camera's range.
		[Fact]
		public void ZoomInIsAStepAndAltDragZoomsWithinTheCamerasRange()
		{
			using Game game = OpenShaper();
			// The editor's shape camera; its field of view is what the zoom commands change.
			Camera camera = ReferenceManagerSplash.Instance.editorShapesCamera;
			float start = camera.fieldOfView;
			Do("click ZoomIn");
			// One ZoomIn step narrows the field of view by 0.75 degrees, checked to within 0.01.
			Near(start - 0.75f, camera.fieldOfView, 0.01f);
			Do("press LeftAlt", "drag 100 300 0 -100", "release LeftAlt");  // down: out, no wider than at first
			Assert.Equal(start, camera.fieldOfView);
			Do("press LeftAlt", "drag 100 100 0 600", "release LeftAlt");   // far up: in, to the closest view
			Assert.Equal(20f, camera.fieldOfView);
		}

		[Fact]
		public void DraggingTheShapeAndItsHandlesMovesScalesRotatesAndShearsIt()
		{
			using Game game = OpenShaper();
			AddCube(game);
			ViewShape cube = Shape(1);
			Do("drag shape#1 100 0");
			// Only a range is fixed: a 100-pixel drag moves the shape between 20 and 30 units
			// right, not 100.
			Assert.InRange(cube.transform.localPosition.x, 20f, 30f);
			Near(0f, cube.transform.localPosition.y);
			Do("drag ScaleIcon 40 -40");
			// The handle drag takes x and y past 25 from 20, while the depth stays at 20.
			Assert.True(cube.currentScale.x > 25f && cube.currentScale.y > 25f, cube.currentScale.ToString());
			Near(20f, cube.currentScale.z);
			Do("drag RotateIcon 0 80");
			// Only a range is fixed: a turn about z of between 5 and 60 degrees.
			Assert.InRange(cube.transform.localEulerAngles.z, 5f, 60f);
			Do("drag ShearIcon -30 0");
			// Shear is held in the off-diagonal entry [0,1] of the shape's meshTransformMatrix,
			// not in its Transform.
			Assert.NotEqual(0f, cube.meshTransformMatrix[0, 1]);
			Assert.True(Selected(1));
		}

		[Fact]
		public void SeenFromTheSideTheShapeIsExtrudedRaisedAndTurnedIn3D()
		{
			using Game game = OpenShaper();
			AddCube(game);
			ViewShape cube = Shape(1);
			// A drag that names no handle turns the view to the side and switches to
			// ThirdDimension, where the 2D ScaleIcon is no longer shown.
			Do("drag 100 300 0 150");
			Assert.Equal(ShapeManager.EnuManipulationMode.ThirdDimension, ShapeManager.Instance.mode);
			Assert.DoesNotContain("ScaleIcon", game.Show());
			Do("drag ExtrudeIcon 0 -40");
			// Dragging the extrude handle down cuts the depth from 20 to between 5 and 18.
			Assert.InRange(cube.currentScale.z, 5f, 18f);
			float z = cube.transform.localPosition.z;
			Do("drag RaiseIcon 0 40");
			// Raising moves the shape more than 2 units along -z, the same direction in which
			// cubes stack.
			Assert.True(cube.transform.localPosition.z < z - 2f);
			Do("drag Rotate3DIcon 30 0");
			// localEulerAngles are kept in 0..360, so 300 to 359 is a small negative turn about y.
			Assert.InRange(cube.transform.localEulerAngles.y, 300f, 359f);
		}

		[Fact]
		public void ArrowKeysNudgeAndMenuButtonsFlipAndSnapTheSelection()
		{
			using Game game = OpenShaper();
			AddCube(game);
			ViewShape cube = Shape(1);
			Do("key LeftArrow", "key UpArrow");
			// The cast to Vector2 drops z, so only the nudged x and y are compared, and they must
			// be exactly (-1, 1).
			Assert.Equal(new Vector2(-1, 1), (Vector2)cube.transform.localPosition);
			// MenuIcon opens the menu whose Flip and Snapping icons set flags on the data model.
			Do("tap MenuIcon", "tap FlipIcon", "tap SnappingIcon");
			Assert.True(cube.dataModelShape.modelBase.isFlipped);
			Assert.True(cube.dataModelShape.modelBase.isSnapping);
			// Flip is a toggle: a second tap clears it again.
			Do("tap FlipIcon");
			Assert.False(cube.dataModelShape.modelBase.isFlipped);
		}

		[Fact]
		public void HoldingThePointerStillOnAShapeDeletesIt()
		{
			using Game game = OpenShaper();
			AddCube(game);
			// Holding the pointer still for 1.7 seconds between press and release deletes the
			// shape.
			Do("mouse shape#1", "press", "wait 1.7", "release");
			Assert.Empty(Shapes);
		}

		[Fact]
		public void LayersAreDuplicatedReorderedDeletedAndCleared()
		{
			using Game game = OpenShaper();
			AddCube(game);
			Do("drag shape#1 100 0");
			AddCube(game);
			GameObject first = Shape(1).gameObject, second = Shape(2).gameObject;
			// Duplicate appends the copy at the end of the list and selects it.
			Do("tap MenuIcon", "tap DuplicateIcon");
			Assert.Equal(3, Shapes.Length);
			GameObject copy = Shape(3).gameObject;
			Assert.True(Selected(3));
			Do("click MoveBottom");
			// The shapes list is in layer order: MoveBottom moves the copy to the front, and
			// MoveUp moves it one place later.
			Assert.Equal(new[] { copy, first, second }, ShapeManager.Instance.shapes);
			Do("click MoveUp");
			Assert.Equal(new[] { first, copy, second }, ShapeManager.Instance.shapes);
			// Delete removes the selected copy and leaves the two originals in their order.
			Do("key Delete");
			Assert.Equal(new[] { first, second }, ShapeManager.Instance.shapes);
			// ClearAll empties the design whatever is selected.
			Do("click ClearAll");
			Assert.Empty(Shapes);
		}

		[Fact]
		public void GroupedShapesAreSelectedAndMovedTogether()
		{
			using Game game = OpenShaper();
			AddCube(game);
			Do("drag shape#1 80 0");
			AddCube(game);
			// GroupIcon starts grouping, a tap adds shape #1 to the selected #2, endGroupButton
			// closes the group, and a tap at 100,100 clears the selection.
			Do("tap MenuIcon", "tap GroupIcon", "tap shape#1", "click endGroupButton", "tap 100 100");
			string group = Shape(1).dataModelShape.modelBase.groupUID;
			// An empty groupUID means ungrouped, so both shapes must share the same non-empty one.
			Assert.NotEqual("", group);
			Assert.Equal(group, Shape(2).dataModelShape.modelBase.groupUID);
			Assert.Empty(ShapeManager.Instance.selectedShapes);
			Do("tap shape#1");
			// Tapping one member selects the whole group.
			Assert.True(Selected(1) && Selected(2));
			float y1 = Shape(1).transform.localPosition.y, y2 = Shape(2).transform.localPosition.y;
			Do("drag shape#1 0 50");
			// One drag on shape #1 moves both shapes more than 5 units up.
			Assert.True(Shape(1).transform.localPosition.y > y1 + 5f && Shape(2).transform.localPosition.y > y2 + 5f);
		}

		/// <summary>Two overlapping cubes: the first 12 units right of the second, which is selected and gets the boolean.</summary>
		static void OverlappingCubes(Game game)
		{
			AddCube(game);
			Do("drag shape#1 120 0");
			AddCube(game);
			// MenuBooleanIcon opens the boolean choices; the icon tapped next decides the modifier
			// given to the selected second cube.
			Do("drag shape#2 70 0", "tap MenuIcon", "tap MenuBooleanIcon");
		}

		[Theory]
		[InlineData("SubtractIcon", DataModel.ModifierType.Subtract, 12.28f)] // the first cube less the overlap
		[InlineData("IntersectIcon", DataModel.ModifierType.Intersect, 7.72f)] // the overlap alone
		public void SubtractOrIntersectCutsTheOverlappedShapeWithTheSelectedOne(string icon, DataModel.ModifierType type, float width)
		{
			using Game game = OpenShaper();
			OverlappingCubes(game);
			Do("tap " + icon, "tap 100 100");
			// The overlapped first cube stays in the list but stops rendering once the boolean is
			// applied, and that is what the wait watches for.
			Assert.True(game.RunUntil(() => !Shape(1).GetComponent<Renderer>().enabled));
			Assert.Contains(type, Shape(2).dataModelShape.modelBase.modifiers);
			Mesh result = Shape(2).GetComponent<MeshFilter>().sharedMesh;
			// The result keeps 20 in y and z; only x is cut, to the expected width.
			Assert.True(Vector3.Distance(new Vector3(width, 20, 20), result.bounds.size) < 0.05f, result.bounds.size.ToString());
			// a closed solid: the volume its triangles enclose is the box's
			Vector3[] v = result.vertices;
			int[] t = result.triangles;
			// Signed volume: each triangle and the origin form a tetrahedron of volume
			// v0·(v1×v2)/6, and the sum over a closed, consistently wound mesh is the volume it
			// encloses.
			double volume = Enumerable.Range(0, t.Length / 3).Sum(i => Vector3.Dot(v[t[3 * i]], Vector3.Cross(v[t[3 * i + 1]], v[t[3 * i + 2]])) / 6.0);
			// Width × 20 × 20, rounded to whole units: 12.28 × 400 = 4912 for Subtract and 7.72 ×
			// 400 = 3088 for Intersect.
			Assert.Equal(width * 400, volume, 0);
		}

		[Fact]
		public void IntersectAndSubtractExcludeEachOtherAndOnlyOneShapeKeepsABoolean()
		{
			using Game game = OpenShaper();
			OverlappingCubes(game);
			Do("tap SubtractIcon", "tap IntersectIcon");
			// Tapping Intersect after Subtract replaces it instead of adding to it.
			Assert.Equal(new[] { DataModel.ModifierType.Intersect }, Shape(2).dataModelShape.modelBase.modifiers);
			Do("tap shape#1", "tap SubtractIcon");
			// Giving shape #1 a boolean takes it from #2, so only one shape holds one.
			Assert.Empty(Shape(2).dataModelShape.modelBase.modifiers);
			Assert.Equal(new[] { DataModel.ModifierType.Subtract }, Shape(1).dataModelShape.modelBase.modifiers);
		}

		[Fact]
		public void TheBendSliderCurvesTheShape()
		{
			using Game game = OpenShaper();
			AddCube(game);
			Do("tap MenuIcon", "tap BendIcon");
			Assert.True(ReferenceManagerStart.Instance.bendShapePanel.activeSelf);
			// 0.25 on the slider is stored as 90 in the bend's first parameter; the extra frames
			// let it apply.
			Do("slide bendAmountSlider 0.25", "frames 2");
			ViewShape cube = Shape(1);
			Assert.Contains(DataModel.ModifierType.Bend, cube.dataModelShape.modelBase.modifiers);
			Assert.Equal(90f, cube.GetModifierParams(DataModel.ModifierType.Bend)[0]);
			// The bend pulls the mesh's height below 19, down from the cube's 20.
			Assert.True(Size(cube).y < 19f, Size(cube).ToString());
		}

		[Fact]
		public void PaletteColourEyeDropperAndColourPickerColourTheSelection()
		{
			using Game game = OpenShaper();
			AddCube(game);
			Do("click Maker3DChangeColor use=paletteColour5");
			// The expected colour is read from palette button 5 itself rather than fixed in the
			// test.
			Color blue = ReferenceManagerStart.Instance.paletteButtons[5].GetComponent<Renderer>().material.color;
			Assert.Equal(blue, Shape(1).GetComponent<Renderer>().sharedMaterial.color);
			Do("click Undo"); // one colour change is one undo step (the hidden material sliders take its values silently)
			Assert.NotEqual(blue, Shape(1).GetComponent<Renderer>().sharedMaterial.color);
			// Redo puts the colour back before the cube is moved aside for a second one.
			Do("click Redo", "drag shape#1 100 0");
			AddCube(game);
			// Palette colour 2 goes on the new cube first; the eye dropper then copies shape #1's
			// colour onto the selected second cube.
			Do("click Maker3DChangeColor use=paletteColour2", "click EyeDropper", "tap shape#1");
			Assert.Equal(blue, Shape(2).GetComponent<Renderer>().sharedMaterial.color);
			// The dropper turns itself off after one pick.
			Assert.False(ColorPicker.isEyeDropperEnabled);
			// The same colour again opens the picker; a pick colours the shape and is kept for the palette button.
			Do("click Maker3DChangeColor use=paletteColour2");
			Assert.True(ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.activeSelf);
			Do("click ReferenceManagerStart/colorPicker");
			Color picked = ColorPicker.Instance.activeColor;
			Assert.NotEqual(blue, picked);
			Assert.Equal(picked, Shape(2).GetComponent<Renderer>().sharedMaterial.color);
			// The pick is stored under ShaperColour_ plus the button's name, as the int from
			// ColorToInt; the next test reads that key back on load.
			Assert.Equal(ColorPicker.ColorToInt(picked), PlayerPrefs.GetInt("ShaperColour_paletteColour2"));
		}

		[Fact]
		public void TheSavedPaletteIsLoadedWithTheEditor()
		{
			Color saved = new Color32(12, 34, 56, 255);
			using Game game = OpenShaper(_ => PlayerPrefs.SetInt("ShaperColour_paletteColour0", ColorPicker.ColorToInt(saved)));
			Assert.Equal(saved, ReferenceManagerStart.Instance.paletteButtons[0].GetComponent<Renderer>().material.color);
			// Button 2 had nothing saved and keeps its default colour, so only saved buttons are
			// changed.
			Assert.Equal(Color.yellow, ReferenceManagerStart.Instance.paletteButtons[2].GetComponent<Renderer>().material.color);
		}

		[Fact]
		public void TextIsAddedTypedAndGivenAFontFromTheStore()
		{
			using Game game = OpenShaper();
			Do("click textButton");
			Assert.True(game.RunUntil(() => Shapes.Length == 1));
			// The font store exists once the text shape does.
			Assert.NotNull(TTFTextFontStore.Instance);
			Assert.Contains("Serif", TextPanelState.Instance.fontPopupEx.items);
			Do("type inputField Hi there", "frames 2", "select fontPopupEx Serif");
			DataModel.DataModelShapeBase text = Shape(1).dataModelShape.modelBase;
			Assert.True(text.isText);
			Assert.Equal("Hi there", text.text);
			Assert.Equal("Serif", text.fontName);
			Assert.Contains("shape #1 \"Hi there\"", game.Show());
			// The text's mesh is over 100 wide, well beyond a 20-unit cube.
			Assert.True(Size(Shape(1)).x > 100f);
		}

		[Fact]
		public void ATextChangeIsUndoneAndRedoneWithItsMeshRebuilt()
		{
			using Game game = OpenShaper();
			Do("click textButton");
			Assert.True(game.RunUntil(() => Shapes.Length == 1));
			// Two edits, two frames apart, make two undo steps, so one Undo goes back to Hi.
			Do("type inputField Hi", "frames 2", "type inputField Bye", "frames 2", "click Undo");
			Assert.Equal("Hi", Shape(1).dataModelShape.modelBase.text);
			Assert.True(ShapeManager.Instance.redoButton.isEnabled); // the undo ran to its end
			Do("click Redo");
			Assert.Equal("Bye", Shape(1).dataModelShape.modelBase.text);
			// The Text3d mesh is named after its text, so the name shows it was rebuilt for Bye.
			Assert.Equal("Text3d Bye", ShapeManager.Instance.Text3d.GetComponent<MeshFilter>().mesh.name);
		}

		[Fact]
		public void TextTypedWhileTheFontsLoadMakesOneShape()
		{
			using Game game = OpenShaper();
			// Both edits come before the font store may exist; the last one must win, with no
			// second shape.
			Do("click textButton", "type inputField H", "type inputField Hi");
			Assert.True(game.RunUntil(() => TTFTextFontStore.Instance != null && Shapes.Length > 0));
			// The extra frames give any queued creation time to add a second shape, which
			// Assert.Single would catch.
			Do("frames 5");
			Assert.Equal("Hi", Assert.Single(Shapes).dataModelShape.modelBase.text);
		}

		[Fact]
		public void TextKeepsOnlyLatinCharactersAndFontsOfTheStore()
		{
			using Game game = OpenShaper();
			Do("click textButton");
			Assert.True(game.RunUntil(() => Shapes.Length == 1));
			Do("type inputField Café", "frames 2", "select fontPopupEx Gothic");
			DataModel.DataModelShapeBase text = Shape(1).dataModelShape.modelBase;
			// é is replaced by a space, so the text keeps its length: "Caf" plus a space.
			Assert.Equal("Caf ", text.text);
			Assert.Equal("Rounded", text.fontName); // the store's first font, as Gothic is not in it
		}

		[Fact]
		public void ADrawnShapeBecomesAMeshOfTheLibraryAndIsAdded()
		{
			using Game game = OpenShaper();
			// Three taps make a triangle outline; finishing it opens the capture panel.
			Do("click CreateOrEditMesh", "tap 600 300", "tap 680 300", "tap 640 380", "click FinishMeshCreation");
			Assert.True(game.RunUntil(() => ShapeCapture.Instance.rootPanel.activeSelf));
			Do("click captureButton");
			// Waits both for the shape and for a mesh named Shape in the server store.
			Assert.True(game.RunUntil(() => Shapes.Length == 1 && game.Store.Meshes.Any(m => m.Name == "Shape")));
			AppServer.Mesh mesh = game.Store.Meshes.Single(m => m.Name == "Shape");
			Assert.Equal(mesh.Id, Shape(1).dataModelShape.modelBase.meshUID);
			Assert.Equal(game.Store.FindUser("demo").Id, mesh.OwnerId);
			// The mesh keeps the three drawn points.
			Assert.Equal(3, Shape(1).dataModelMesh.points.Length);
			Assert.False(ShapeEditor.IsShapeEditorEnabled);
			// a new device lists it in demo's "_drawn" drawer
			using Game other = new Game(game.Store);
			other.Launch();
			Assert.True(other.LogIn("demo", "demo123"));
			other.Click("SwitchToEditor", name: "Button (Create)");
			Assert.True(other.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null));
			Do("click categoryButton", "click ShapePanelManager/categoryButtonGrid#1");
			// The newline after the name means the entry is named exactly Shape.
			Assert.True(other.RunUntil(() => other.Show().Contains("shape3DInShapePanelGrid: #1 shape \"Shape\"\n")), other.Show());
		}

		[Theory]
		[InlineData("tap 600 300", "tap 680 300")] // two points
		[InlineData("mouse 600 300", "press", "mouse 700 400", "mouse 700 300", "mouse 600 400", "release")] // a drawn bow tie
		public void AnOutlineOfTwoPointsOrCrossingItselfIsNotSaved(params string[] drawing)
		{
			using Game game = OpenShaper();
			// The bow tie is drawn freehand after drawButton; the two points are tapped after
			// CreateOrEditMesh.
			Do(drawing.Length > 2 ? "click ShapePanelManager/drawButton" : "click CreateOrEditMesh");
			Do(drawing);
			Do("click FinishMeshCreation", "wait 0.2");
			// The editor stays open, so the outline can still be changed.
			Assert.True(ShapeEditor.IsShapeEditorEnabled);
			// Only the crossing outline brings up the intersecting-lines popup; two points are
			// refused with no popup.
			Assert.Equal(drawing.Length > 2, game.Show().Contains("\"" + Text("PopupTitleIntersectingLines") + "\""));
			Assert.Empty(Shapes);
			Assert.DoesNotContain(game.Store.Meshes, m => m.Name == "Shape");
		}

		[Fact]
		public void CancellingTheShapeEditorDiscardsTheOutline()
		{
			using Game game = OpenShaper();
			Do("click CreateOrEditMesh", "tap 600 300", "tap 680 300", "tap 640 380", "click CancelMeshCreation");
			// Cancelling asks first; buttonLeft confirms the discard.
			Assert.Contains("\"" + Text("DialogTitle10") + "\"", game.Show());
			Do("click PopupYesNo/buttonLeft");
			Assert.False(ShapeEditor.IsShapeEditorEnabled);
			Assert.Empty(Shapes);
			Assert.DoesNotContain(game.Store.Meshes, m => m.Name == "Shape");
			Do("click CreateOrEditMesh");
			// Reopening the editor starts with no points, so the discarded three are gone.
			Assert.Equal(0, RuntimeEditor.Instance.GetPointCount());
		}
	}
}
