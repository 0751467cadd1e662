// Stand-in for the CSG and BooleanRT plugins (shared part): plain mesh booleans (union joins meshes, subtraction and intersection keep the first mesh's triangles by where their centres lie against the others' bounds).
using System.Collections.Generic;
using UnityEngine;

internal static class MeshBoolean
{
	internal enum Op { Union, Subtract, Intersect }

	private static Mesh MeshOf(GameObject go)
	{
		MeshFilter filter = go != null ? go.GetComponent<MeshFilter>() : null;
		return filter != null ? filter.sharedMesh : null;
	}

	// Writes the result into target's MeshFilter, in target's local space.
	internal static void Apply(GameObject target, IList<GameObject> operands, Op op)
	{
		Mesh baseMesh = MeshOf(target);
		if (baseMesh == null)
		{
			return;
		}
		List<GameObject> others = new List<GameObject>();
		foreach (GameObject go in operands)
		{
			if (go != null && go != target && MeshOf(go) != null && !others.Contains(go))
			{
				others.Add(go);
			}
		}
		Transform t = target.transform;
		List<Vector3> verts = new List<Vector3>(baseMesh.vertices);
		Vector2[] baseUV = baseMesh.uv;
		List<Vector2> uvs = new List<Vector2>(baseUV.Length == verts.Count ? baseUV : new Vector2[verts.Count]);
		List<int> tris = new List<int>();
		int[] baseTris = baseMesh.triangles;
		for (int i = 0; i + 2 < baseTris.Length; i += 3)
		{
			if (op != Op.Union)
			{
				Vector3 centre = t.TransformPoint((verts[baseTris[i]] + verts[baseTris[i + 1]] + verts[baseTris[i + 2]]) / 3f);
				bool insideAll = others.Count > 0, insideAny = false;
				foreach (GameObject other in others)
				{
					bool inside = MeshOf(other).bounds.Contains(other.transform.InverseTransformPoint(centre));
					insideAll &= inside;
					insideAny |= inside;
				}
				if ((op == Op.Subtract && insideAny) || (op == Op.Intersect && !insideAll))
				{
					continue;
				}
			}
			tris.Add(baseTris[i]);
			tris.Add(baseTris[i + 1]);
			tris.Add(baseTris[i + 2]);
		}
		if (op == Op.Union)
		{
			foreach (GameObject other in others)
			{
				Mesh mesh = MeshOf(other);
				int offset = verts.Count;
				Vector3[] otherVerts = mesh.vertices;
				Vector2[] otherUV = mesh.uv;
				for (int i = 0; i < otherVerts.Length; i++)
				{
					verts.Add(t.InverseTransformPoint(other.transform.TransformPoint(otherVerts[i])));
					uvs.Add(otherUV.Length == otherVerts.Length ? otherUV[i] : Vector2.zero);
				}
				foreach (int index in mesh.triangles)
				{
					tris.Add(offset + index);
				}
			}
		}
		Mesh result = new Mesh();
		result.name = baseMesh.name;
		result.vertices = verts.ToArray();
		result.uv = uvs.ToArray();
		result.triangles = tris.ToArray();
		result.RecalculateNormals();
		result.RecalculateBounds();
		target.GetComponent<MeshFilter>().sharedMesh = result;
	}
}
