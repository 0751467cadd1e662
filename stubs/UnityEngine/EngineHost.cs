// Stand-in for the Unity engine: the host's side (frame loop, scenes, input feeding, quit) used by the player and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class EngineHost
	{
		static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
		static readonly List<(string name, bool additive, AsyncOperation op)> pendingLoads = new List<(string, bool, AsyncOperation)>();
		static double lastFrame = -1;
		static string resourcesPath;
		internal static string activeScene;

		public static readonly List<string> LoadedScenes = new List<string>();
		public static readonly List<string> OpenedUrls = new List<string>();
		public static bool QuitRequested { get; private set; }
		public static int TargetFrameRate { get; set; } = 60;

		public static string ResourcesPath
		{
			get
			{
				if (resourcesPath == null)
				{
					string env = Environment.GetEnvironmentVariable("RESOURCES_PATH");
					resourcesPath = !string.IsNullOrEmpty(env) ? env : Path.Combine(AppContext.BaseDirectory, "Resources");
				}
				return resourcesPath;
			}
			set => resourcesPath = value;
		}

		public static string PersistentDataPath
		{
			get => Application.persistentDataPath;
			set { Application.persistentPath = value; PlayerPrefs.Unload(); }
		}

		public static SystemLanguage SystemLanguage
		{
			get => Application.language;
			set => Application.language = value;
		}

		/// <summary>Live GameObjects, inactive ones included, in creation order.</summary>
		public static IEnumerable<GameObject> AllObjects => Engine.LiveGameObjects();

		// ---------- scenes ----------

		public static void RegisterScene(string name, Action build)
		{
			Debug.mainThreadId = Thread.CurrentThread.ManagedThreadId;
			int i = SceneIndex(name);
			if (i >= 0) scenes[i] = (name, build);
			else scenes.Add((name, build));
		}

		/// <summary>Makes path answer Resources.Load (e.g. a prefab built in code); a GameObject becomes an inactive-in-scene asset.</summary>
		public static void RegisterResource(string path, Object asset)
		{
			if (asset is GameObject go && !go.isAsset) Engine.ChangeActivation(go, () => go.isAsset = true);
			Resources.registered[path.Replace('\\', '/').Trim('/')] = asset;
		}

		internal static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);
		internal static string SceneName(int index) => index >= 0 && index < scenes.Count ? scenes[index].name : "#" + index;

		internal static void LoadScene(string name, bool additive)
		{
			int i = SceneIndex(name);
			if (i < 0)
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (!additive)
			{
				foreach (GameObject go in new List<GameObject>(Engine.LiveGameObjects()))
					if (!go.destroyed && go.transformComponent.parentTransform == null && !go.dontDestroyOnLoad) Engine.DestroyNow(go);
				LoadedScenes.Clear();
				activeScene = name;
			}
			else if (activeScene == null) activeScene = name;
			LoadedScenes.Add(name);
			try { scenes[i].build?.Invoke(); }
			catch (Exception e) { Engine.LogException(e); }
		}

		internal static AsyncOperation LoadSceneAsync(string name, bool additive)
		{
			if (SceneIndex(name) < 0)
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			AsyncOperation op = new AsyncOperation();
			pendingLoads.Add((name, additive, op));
			return op;
		}

		// ---------- the frame loop ----------

		/// <summary>One frame: paced to TargetFrameRate in real time; pending scene loads, Start, Update, Invoke timers, coroutines, LateUpdate, end-of-frame coroutines, deferred destroys.</summary>
		public static void Frame()
		{
			Debug.mainThreadId = Thread.CurrentThread.ManagedThreadId;
			double period = 1.0 / Math.Max(1, TargetFrameRate);
			double now = Time.Now;
			if (lastFrame >= 0)
			{
				double wait = lastFrame + period - now;
				if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
				now = Time.Now;
			}
			float delta = lastFrame < 0 ? (float)period : (float)Math.Min(now - lastFrame, Time.maximumDeltaTime);
			lastFrame = now;
			Time.Advance(delta);
			Input.BeginFrame();
			if (pendingLoads.Count > 0)
			{
				var loads = pendingLoads.ToArray();
				pendingLoads.Clear();
				foreach (var l in loads)
				{
					LoadScene(l.name, l.additive);
					l.op.done = true;
				}
			}
			Engine.RunFrame();
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) Frame();
		}

		public static void RunSeconds(float seconds)
		{
			double end = Time.Now + seconds;
			do Frame(); while (Time.Now < end);
		}

		/// <summary>Runs frames until condition() is true (checked before each frame); false on timeout (real seconds).</summary>
		public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
		{
			double end = Time.Now + timeoutSeconds;
			while (!condition())
			{
				if (Time.Now >= end) return false;
				Frame();
			}
			return true;
		}

		// ---------- input ----------

		public static void PressKey(KeyCode key) => Input.Queue(Input.Kind.Press, key);
		public static void ReleaseKey(KeyCode key) => Input.Queue(Input.Kind.Release, key);

		/// <summary>Pressed in the next frame (GetKeyDown), released in the frame after it.</summary>
		public static void TapKey(KeyCode key)
		{
			Input.Queue(Input.Kind.Press, key);
			Input.QueueNextFrame(Input.Kind.Release, key);
		}

		public static void MoveMouse(Vector2 screenPosition) => Input.MoveMouse(new Vector3(screenPosition.x, screenPosition.y, 0f));
		public static void PressMouse(int button = 0) => PressKey(KeyCode.Mouse0 + button);
		public static void ReleaseMouse(int button = 0) => ReleaseKey(KeyCode.Mouse0 + button);
		public static void ClickMouse(int button = 0) => TapKey(KeyCode.Mouse0 + button);
		public static void Scroll(float delta) => Input.Queue(Input.Kind.Scroll, KeyCode.None, delta);
		/// <summary>Characters typed in the next frame (Input.inputString).</summary>
		public static void TypeText(string text) => Input.Queue(Input.Kind.Text, KeyCode.None, 0f, text);
		public static void SetTouches(params Touch[] touches) => Input.touchList = touches ?? new Touch[0];

		// ---------- application ----------

		/// <summary>What Application.Quit does: sets QuitRequested and calls OnApplicationQuit on every behaviour.</summary>
		public static void Quit()
		{
			if (QuitRequested) return;
			QuitRequested = true;
			Engine.Broadcast("OnApplicationQuit", null);
		}

		public static void Pause(bool paused) => Engine.Broadcast("OnApplicationPause", paused);

		/// <summary>Destroys every object now and forgets scenes, coroutines, timers, input, the window size, resources and URLs.</summary>
		public static void Reset()
		{
			Engine.Reset();
			scenes.Clear();
			pendingLoads.Clear();
			LoadedScenes.Clear();
			OpenedUrls.Clear();
			activeScene = null;
			QuitRequested = false;
			lastFrame = -1;
			Input.Reset();
			Screen.SetResolution(1280, 720, false);	// the window a game starts with
			Resources.Reset();
			PlayerPrefs.Unload();
		}

		// ---------- scene references ----------

		/// <summary>
		/// Does what a loaded scene does for c: every public or [SerializeField] field still null gets a blank child GameObject named
		/// after the field (carrying the field's component type); arrays get empty arrays, lists empty lists, strings "". Components
		/// created whose type is not an engine type are filled the same way, down to depth levels; a field of the type of a component
		/// being filled above it (e.g. a picker's main picker) points back at that component.
		/// </summary>
		public static void FillSceneReferences(Component c, int depth = 2) => Fill(c, depth, new List<Component>());

		static void Fill(Component c, int depth, List<Component> chain)
		{
			if (c == null || depth <= 0) return;
			chain.Add(c);
			List<Component> created = new List<Component>();
			for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != null; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))) continue;
					if (!ReferenceEquals(f.GetValue(c), null)) continue;
					Type ft = f.FieldType;
					object value = null;
					if (ft == typeof(GameObject)) value = NewChild(c, f.Name);
					else if (chain.Find(a => ft.IsInstanceOfType(a) && ft.Assembly != typeof(Object).Assembly) is Component up) value = up;
					else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
					{
						GameObject go = NewChild(c, f.Name);
						Component added = go.GetComponent(ft) ?? go.AddComponent(ft);
						value = added;
						if (added != null && ft.Assembly != typeof(Object).Assembly) created.Add(added);
					}
					else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
					else if (ft == typeof(string)) value = "";
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
					if (value != null) f.SetValue(c, value);
				}
			}
			foreach (Component n in created) Fill(n, depth - 1, chain);
			chain.Remove(c);
		}

		static GameObject NewChild(Component c, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(c.transform, false);
			return go;
		}
	}
}
