// Stand-in for the MeshHelper script: subdivides every triangle of a mesh into level x level smaller ones.
using System.Collections.Generic;
using UnityEngine;

public class MeshHelper : MonoBehaviour
{
	public void Subdivide(Mesh mesh, int level)
	{
		if (mesh == null || level < 2)
		{
			return;
		}
		Vector3[] verts = mesh.vertices;
		Vector2[] uv = mesh.uv;
		bool hasUV = uv.Length == verts.Length;
		int[] tris = mesh.triangles;
		List<Vector3> newVerts = new List<Vector3>();
		List<Vector2> newUV = new List<Vector2>();
		List<int> newTris = new List<int>();
		for (int t = 0; t + 2 < tris.Length; t += 3)
		{
			int a = tris[t], b = tris[t + 1], c = tris[t + 2];
			int start = newVerts.Count;
			// Grid point (i, j) lies at a + (b - a) * i / level + (c - a) * j / level, i + j <= level.
			for (int i = 0; i <= level; i++)
			{
				for (int j = 0; j <= level - i; j++)
				{
					float u = i / (float)level, v = j / (float)level, w = 1f - u - v;
					newVerts.Add(verts[a] * w + verts[b] * u + verts[c] * v);
					newUV.Add(hasUV ? uv[a] * w + uv[b] * u + uv[c] * v : Vector2.zero);
				}
			}
			for (int i = 0; i < level; i++)
			{
				for (int j = 0; j < level - i; j++)
				{
					int p = start + GridIndex(i, j, level);
					int pb = start + GridIndex(i + 1, j, level);
					int pc = start + GridIndex(i, j + 1, level);
					newTris.AddRange(new[] { p, pb, pc });
					if (j < level - i - 1)
					{
						int pbc = start + GridIndex(i + 1, j + 1, level);
						newTris.AddRange(new[] { pb, pbc, pc });
					}
				}
			}
		}
		mesh.Clear();
		mesh.vertices = newVerts.ToArray();
		if (hasUV)
		{
			mesh.uv = newUV.ToArray();
		}
		mesh.triangles = newTris.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}

	private static int GridIndex(int i, int j, int level)
	{
		// Rows i = 0..level hold level + 1 - i points each.
		return i * (level + 1) - i * (i - 1) / 2 + j;
	}
}
