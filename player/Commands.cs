// The player's commands: clicks, typing, keys, frames, and `show` (what the screen would show).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Player
{
	public static class Commands
	{
		public const string Help =
			"click <ClickType> [name=<button>] [use=<object>] | click <object> | type <input> <text> | select <popup list> <item> | slide <slider> <0-1>\n" +
			"touch <3D object> [camera] | file <path> | scan <QR code text or picture file> | scroll <scroll view> | image <file> | key <KeyCode> | frames <n> | wait <seconds> | show | help | quit   (objects by name or parent/child path; quote names with spaces)\n" +
			"mouse <x> <y>|<object> | press [<KeyCode>] | release [<KeyCode>] | tap <x> <y>|<object> | drag <x> <y>|<object> <dx> <dy>   (screen pixels; an object, or shape#n as show lists it, is at its point on the editor's canvas)";

		/// <summary>Runs one command line; false when the player should stop.</summary>
		public static bool Run(string line, TextWriter output)
		{
			List<string> words = Split(line);
			if (words.Count == 0 || words[0].StartsWith("#")) return true;
			string rest = words.Count > 1 ? string.Join(" ", words.Skip(1)) : "";
			try
			{
				switch (words[0].ToLowerInvariant())
				{
					case "quit":
						return false;
					case "show":
						Show(output);
						return true;
					case "help":
						output.WriteLine(Help);
						return true;
					case "frames":
						EngineHost.RunFrames(int.Parse(rest, CultureInfo.InvariantCulture));
						return true;
					case "wait":
						EngineHost.RunSeconds(float.Parse(rest, CultureInfo.InvariantCulture));
						return true;
					case "touch":
						Touch(Need(words, 1), words.ElementAtOrDefault(2));
						return true;
					case "key":
						EngineHost.TapKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
						EngineHost.RunFrames(2);
						return true;
					case "mouse":
						EngineHost.MoveMouse(Point(words, out _));
						EngineHost.RunFrames(2);
						return true;
					case "press":
					case "release":
						KeyCode held = words.Count > 1 ? (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true) : KeyCode.Mouse0;
						if (words[0] == "press") EngineHost.PressKey(held);
						else EngineHost.ReleaseKey(held);
						EngineHost.RunFrames(2);
						return true;
					case "tap":
					case "drag":
						Drag(Point(words, out int next), words[0] == "tap" ? Vector2.zero : new Vector2(Number(words, next), Number(words, next + 1)));
						return true;
					case "click":
						List<string> args = words.Skip(1).ToList();
						string name = Option(args, "name"), use = Option(args, "use");
						Click(Need(args, 0), name, use);
						break;
					case "type":
						Type(Need(words, 1), string.Join(" ", words.Skip(2)));
						break;
					case "scroll": // drags a scroll view to its end (a recycled list shows its next row)
						(Find(rest)?.GetComponent<UIScrollView>() ?? throw new ArgumentException("no scroll view " + rest)).ScrollToEnd();
						break;
					case "image": // the device's image picker answers with this file (as its activity does, by message)
						MakerAssets.Instance.ReceiveImagePath(Path.GetFullPath(rest));
						break;
					case "slide":
						Slide(Need(words, 1), Number(words, 2));
						break;
					case "file": // the host's file picker: answers the open window, else the next one opened
						if (UniFileBrowser.use.IsPicking) UniFileBrowser.use.CompletePick(rest);
						else UniFileBrowser.NextPath = rest;
						break;
					case "select":
						Select(Need(words, 1), string.Join(" ", words.Skip(2)));
						break;
					case "scan":
						Scan(rest);
						break;
					default:
						output.WriteLine("unknown command; " + Help);
						return true;
				}
				EngineHost.Frame();
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidOperationException)
			{
				output.WriteLine("error: " + e.Message);
			}
			return true;
		}

		/// <summary>Clicks the button of a click type (found, or made the way a scene would hold it), or else the named object.</summary>
		public static GameObject Click(string target, string name = null, string use = null)
		{
			if (!Enum.TryParse(target, out EventManager.enuClickType type) || char.IsDigit(target[0]))
			{
				GameObject go = Find(target) ?? throw new ArgumentException("no object " + target);
				Tap(go);
				return go;
			}
			GameObject used = use == null ? null : Find(use) ?? Resources.Load(use) as GameObject ?? throw new ArgumentException("no object or prefab " + use);
			GameObject button = EngineHost.AllObjects.Where(g => g.activeInHierarchy && (name == null || g.name == name))
				.FirstOrDefault(g => g.GetComponents<EventManager>().Any(e => e.clicktype == type && (used == null || e.objectToUse == used)));
			if (button == null)
			{
				button = new GameObject(name ?? type.ToString());
				EventManager em = button.AddComponent<EventManager>();
				em.clicktype = type;
				em.objectToUse = used;
			}
			Tap(button);
			return button;
		}

		/// <summary>The mouse pressed at from, moved by delta in steps, released; then a third of a second runs (a second press sooner is a double click).</summary>
		public static void Drag(Vector2 from, Vector2 delta)
		{
			EngineHost.MoveMouse(from);
			EngineHost.Frame();
			// What NGUI's camera on the canvas hits under the pointer becomes its hovered object and last hit.
			if (Physics.Raycast(ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(from), out RaycastHit hit))
				UICamera.Notify(hit.collider.gameObject, "OnHover", true);
			EngineHost.PressMouse();
			EngineHost.RunFrames(2);
			int steps = delta == Vector2.zero ? 0 : 10;
			for (int i = 1; i <= steps; i++)
			{
				EngineHost.MoveMouse(from + delta * (i / (float)steps));
				EngineHost.Frame();
			}
			EngineHost.ReleaseMouse();
			EngineHost.RunSeconds(0.35f);
		}

		/// <summary>Words from 1: "x y" in screen pixels, or an object at the screen point of its collider (else its position) seen by the camera that draws it.</summary>
		public static Vector2 Point(List<string> words, out int next)
		{
			if (float.TryParse(Need(words, 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float x))
			{
				next = 3;
				return new Vector2(x, Number(words, 2));
			}
			next = 2;
			GameObject go = words[1].StartsWith("shape#") ? ShapeManager.Instance?.shapes.ElementAtOrDefault(int.Parse(words[1].Substring(6)) - 1) : Find(words[1]);
			if (go == null) throw new ArgumentException("no object " + words[1]);
			if (!go.activeInHierarchy) throw new ArgumentException(go.name + " is not shown");
			Vector3 at = go.GetComponent<Collider>() is Collider c ? c.bounds.center : go.transform.position;
			return View(go).WorldToScreenPoint(at);
		}

		/// <summary>The camera that draws an object: the import wizard's model camera for its turn handles (on their own layer), else the editor's.</summary>
		static Camera View(GameObject go) => TurnHandle(go) ? MeshImporter.Instance.modelCamera : ReferenceManagerSplash.Instance.editorShapesCamera;

		static bool TurnHandle(GameObject go) => go.layer == LayerMask.NameToLayer("ImportedMeshManipulation");

		static float Number(List<string> words, int i) => float.Parse(Need(words, i), CultureInfo.InvariantCulture);

		/// <summary>A click as NGUI delivers it: press, release, click.</summary>
		static void Tap(GameObject go)
		{
			if (!go.activeInHierarchy) throw new ArgumentException(go.name + " is not shown");
			UICamera.Notify(go, "OnPress", true);
			UICamera.Notify(go, "OnPress", false);
			UICamera.Notify(go, "OnClick", null);
		}

		/// <summary>A mouse click on a 3D object (one with a collider) where the named camera, else the nearest that has it on screen, shows it.</summary>
		public static void Touch(string target, string camera = null)
		{
			Collider col = Find(target)?.GetComponent<Collider>() ?? throw new ArgumentException("no object with a collider " + target);
			IEnumerable<Camera> cameras = camera != null ? new[] { Find(camera)?.GetComponent<Camera>() ?? throw new ArgumentException("no camera " + camera) }
				: EngineHost.AllObjects.Select(g => g.GetComponent<Camera>()).Where(c => c != null && c.enabled && c.gameObject.activeInHierarchy)
					.OrderBy(c => (c.transform.position - col.bounds.center).sqrMagnitude);
			foreach (Camera cam in cameras)
			{
				Vector3 p = cam.WorldToScreenPoint(col.bounds.center);
				if (p.z > 0f && p.x >= 0f && p.y >= 0f && p.x <= Screen.width && p.y <= Screen.height && Physics.Raycast(cam.ScreenPointToRay(p), out RaycastHit hit, Mathf.Infinity, 1 << col.gameObject.layer) && hit.collider == col)
				{
					EngineHost.MoveMouse(p);
					EngineHost.ClickMouse();
					EngineHost.RunFrames(2);
					return;
				}
			}
			throw new ArgumentException(target + " is not in view");
		}

		/// <summary>Types text into the named UIInput and submits it.</summary>
		public static void Type(string inputName, string text)
		{
			if (Find(inputName)?.GetComponent<UnityEngine.UI.InputField>() is UnityEngine.UI.InputField field)
			{
				field.Select();
				field.text = text;
				return;
			}
			UIInput input = Find(inputName)?.GetComponent<UIInput>() ?? throw new ArgumentException("no input " + inputName);
			UICamera.selectedObject = input.gameObject;
			input.value = text;
			input.Submit();
		}

		/// <summary>What the open QR scanner's camera sees: a picture file, else a code holding the text.</summary>
		public static void Scan(string code)
		{
			QRCodeDecodeController scanner = EngineHost.AllObjects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<QRCodeDecodeController>())
				.LastOrDefault(c => c != null) ?? throw new ArgumentException("no QR scanner is open");
			if (!File.Exists(code)) scanner.Scanned(code);
			else if (scanner.DecodeImageFile(code) == null) throw new ArgumentException("no QR code in " + code);
		}

		public static void Select(string listName, string item)
		{
			GameObject go = Find(listName) ?? throw new ArgumentException("no popup list " + listName);
			List<string> items = go.GetComponent<UIPopupList>()?.items ?? go.GetComponent<UIPopupListEx>()?.items;
			if (items != null && !items.Contains(item)) throw new ArgumentException("no item " + item + " in " + listName);
			if (go.GetComponent<UIPopupList>() is UIPopupList list) list.value = item;
			else if (go.GetComponent<UIPopupListEx>() is UIPopupListEx ex) ex.value = item;
			else if (go.GetComponent<UISlider>() is UISlider slider) slider.value = float.Parse(item, CultureInfo.InvariantCulture);
			else throw new ArgumentException(listName + " is not a popup list or slider");
		}

		/// <summary>Drags a slider (or progress bar) to a value from 0 to 1.</summary>
		public static void Slide(string name, float value)
		{
			UIProgressBar bar = Find(name)?.GetComponent<UIProgressBar>() ?? throw new ArgumentException("no slider " + name);
			UICamera.Notify(bar.gameObject, "OnPress", true);
			bar.value = value;
			UICamera.Notify(bar.gameObject, "OnPress", false);
		}

		/// <summary>The object of that name or parent/child path, an active one first, then the nearest under the parent, the newest of equals; "path#n" is its n-th shown child, "path#n/name" a child of that.</summary>
		public static GameObject Find(string path)
		{
			int hash = path.LastIndexOf('#');
			string[] after = hash > 0 ? path.Substring(hash + 1).Split('/', 2) : null; // "list#n/child" is a child of the item
			if (hash > 0 && int.TryParse(after[0], out int n))
			{
				GameObject item = FindAll(path.Substring(0, hash)).Select(list => Items(list).ElementAtOrDefault(n - 1)).LastOrDefault(i => i != null);
				return after.Length == 1 || item == null ? item : item.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject)
					.FirstOrDefault(g => g.name == after[1] || PathOf(g).EndsWith("/" + after[1]));
			}
			GameObject found = null;
			foreach (GameObject go in FindAll(path))
				if (found == null || go.activeInHierarchy || !found.activeInHierarchy) found = go;
			return found;
		}

		/// <summary>The objects of that name or path, those nearest under the path's parent last (breadth-first), the newest last of equals.</summary>
		static IEnumerable<GameObject> FindAll(string path)
		{
			string[] parts = path.Split('/');
			return EngineHost.AllObjects.Where(go => go.name == parts[^1]).Select(go => (go, depth: Depth(go, parts))).Where(f => f.depth >= 0)
				.OrderByDescending(f => f.depth).Select(f => f.go);
		}

		/// <summary>How many levels under the nearest parent of the path's parent name the object is (0 for a plain name); -1 when it is not under the path.</summary>
		static int Depth(GameObject go, string[] parts)
		{
			Transform t = go.transform.parent;
			int i = parts.Length - 2, depth = 0;
			for (int steps = 1; i >= 0 && t != null; t = t.parent, steps++)
				if (t.name == parts[i])
				{
					if (i == parts.Length - 2) depth = steps;
					i--;
				}
			return i < 0 ? depth : -1;
		}

		/// <summary>Prints the loaded scenes, the open popups, and the active labels, inputs and 3D texts with their text.</summary>
		public static void Show(TextWriter output)
		{
			// Shown: active, and not seen only through a camera that is switched off.
			List<GameObject> live = EngineHost.AllObjects.Where(Shown).ToList();
			output.WriteLine("scenes: " + string.Join(", ", EngineHost.LoadedScenes) + (SocialManager.Instance != null && SocialManager.IsLoggedIn ? "   (logged in as " + SocialManager.Instance.m_sUsername + ")" : ""));
			if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() is DesignInfo design)
				output.WriteLine("editor: " + design.designType + " design " + Quote(design.title) + ", " + ShapeManager.Instance.shapes.Count + " shapes" + Content(design));
			if (ShapeManager.Instance != null && (ShapeManager.Instance.isEditorEnabled || MeshImporter.Instance.panel.activeInHierarchy)) Canvas(output, live);
			HashSet<GameObject> inPopups = new HashSet<GameObject>();
			// Open popups: made at run time, so not inside a manager's object.
			foreach (GameObject go in live.Where(g => g.GetComponents<MonoBehaviour>().Any(c => c.GetType().Name.EndsWith("Popup"))))
			{
				if (inPopups.Contains(go) || go.transform.parent != null && go.transform.parent.GetComponentInParent<MonoBehaviour>() != null) continue;
				List<string> texts = go.GetComponentsInChildren<UILabel>().Where(l => l.gameObject.activeInHierarchy && !string.IsNullOrEmpty(l.text)).Select(l => Quote(l.text))
					.Concat(go.GetComponentsInChildren<UIInput>().Where(i => i.value != "").Select(i => i.name + " = " + Quote(i.value))).ToList();
				foreach (Transform t in go.GetComponentsInChildren<Transform>()) inPopups.Add(t.gameObject);
				output.WriteLine("popup " + PathOf(go) + (texts.Count > 0 ? ": " + string.Join(" | ", texts) : ""));
			}
			// Lists (grids and recycled rows): their shown items, clickable as list#n.
			foreach (GameObject go in live.Where(g => g.GetComponent<UIGrid>() != null || g.GetComponent<UIWrapContent>() != null || g.GetComponent<UITable>() != null))
			{
				List<GameObject> items = Items(go).ToList();
				List<string> shown = items.Select((item, i) => (i, Describe(item))).Where(d => d.Item2 != null).Select(d => "#" + (d.i + 1) + " " + d.Item2).ToList();
				if (shown.Count > 0) output.WriteLine("list " + PathOf(go) + ": " + string.Join(" | ", shown));
				foreach (GameObject item in items) foreach (Transform t in item.GetComponentsInChildren<Transform>()) inPopups.Add(t.gameObject);
			}
			foreach (GameObject go in live)
			{
				if (inPopups.Contains(go)) continue;
				// An empty input counts as shown when it sits in a panel (a plain object), not straight on a manager.
				if (go.GetComponent<UIInput>() is UIInput input && input.enabled
					&& (input.value != "" || go.transform.parent == null || go.transform.parent.GetComponents<Component>().Length == 1))
					output.WriteLine("input " + PathOf(go) + " = " + Quote(input.value));
				else if (go.GetComponent<UILabel>() is UILabel label && !string.IsNullOrEmpty(label.text) && go.GetComponentInParent<UIInput>() == null)
					output.WriteLine("label " + PathOf(go) + ": " + Quote(label.text));
				else if (go.GetComponent<TextMesh>() is TextMesh mesh && !string.IsNullOrEmpty(mesh.text))
					output.WriteLine("text " + PathOf(go) + ": " + Quote(mesh.text));
			}
		}

		/// <summary>What a blocker design (its blocks, how many selected), a doodle (its model and curves), a character (its height, the clip it plays), a hero or a gears machine holds.</summary>
		static string Content(DesignInfo design)
		{
			if (design.designType == EnuDesignType.Doodler)
				return ", model " + Quote(Singleton<DoodlerIO>.Instance.painter.Doodle.scene) + ", " + Singleton<DoodlerIO>.Instance.painter.Doodle.curves.Count + " curves";
			if (design.designType == EnuDesignType.Avatar && Controller.Instance.GetAvatar()?.GetComponent<Animator>() is Animator clip)
				return ", " + (Controller.Instance.isFemale ? "female" : "male") + " figure, " + Controller.Instance.currentMode + " mode" + (Controller.Instance.currentMode == "sliders" ? " (" + Controller.Instance.currentSliders + ")" : "")
					+ string.Format(CultureInfo.InvariantCulture, ", {0:0.#} mm tall", Controller.Instance.umaData.myRenderer.sharedMesh.bounds.size.y)
					+ (Controller.Instance.characterPoser.CurrentBone is GameObject bone ? ", bone " + Quote(bone.name) + " turned " + P(bone.transform.localEulerAngles) : "") + (clip.currentState != null ? ", clip " + Quote(clip.currentState) + (clip.enabled ? " playing" : " paused") : "");
			if (design.designType == EnuDesignType.Hero && design.heroData?.parts != null)
				return ", parts: " + string.Join(", ", design.heroData.parts.Select(p => MeshManager.Instance.GetMeshData(p.meshUID)?.meshName ?? p.meshUID));
			if (design.designType == EnuDesignType.Gears)
				return ", gears: " + string.Join(", ", ShapeManager.Instance.shapes.Select(g => g.GetComponent<ViewShape>()).Where(v => v.IsGear)
					.Select(v => v.dataModelShape.modelBase.toothCount + " teeth" + (v.dataModelShape.modelBase.hasPower ? " (powered)" : "")));
			if (design.designType != EnuDesignType.Voxel) return "";
			ModifyTerrain terrain = Singleton<World>.Instance.modifyTerrain;
			return ", " + terrain.voxelObject.GetCurrentFrame().Voxels.Count(v => v.Active) + " blocks (" + terrain._selectedPoints.Count + " selected)";
		}

		/// <summary>A position, scale or turn as show prints it (a -0 as 0).</summary>
		static string P(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", v.x + 0f, v.y + 0f, v.z + 0f);

		/// <summary>The editor's shapes (where they show on screen and how they stand) and its shown handles, the import wizard's too.</summary>
		static void Canvas(TextWriter output, List<GameObject> live)
		{
			Camera cam = ReferenceManagerSplash.Instance.editorShapesCamera;
			string At(Vector3 world, Camera by = null) { Vector3 p = (by ?? cam).WorldToScreenPoint(world); return string.Format(CultureInfo.InvariantCulture, "({0:0}, {1:0})", p.x, p.y); }
			List<GameObject> shapes = ShapeManager.Instance.shapes;
			for (int i = 0; i < shapes.Count; i++)
			{
				GameObject go = shapes[i];
				ViewShape v = go.GetComponent<ViewShape>();
				DataModel.DataModelShapeBase m = v.dataModelShape.modelBase;
				Transform t = go.transform;
				Mesh mesh = go.GetComponent<MeshFilter>()?.sharedMesh;
				output.WriteLine("shape #" + (i + 1) + " " + Quote(m.isText ? m.text : v.dataModelMesh?.meshName ?? go.name) + " at " + At(t.position) + ": position " + P(t.localPosition)
					+ " scale " + P(v.currentScale) + " rotation " + P(t.localEulerAngles) + " colour #" + ColorUtility.ToHtmlStringRGB(go.GetComponent<Renderer>().sharedMaterial.color)
					+ (mesh != null ? " size " + P(mesh.bounds.size) + " triangles " + mesh.triangles.Length / 3 : "") + (v.meshTransformMatrix[0, 1] != 0f ? " shear " + v.meshTransformMatrix[0, 1].ToString("0.##", CultureInfo.InvariantCulture) : "") + (m.isText ? " font " + Quote(m.fontName) : "") + (m.modifiers != null && m.modifiers.Count > 0 ? " " + string.Join(" ", m.modifiers) : "")
					+ (m.isFlipped ? " flipped" : "") + (m.isSnapping ? " snapping" : "") + (m.groupUID != "" ? " group " + m.groupUID.Substring(0, Math.Min(8, m.groupUID.Length)) : "")
					+ (go.GetComponent<Renderer>().enabled ? "" : " hidden") + (ShapeManager.Instance.selectedShapes.Contains(go) ? " selected" : ""));
			}
			if (ShapeEditor.IsShapeEditorEnabled)
			{
				RuntimeEditor r = RuntimeEditor.Instance;
				Transform rt = r.transform;
				output.WriteLine("shape editor: drawing area " + At(rt.TransformPoint(new Vector3(-r.areaSize, -r.areaSize, 0f))) + " to " + At(rt.TransformPoint(new Vector3(r.areaSize, r.areaSize, 0f)))
					+ ", " + r.GetPointCount() + " points" + string.Concat(Enumerable.Range(0, r.GetPointCount()).Select(i => " " + At(rt.TransformPoint(r.GetRageCurve().points[i].point)))));
			}
			List<string> controls = live.Where(g => (g.tag == "ManipulationControls" || TurnHandle(g) || g.transform.parent != null && g.transform.parent.gameObject == ShapeManager.Instance.rotationHandles) && g.GetComponent<Collider>() != null).Select(g => g.name + " at " + At(g.GetComponent<Collider>().bounds.center, View(g))).ToList();
			if (controls.Count > 0) output.WriteLine("controls: " + string.Join(" | ", controls));
		}

		static bool Shown(GameObject go)
		{
			if (!go.activeInHierarchy) return false;
			for (Transform t = go.transform; t != null; t = t.parent)
				if (t.GetComponent<Camera>() is Camera cam && !cam.enabled) return false;
			return true;
		}

		static IEnumerable<GameObject> Items(GameObject list)
		{
			if (list == null) yield break;
			IEnumerable<Transform> children = list.transform.Cast<Transform>();
			if (list.GetComponent<UIWrapContent>() != null) children = children.OrderByDescending(t => t.localPosition.y); // its rows move as it scrolls: top row first
			foreach (Transform t in children) if (t.gameObject.activeInHierarchy) yield return t.gameObject;
		}

		/// <summary>An item as the screen shows it: its texts and what its picture shows (a drawer category, a shape); null if blank.</summary>
		static string Describe(GameObject item)
		{
			List<string> texts = item.GetComponentsInChildren<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)).Select(l => Quote(l.text)).ToList();
			if (item.GetComponent<CategoryButton>() is CategoryButton cb) texts.Add("category " + cb.category);
			if (item.GetComponent<Card>() is Card card && card.dataModelMesh != null && !card.dataModelMesh.unlocked) texts.Add("locked");
			if (item.GetComponentInChildren<OnDragShape>() is OnDragShape shape && shape.GetMesh != null) texts.Add("shape " + Quote(shape.GetMesh.meshName));
			return texts.Count > 0 ? string.Join(" ", texts) : null;
		}

		static string PathOf(GameObject go) => go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;

		static string Quote(string s) => "\"" + s.Replace("\n", "\\n") + "\"";

		static string Need(List<string> words, int i) => i < words.Count ? words[i] : throw new ArgumentException("missing argument");

		static string Option(List<string> args, string key)
		{
			string arg = args.Find(a => a.StartsWith(key + "="));
			return args.Remove(arg) ? arg.Substring(key.Length + 1) : null;
		}

		/// <summary>Splits on spaces, keeping "quoted words" (and name="quoted values") together.</summary>
		static List<string> Split(string line) =>
			Regex.Matches(line, "[^\\s\"]*\"[^\"]*\"|\\S+").Select(m => m.Value.Replace("\"", "")).ToList();
	}
}
