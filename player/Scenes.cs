// The host's part of the engine: the scene builders (what the scene files would hold) and the start of the game.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Player
{
	public static class Scenes
	{
		public const string First = "Maker3DSplash", Start = "Maker3DStart", Editor = "Maker3DEditor";

		/// <summary>host:port of the app server the game talks to.</summary>
		public static string ServerAddress;

		static readonly List<Component> managers = new List<Component>();

		/// <summary>Registers the scene builders with the engine; serverAddress is host:port of the app server.</summary>
		public static void Register(string serverAddress)
		{
			ServerAddress = serverAddress;
			EngineHost.RegisterScene(First, BuildFirst);
			EngineHost.RegisterScene(Start, BuildStart);
			EngineHost.RegisterScene(Editor, BuildEditor);
		}

		/// <summary>Loads the first scene and runs frames until the login screen (or an auto-login) is under way.</summary>
		public static bool Launch(float timeoutSeconds = 20f)
		{
			Application.LoadLevel(First);
			return EngineHost.RunUntil(() => ReferenceManagerStart.Instance != null && LoginRegistationManagerNew.Instance != null
				&& (LoginRegistationManagerNew.Instance.loginStep1.activeInHierarchy || SocialManager.IsLoggedIn || LoginRegistationManagerNew.Instance.autoLoginCubeLoadingParent.activeInHierarchy), timeoutSeconds);
		}

		static void BuildFirst()
		{
			Build(new Dictionary<Type, Action<Component>>
			{
				[typeof(ReferenceManagerSplash)] = null,
				[typeof(LoginRegistationManagerNew)] = c => Login((LoginRegistationManagerNew)c),
				[typeof(SocialManager)] = c => Server((SocialManager)c),
				[typeof(MakerAssets)] = null,
				[typeof(PopupManager)] = c => Popups((PopupManager)c),
				[typeof(HandleSocialEvents)] = null,
				[typeof(UserSettings)] = null,
			});
		}

		static void BuildStart()
		{
			Build(new Dictionary<Type, Action<Component>>
			{
				[typeof(ReferenceManagerStart)] = null,
				[typeof(DesignManager)] = null,
				[typeof(SelectedGalleryItem)] = null,
				[typeof(Search)] = null,
				[typeof(DesktopInputManager)] = null,
			});
		}

		static void BuildEditor()
		{
			Build(new Dictionary<Type, Action<Component>>
			{
				[typeof(ShapeManager)] = null,
				[typeof(ReferenceManagerEditor)] = null,
			});
		}

		// ---------- inspector values ----------

		static void Server(SocialManager sm)
		{
			sm.protocol = "http://";
			sm.appServerAddressLive = sm.appServerAddressDebug = sm.appServerAddressFallback = ServerAddress;
			sm.webServerAddress = sm.webServerAddressFallback = "http://" + ServerAddress;
			sm.versionLabel = Child<UILabel>(sm, "versionLabel");
			sm.versionLabel.text = "1.0.0";
		}

		static void Login(LoginRegistationManagerNew lr)
		{
			lr.startScene = Start;
			lr.editorScene = Editor;
			// The login step holds its inputs and button, so they show while it is active.
			lr.loginStep1 = Child<Transform>(lr, "loginStep1").gameObject;
			lr.loginStep1.SetActive(false);
			lr.existingUsernameInputStep1 = Child<UIInput>(lr.loginStep1, "existingUsernameInputStep1");
			lr.passwordStep1Input = Child<UIInput>(lr.loginStep1, "passwordStep1Input");
			lr.loginButtonStep1 = Child<UIButton>(lr.loginStep1, "loginButtonStep1").gameObject;
		}

		static void Popups(PopupManager pm)
		{
		}

		// ---------- building ----------

		/// <summary>
		/// One root object per manager, inactive while it is set up: the managers are added in order, given their inspector
		/// values, linked to each other, filled with blank scene objects, then woken in order (Awake/OnEnable).
		/// </summary>
		static void Build(Dictionary<Type, Action<Component>> scene)
		{
			List<Component> built = new List<Component>();
			foreach (KeyValuePair<Type, Action<Component>> entry in scene)
			{
				GameObject go = new GameObject(entry.Key.Name);
				go.SetActive(false);
				Component c = go.AddComponent(entry.Key);
				entry.Value?.Invoke(c);
				built.Add(c);
			}
			managers.RemoveAll(m => m == null);
			managers.AddRange(built);
			foreach (Component c in built) Link(c, built);
			foreach (Component c in built) EngineHost.FillSceneReferences(c);
			foreach (Component c in built) c.gameObject.SetActive(true);
		}

		/// <summary>Points every empty field whose type is one of the scene's managers at that manager.</summary>
		static void Link(Component c, List<Component> scene)
		{
			for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.FieldType.Assembly != typeof(Scenes).Assembly && f.FieldType.Assembly != typeof(SocialManager).Assembly) continue;
					if (!ReferenceEquals(f.GetValue(c), null)) continue;
					Component m = scene.Find(s => f.FieldType.IsInstanceOfType(s));
					if (m != null) f.SetValue(c, m);
				}
		}

		static T Child<T>(Component parent, string name) where T : Component => Child<T>(parent.gameObject, name);

		static T Child<T>(GameObject parent, string name) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		/// <summary>A prefab (an asset, not in the scene) carrying the given components, their references filled.</summary>
		static GameObject Prefab(string name, params Type[] components)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			foreach (Type t in components) EngineHost.FillSceneReferences(go.AddComponent(t));
			EngineHost.RegisterResource("ScenePrefabs/" + name, go);
			go.SetActive(true);
			return go;
		}
	}
}
