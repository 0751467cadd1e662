// Stand-in for Unity's AssetBundleManager sample (compiled into the game, whose operation base classes it extends): bundles are folders under a local base directory; remote bundles cannot be had.
using System;
using System.IO;
using UnityEngine;

namespace AssetBundles
{
	public static class AssetBundleManager
	{
		public static string BaseDownloadingURL { get; private set; }

		public static AssetBundleManifest AssetBundleManifestObject { get; set; }

		public static void SetSourceAssetBundleURL(string absolutePath)
		{
			BaseDownloadingURL = absolutePath;
		}

		// The bundles that ship with the app: <streamingAssetsPath>/AssetBundles/.
		public static void SetSourceAssetBundleDirectoryBase()
		{
			BaseDownloadingURL = Path.Combine(Application.streamingAssetsPath, "AssetBundles") + "/";
		}

		public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
		{
			return new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive);
		}

		// The folder of a bundle, or null with an error when it is remote or missing.
		internal static string GetBundleDirectory(string assetBundleName, out string error)
		{
			error = null;
			string baseUrl = BaseDownloadingURL ?? string.Empty;
			if (baseUrl.StartsWith("file://"))
				baseUrl = baseUrl.Substring(7);
			if (baseUrl.Contains("://"))
			{
				error = "Cannot download asset bundle " + assetBundleName + " from " + baseUrl;
				return null;
			}
			string path = Path.Combine(baseUrl, assetBundleName);
			if (!Directory.Exists(path) && !File.Exists(path))
			{
				error = "There is no asset bundle " + assetBundleName + " in " + baseUrl;
				return null;
			}
			return path;
		}
	}

	public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
	{
		protected string m_DownloadingError;
		protected AsyncOperation m_Request;

		public AssetBundleLoadLevelOperation(string assetBundleName, string levelName, bool isAdditive)
		{
			if (AssetBundleManager.GetBundleDirectory(assetBundleName, out m_DownloadingError) == null)
			{
				Debug.LogError(m_DownloadingError);
				return;
			}
			if (isAdditive)
				m_Request = Application.LoadLevelAdditiveAsync(levelName);
			else
				Application.LoadLevel(levelName);
		}

		public override bool Update()
		{
			return false;
		}

		public override bool IsDone()
		{
			return m_DownloadingError != null || m_Request == null || m_Request.isDone;
		}
	}

	// What loading one asset from a bundle yields.
	public class AssetBundleAssetRequest
	{
		public bool isDone;
		public UnityEngine.Object asset;
	}

	public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
	{
		protected string m_AssetBundleName;
		protected string m_AssetName;
		protected string m_DownloadingError;
		protected Type m_Type;
		protected AssetBundleAssetRequest m_Request;

		public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, Type type)
		{
			m_AssetBundleName = bundleName;
			m_AssetName = assetName;
			m_Type = type;
		}

		public override T GetAsset<T>()
		{
			return m_Request != null && m_Request.isDone ? m_Request.asset as T : null;
		}

		// Loads the asset on the first tick: an image file of that name in the bundle folder gives a
		// Texture2D; anything else is the resource "<bundle>/<asset>" (registered by the host, or blank).
		public override bool Update()
		{
			if (m_Request != null || m_DownloadingError != null)
				return false;
			string directory = AssetBundleManager.GetBundleDirectory(m_AssetBundleName, out m_DownloadingError);
			if (directory == null)
			{
				Debug.LogError(m_DownloadingError);
				return false;
			}
			m_Request = new AssetBundleAssetRequest { isDone = true, asset = LoadAsset(directory) };
			if (m_Request.asset == null)
				m_DownloadingError = "There is no asset with name " + m_AssetName + " in " + m_AssetBundleName;
			return false;
		}

		public override bool IsDone()
		{
			if (m_Request == null && m_DownloadingError == null)
				Update();
			return m_DownloadingError != null || m_Request.isDone;
		}

		UnityEngine.Object LoadAsset(string directory)
		{
			if (typeof(Texture).IsAssignableFrom(m_Type) && Directory.Exists(directory))
			{
				foreach (string file in Directory.GetFiles(directory, m_AssetName + ".*"))
				{
					string extension = Path.GetExtension(file).ToLowerInvariant();
					if (extension != ".png" && extension != ".jpg" && extension != ".jpeg")
						continue;
					Texture2D texture = new Texture2D(2, 2);
					texture.LoadImage(File.ReadAllBytes(file));
					texture.name = m_AssetName;
					return texture;
				}
			}
			return Resources.Load(m_AssetBundleName + "/" + m_AssetName, m_Type);
		}
	}
}
