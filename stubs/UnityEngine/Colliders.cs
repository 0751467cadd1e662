// Stand-in for the Unity engine: colliders (boxes used by Physics.Raycast) and Rigidbody (plain holder).
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		internal override void OnAttach() => Physics.colliders.Add(this);
		internal override void OnDetach() => Physics.colliders.Remove(this);

		/// <summary>The collider's box in its own transform's space; null means "use the renderer's world bounds".</summary>
		internal virtual Bounds? LocalBox() => null;

		public Bounds bounds
		{
			get
			{
				Bounds? local = LocalBox();
				if (local.HasValue) return WorldBounds(transform, local.Value);
				Renderer r = GetComponent<Renderer>();
				return r != null ? r.bounds : new Bounds(transform.position, Vector3.zero);
			}
		}

		internal static Bounds WorldBounds(Transform t, Bounds local)
		{
			Matrix4x4 m = t.localToWorldMatrix;
			Vector3 c = local.center, e = local.extents;
			Bounds b = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(m.MultiplyPoint3x4(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
			return b;
		}

		internal bool Intersect(Ray ray, out RaycastHit hit)
		{
			hit = default;
			Bounds? local = LocalBox();
			Matrix4x4 toLocal = Matrix4x4.identity, toWorld = Matrix4x4.identity;
			Bounds box;
			if (local.HasValue)
			{
				toWorld = transform.localToWorldMatrix;
				if (Math.Abs(toWorld.determinant) < 1e-12f) return false;
				toLocal = toWorld.inverse;
				box = local.Value;
			}
			else box = bounds;
			Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyVector(ray.direction);
			Vector3 min = box.min, max = box.max;
			float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < min[i] || o[i] > max[i]) return false;
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				float s = -1f;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
				if (t1 > tNear) { tNear = t1; axis = i; sign = s; }
				if (t2 < tFar) tFar = t2;
				if (tNear > tFar || tFar < 0f) return false;
			}
			float t = tNear;
			// As in the engine, a ray that starts inside a collider does not hit it.
			if (t < 0f || axis < 0) return false;
			Vector3 n = Vector3.zero;
			n[axis] = sign;
			n = toLocal.transpose.MultiplyVector(n).normalized;
			hit.hitCollider = this;
			hit.distance = t;
			hit.point = ray.origin + ray.direction * t;
			hit.normal = n;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override void OnAttach()
		{
			base.OnAttach();
			Mesh m = GetComponent<MeshFilter>()?.sharedMesh;
			if (m != null)
			{
				center = m.bounds.center;
				size = m.bounds.size;
			}
		}

		internal override Bounds? LocalBox() => new Bounds(center, size);
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		internal override void OnAttach()
		{
			base.OnAttach();
			if (sharedMesh == null) sharedMesh = GetComponent<MeshFilter>()?.sharedMesh;
		}

		/// <summary>
		/// A MeshCollider is hit-tested as its mesh's bounding box here, while Unity tests the
		/// mesh's triangles, so rays can hit empty corners of the box.
		/// </summary>
		internal override Bounds? LocalBox() => sharedMesh != null ? sharedMesh.bounds : (Bounds?)null;
	}

	public class WheelCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override Bounds? LocalBox() => new Bounds(center, Vector3.one * (2f * radius));
	}

	/// <summary>
	/// Rigidbody only stores freezeRotation here; unlike Unity, no body is simulated, and mass,
	/// velocity and forces are absent.
	/// </summary>
	public class Rigidbody : Component
	{
		public bool freezeRotation { get; set; }
	}
}
