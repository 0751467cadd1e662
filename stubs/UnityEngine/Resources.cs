// Stand-in for the Unity engine: Resources, read from a folder (EngineHost.ResourcesPath); missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public sealed class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static readonly string[] textExt = { ".txt", ".bytes", ".json", ".xml", ".csv" };
		static readonly string[] imageExt = { ".png", ".jpg", ".jpeg" };

		public static Object Load(string path) => Load(path, null);

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		public static Object Load(string path, Type systemTypeInstance)
		{
			path = path.Replace('\\', '/').Trim('/');
			if (registered.TryGetValue(path, out Object reg) && (systemTypeInstance == null || systemTypeInstance.IsInstanceOfType(reg))) return reg;
			string key = path.ToLowerInvariant() + "|" + systemTypeInstance?.FullName;
			if (cache.TryGetValue(key, out Object cached) && cached) return cached;
			// When no file matches, Placeholder can still return an object: a white texture, an
			// empty GameObject, a Standard material or a new instance. Unity's Resources.Load
			// gives null for a path with no asset.
			Object asset = FromFile(path, systemTypeInstance) ?? Placeholder(path, systemTypeInstance);
			if (asset != null) cache[key] = asset;
			return asset;
		}

		static string Find(string path, string[] extensions)
		{
			string full = Path.Combine(EngineHost.ResourcesPath, path);
			string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir))
				if (string.Equals(Path.GetFileNameWithoutExtension(f), file, StringComparison.OrdinalIgnoreCase)
					&& Array.IndexOf(extensions, Path.GetExtension(f).ToLowerInvariant()) >= 0) return f;
			return null;
		}

		static Object FromFile(string path, Type type)
		{
			string name = Path.GetFileName(path);
			if (type == null || type.IsAssignableFrom(typeof(TextAsset)))
			{
				string f = Find(path, textExt);
				if (f != null) return new TextAsset(File.ReadAllBytes(f)) { name = name };
			}
			if (type == null || type.IsAssignableFrom(typeof(Texture2D)))
			{
				string f = Find(path, imageExt);
				if (f != null)
				{
					Texture2D tex = new Texture2D(2, 2);
					tex.LoadImage(File.ReadAllBytes(f));
					tex.name = name;
					return tex;
				}
			}
			return null;
		}

		static Object Placeholder(string path, Type type)
		{
			if (type == null || type == typeof(TextAsset) || type == typeof(Object)) return null;
			string name = Path.GetFileName(path);
			if (type == typeof(GameObject))
			{
				GameObject go = new GameObject(name);
				go.isAsset = true;
				return go;
			}
			if (type.IsAssignableFrom(typeof(Texture2D)))
			{
				Texture2D tex = new Texture2D(4, 4);
				Color[] white = new Color[16];
				for (int i = 0; i < white.Length; i++) white[i] = Color.white;
				tex.SetPixels(white);
				tex.Apply();
				tex.name = name;
				return tex;
			}
			if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
			if (type.IsAbstract || typeof(Component).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null) return null;
			Object o = (Object)Activator.CreateInstance(type);
			o.name = name;
			return o;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in LoadAll(path, typeof(T))) list.Add((T)o);
			return list.ToArray();
		}

		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> list = new List<Object>();
			string dir = Path.Combine(EngineHost.ResourcesPath, path.Replace('\\', '/').Trim('/'));
			if (Directory.Exists(dir))
			{
				SortedSet<string> names = new SortedSet<string>(StringComparer.Ordinal);
				foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				{
					string rel = Path.GetRelativePath(EngineHost.ResourcesPath, f).Replace('\\', '/');
					names.Add(rel.Substring(0, rel.Length - Path.GetExtension(rel).Length));
				}
				foreach (string n in names)
				{
					// Only text and image files become objects here. Unity's LoadAll also returns
					// prefabs, materials and other asset types found in the folder.
					Object o = FromFile(n, systemTypeInstance == typeof(Object) ? null : systemTypeInstance);
					if (o != null && systemTypeInstance.IsInstanceOfType(o)) list.Add(o);
				}
			}
			string prefix = path.Trim('/') + "/";
			foreach (KeyValuePair<string, Object> r in registered)
				if (r.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && systemTypeInstance.IsInstanceOfType(r.Value)) list.Add(r.Value);
			return list.ToArray();
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(cache))
				if (pair.Value == assetToUnload) cache.Remove(pair.Key);
		}

		/// <summary>
		/// Nothing is unloaded here, unlike Unity, which frees assets that are no longer
		/// referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { done = true };

		internal static void Reset()
		{
			cache.Clear();
			registered.Clear();
		}
	}
}
