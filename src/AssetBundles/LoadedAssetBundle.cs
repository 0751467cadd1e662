/*
 * Pairs a loaded AssetBundle with a reference count, which starts at 1 for the holder that created
 * it.
 */
using UnityEngine;

namespace AssetBundles
{
	//-----------------------
	// LoadedAssetBundle
	//-----------------------
	public class LoadedAssetBundle
	{
		public AssetBundle m_AssetBundle;
		public int m_ReferencedCount;
		
		public LoadedAssetBundle(AssetBundle assetBundle)
		{
			m_AssetBundle = assetBundle;
			m_ReferencedCount = 1;
		}
	}

}
