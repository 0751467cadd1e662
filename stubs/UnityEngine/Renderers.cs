// Stand-in for the Unity engine: renderers and MeshFilter (plain holders; bounds come from the mesh in world space).
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		[NonSerialized] bool instanced;

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
		public int sortingOrder { get; set; }
		/// <summary>
		/// This only checks enabled and active state. Unity's isVisible is true only when some
		/// camera actually renders the renderer, so here an off-screen renderer still counts as
		/// visible.
		/// </summary>
		public bool isVisible => enabled && gameObject.activeInHierarchy;

		public Material sharedMaterial
		{
			get => shared.Length > 0 ? shared[0] : null;
			set
			{
				if (shared.Length == 0) shared = new Material[1];
				else shared = (Material[])shared.Clone();
				shared[0] = value;
				instanced = false;
			}
		}

		public Material[] sharedMaterials
		{
			get => (Material[])shared.Clone();
			set
			{
				shared = value == null ? new Material[0] : (Material[])value.Clone();
				instanced = false;
			}
		}

		/// <summary>Like Unity: the first read makes the renderer's own copies of its materials.</summary>
		public Material material
		{
			get
			{
				Instance();
				return shared.Length > 0 ? shared[0] : null;
			}
			set => sharedMaterial = value;
		}

		public Material[] materials
		{
			get
			{
				Instance();
				return (Material[])shared.Clone();
			}
			set => sharedMaterials = value;
		}

		void Instance()
		{
			if (instanced) return;
			instanced = true;
			if (shared.Length == 0) shared = new[] { new Material(Shader.Find("Standard")) };
			shared = (Material[])shared.Clone();
			for (int i = 0; i < shared.Length; i++)
				if (shared[i] != null)
				{
					string n = shared[i].name;
					shared[i] = new Material(shared[i]) { name = n + " (Instance)" };
				}
		}

		internal virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;

		public Bounds bounds
		{
			get
			{
				Mesh m = BoundsMesh;
				return m != null ? Collider.WorldBounds(transform, m.bounds) : new Bounds(transform.position, Vector3.zero);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }

		Bounds? local;

		internal override Mesh BoundsMesh => sharedMesh;

		public Bounds localBounds
		{
			get => local ?? (sharedMesh != null ? sharedMesh.bounds : new Bounds());
			set => local = value;
		}

		/// <summary>
		/// The shared mesh is copied as it is, and bones and rootBone are ignored. Unity's BakeMesh
		/// writes the current skinned pose instead.
		/// </summary>
		public void BakeMesh(Mesh mesh)
		{
			if (sharedMesh == null) return;
			mesh.Clear();
			mesh.vertices = sharedMesh.vertices;
			mesh.normals = sharedMesh.normals;
			mesh.tangents = sharedMesh.tangents;
			mesh.uv = sharedMesh.uv;
			mesh.colors = sharedMesh.colors;
			mesh.subMeshCount = sharedMesh.subMeshCount;
			for (int i = 0; i < sharedMesh.subMeshCount; i++) mesh.SetTriangles(sharedMesh.GetTriangles(i), i);
		}
	}

	public class MeshFilter : Component
	{
		Mesh shared;
		[NonSerialized] bool instanced;

		public Mesh sharedMesh
		{
			get => shared;
			set
			{
				shared = value;
				instanced = false;
			}
		}

		/// <summary>Like Unity: the first read makes this filter's own copy of the shared mesh (or a new empty mesh).</summary>
		public Mesh mesh
		{
			get
			{
				if (!instanced || shared == null)
				{
					if (shared == null) shared = new Mesh();
					else
					{
						Mesh copy = (Mesh)shared.ShallowCopy();
						copy.name = shared.name + " Instance";
						shared = copy;
					}
					instanced = true;
				}
				return shared;
			}
			set
			{
				shared = value;
				instanced = true;
			}
		}
	}
}
