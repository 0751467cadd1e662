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
			"click <ClickType> [name=<button>] [use=<object>] | click <object> | type <input> <text> | select <popup list> <item>\n" +
			"touch <3D object> [camera] | key <KeyCode> | frames <n> | wait <seconds> | show | help | quit   (objects by name or parent/child path; quote names with spaces)";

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
					case "click":
						List<string> args = words.Skip(1).ToList();
						string name = Option(args, "name"), use = Option(args, "use");
						Click(Need(args, 0), name, use);
						break;
					case "type":
						Type(Need(words, 1), string.Join(" ", words.Skip(2)));
						break;
					case "select":
						Select(Need(words, 1), string.Join(" ", words.Skip(2)));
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
			GameObject used = use == null ? null : Find(use) ?? throw new ArgumentException("no object " + use);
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
			UIInput input = Find(inputName)?.GetComponent<UIInput>() ?? throw new ArgumentException("no input " + inputName);
			UICamera.selectedObject = input.gameObject;
			input.value = text;
			input.Submit();
		}

		public static void Select(string listName, string item)
		{
			GameObject go = Find(listName) ?? throw new ArgumentException("no popup list " + listName);
			if (go.GetComponent<UIPopupList>() is UIPopupList list) list.value = item;
			else if (go.GetComponent<UIPopupListEx>() is UIPopupListEx ex) ex.value = item;
			else throw new ArgumentException(listName + " is not a popup list");
		}

		/// <summary>The object of that name or parent/child path, an active one first, the newest of equals; "path#n" is its n-th shown child, "path#n/name" a child of that.</summary>
		public static GameObject Find(string path)
		{
			Match m = Regex.Match(path, @"^(.+)#(\d+)(?:/([^/]+))?$");
			if (m.Success)
			{
				GameObject item = FindAll(m.Groups[1].Value).Select(list => Items(list).ElementAtOrDefault(int.Parse(m.Groups[2].Value) - 1)).LastOrDefault(i => i != null);
				return m.Groups[3].Success ? item?.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == m.Groups[3].Value)?.gameObject : item;
			}
			GameObject found = null;
			foreach (GameObject go in FindAll(path))
				if (found == null || go.activeInHierarchy || !found.activeInHierarchy) found = go;
			return found;
		}

		static IEnumerable<GameObject> FindAll(string path)
		{
			string[] parts = path.Split('/');
			foreach (GameObject go in EngineHost.AllObjects)
			{
				if (go.name != parts[^1]) continue;
				Transform t = go.transform.parent;
				int i = parts.Length - 2;
				for (; i >= 0 && t != null; t = t.parent)
					if (t.name == parts[i]) i--;
				if (i < 0) yield return go;
			}
		}

		/// <summary>Prints the loaded scenes, the open popups, and the active labels, inputs and 3D texts with their text.</summary>
		public static void Show(TextWriter output)
		{
			// Shown: active, and not seen only through a camera that is switched off.
			List<GameObject> live = EngineHost.AllObjects.Where(Shown).ToList();
			output.WriteLine("scenes: " + string.Join(", ", EngineHost.LoadedScenes) + (SocialManager.Instance != null && SocialManager.IsLoggedIn ? "   (logged in as " + SocialManager.Instance.m_sUsername + ")" : ""));
			if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() is DesignInfo design)
				output.WriteLine("editor: " + design.designType + " design " + Quote(design.title) + ", " + ShapeManager.Instance.dataShapes.Count + " shapes");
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
			foreach (Transform t in list.transform) if (t.gameObject.activeInHierarchy) yield return t.gameObject;
		}

		/// <summary>An item as the screen shows it: its texts and what its picture shows (a drawer category, a shape); null if blank.</summary>
		static string Describe(GameObject item)
		{
			List<string> texts = item.GetComponentsInChildren<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)).Select(l => Quote(l.text)).ToList();
			if (item.GetComponent<CategoryButton>() is CategoryButton cb) texts.Add("category " + cb.category);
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
