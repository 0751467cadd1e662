// Stand-in for the Unity engine: Physics raycasts against the colliders' boxes (no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Raycasts test each registered, enabled, active collider in the layer mask and keep only hits
	/// within maxDistance.
	/// </summary>
	public struct RaycastHit
	{
		internal Collider hitCollider;

		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider => hitCollider;
		public Transform transform => hitCollider != null ? hitCollider.transform : null;
	}

	public class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		internal static readonly List<Collider> colliders = new List<Collider>();

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : default;
			return hits.Length > 0;
		}

		/// <summary>All hits, nearest first.</summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in colliders.ToArray())
			{
				if (!c || !c.enabled || !c.gameObject.activeInHierarchy) continue;
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (c.Intersect(ray, out RaycastHit hit) && hit.distance <= maxDistance) hits.Add(hit);
			}
			// Unity leaves this order undefined.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
	}
}
