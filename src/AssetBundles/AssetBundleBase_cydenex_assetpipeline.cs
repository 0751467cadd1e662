/*
 * Defines load operations that a Unity coroutine can yield on. Each operation exposes Update and
 * IsDone, and its IEnumerator side keeps the coroutine waiting while IsDone is false. The
 * simulation variant is done at once and returns the object given to its constructor, cast to the
 * requested type, or null if the cast fails. The manifest variant runs its base update and, once
 * its request has finished, stores the loaded AssetBundleManifest in AssetBundleManager.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace AssetBundles
{
	//-----------------------
	// AssetBundleLoadOperation
	//-----------------------
	public abstract class AssetBundleLoadOperation : IEnumerator
	{
		public abstract bool Update ();
		
		public abstract bool IsDone ();
		
		public object Current
		{
			get
			{
				return null;
			}
		}
		
		/// <summary>
		/// The coroutine keeps waiting while IsDone is false. Current is always null, so each step
		/// simply waits until the next frame.
		/// </summary>
		public bool MoveNext()
		{
			return !IsDone ();
		}
		
		public void Reset ()
		{
		}
	}
	
	public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
	{
		public abstract T GetAsset<T>() where T : UnityEngine.Object;
	}
	
	//-----------------------
	// AssetBundleLoadAssetOperationSimulation
	//-----------------------

	// Simulation mode
	public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation
	{
		private UnityEngine.Object m_SimulatedObject;

		public AssetBundleLoadAssetOperationSimulation (UnityEngine.Object simulatedObject)
		{
			m_SimulatedObject = simulatedObject;
		}
		
		public override T GetAsset<T> ()
		{
			return m_SimulatedObject as T;
		}

		public override bool Update () 
		{
			return false;
		}
		
		public override bool IsDone () 
		{
			return true;
		}
	}
	
	//-----------------------
	// AssetBundleLoadManifestOperation
	//-----------------------
	public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
	{
		public AssetBundleLoadManifestOperation (string bundleName, string assetName, System.Type type) : base (bundleName, assetName, type) 
		{
		}

		/// <summary>
		/// Returns true while the request is still pending. Once m_Request reports isDone, it
		/// stores the manifest and returns false.
		/// </summary>
		public override bool Update () 
		{
			base.Update();
			
			if (m_Request != null && m_Request.isDone)
			{
				AssetBundleManager.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();
				return false;
			}
			else
			{
				return true;				
			}
		}
	}
}
