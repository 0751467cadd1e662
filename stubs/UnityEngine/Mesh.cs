// Stand-in for the Unity engine: mesh data (vertex channels, sub-meshes, bounds, normals, combining).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Mesh data held as per-vertex channel arrays plus a list of index arrays, one per sub-mesh,
	/// with every getter and setter copying arrays in or out. The vertices setter resizes the
	/// non-empty channels to the new count. The triangle setters check indices against the current
	/// vertices and then recompute the bounds, so vertices must be set before triangles.
	/// CombineMeshes rebuilds every channel after calling Clear.
	/// </summary>
	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Vector2[] m_UV = new Vector2[0];
		Color[] m_Colors = new Color[0];
		List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
		Bounds m_Bounds;

		public Mesh() { }

		public int vertexCount => m_Vertices.Length;
		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

		// Getters hand out copies, as Unity does.
		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				Vector3[] v = value ?? new Vector3[0];
				if (v.Length != m_Vertices.Length)
				{
					m_Normals = Resize(m_Normals, v.Length);
					m_Tangents = Resize(m_Tangents, v.Length);
					m_UV = Resize(m_UV, v.Length);
					m_Colors = Resize(m_Colors, v.Length);
				}
				m_Vertices = (Vector3[])v.Clone();
			}
		}

		static T[] Resize<T>(T[] a, int n)
		{
			if (a.Length == 0) return a;
			Array.Resize(ref a, n);
			return a;
		}

		T[] Channel<T>(T[] value, string name)
		{
			if (value == null || value.Length == 0) return new T[0];
			if (value.Length != m_Vertices.Length)
			{
				Debug.LogError("Mesh." + name + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
				return null;
			}
			return (T[])value.Clone();
		}

		public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = Channel(value, "normals") ?? m_Normals; } }
		public Vector4[] tangents { get { return (Vector4[])m_Tangents.Clone(); } set { m_Tangents = Channel(value, "tangents") ?? m_Tangents; } }
		public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = Channel(value, "uv") ?? m_UV; } }
		public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = Channel(value, "colors") ?? m_Colors; } }

		public int subMeshCount
		{
			get { return m_SubMeshes.Count; }
			set
			{
				value = Math.Max(1, value);
				m_SubMeshes = new List<int[]>(m_SubMeshes);	// never change a list a shallow copy may share
				while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
				while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
			}
		}

		// all sub-meshes one after the other; setting makes a single sub-mesh and recalculates the bounds
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] s in m_SubMeshes) all.AddRange(s);
				return all.ToArray();
			}
			set
			{
				if (!CheckIndices(value)) return;
				m_SubMeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() };
				RecalculateBounds();
			}
		}

		bool CheckIndices(int[] t)
		{
			if (t == null) t = new int[0];
			if (t.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return false; }
			foreach (int i in t)
				if (i < 0 || i >= m_Vertices.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + t.Length + ", VertexCount: " + m_Vertices.Length); return false; }
			return true;
		}

		public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();

		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh < 0 || submesh >= m_SubMeshes.Count) { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; }
			if (!CheckIndices(triangles)) return;
			m_SubMeshes = new List<int[]>(m_SubMeshes);
			m_SubMeshes[submesh] = (int[])(triangles ?? new int[0]).Clone();
			RecalculateBounds();
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_UV = new Vector2[0];
			m_Colors = new Color[0];
			m_SubMeshes = new List<int[]> { new int[0] };
			m_Bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
			Vector3 lo = m_Vertices[0], hi = m_Vertices[0];
			foreach (Vector3 v in m_Vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
			Bounds b = new Bounds();
			b.SetMinMax(lo, hi);
			m_Bounds = b;
		}

		// area-weighted face normals summed per vertex
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			foreach (int[] s in m_SubMeshes)
				for (int i = 0; i + 2 < s.Length; i += 3)
				{
					Vector3 a = m_Vertices[s[i]], b = m_Vertices[s[i + 1]], c = m_Vertices[s[i + 2]];
					Vector3 f = Vector3.Cross(b - a, c - a);
					n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}

		/// <summary>
		/// This is an empty body here, while Unity's Optimize reorders vertex and index data for
		/// rendering.
		/// </summary>
		public void Optimize() { }

		public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) { CombineMeshes(combine, mergeSubMeshes, true); }

		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			bool hasN = false, hasT = false, hasUV = false, hasC = false;
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null) continue;
				hasN |= ci.mesh.m_Normals.Length > 0; hasT |= ci.mesh.m_Tangents.Length > 0; hasUV |= ci.mesh.m_UV.Length > 0;
				hasC |= ci.mesh.m_Colors.Length > 0;
			}
			List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
			List<Vector4> t = new List<Vector4>();
			List<Vector2> uv0 = new List<Vector2>();
			List<Color> col = new List<Color>();
			List<int[]> subs = new List<int[]>();
			List<int> merged = new List<int>();
			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				if (m == null) continue;
				Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
				Matrix4x4 nmat = mat.inverse.transpose;
				int baseIndex = v.Count, count = m.m_Vertices.Length;
				for (int i = 0; i < count; i++)
				{
					v.Add(mat.MultiplyPoint3x4(m.m_Vertices[i]));
					if (hasN) n.Add(m.m_Normals.Length > 0 ? nmat.MultiplyVector(m.m_Normals[i]).normalized : Vector3.zero);
					if (hasT)
					{
						Vector4 tg = m.m_Tangents.Length > 0 ? m.m_Tangents[i] : Vector4.zero;
						Vector3 d = mat.MultiplyVector(new Vector3(tg.x, tg.y, tg.z)).normalized;
						t.Add(new Vector4(d.x, d.y, d.z, tg.w));
					}
					if (hasUV) uv0.Add(m.m_UV.Length > 0 ? m.m_UV[i] : Vector2.zero);
					if (hasC) col.Add(m.m_Colors.Length > 0 ? m.m_Colors[i] : Color.white);
				}
				int sub = Mathf.Clamp(ci.subMeshIndex, 0, m.m_SubMeshes.Count - 1);
				int[] src = m.m_SubMeshes[sub];
				int[] idx = new int[src.Length];
				for (int i = 0; i < src.Length; i++) idx[i] = src[i] + baseIndex;
				if (mat.determinant < 0f)
					for (int i = 0; i + 2 < idx.Length; i += 3) { int k = idx[i + 1]; idx[i + 1] = idx[i + 2]; idx[i + 2] = k; }
				if (mergeSubMeshes) merged.AddRange(idx); else subs.Add(idx);
			}
			Clear();
			m_Vertices = v.ToArray();
			m_Normals = n.ToArray();
			m_Tangents = t.ToArray();
			m_UV = uv0.ToArray();
			m_Colors = col.ToArray();
			m_SubMeshes = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : (subs.Count > 0 ? subs : new List<int[]> { new int[0] });
			RecalculateBounds();
		}
	}
}
