// Stand-in for the CSG and BooleanRT plugins (shared part): plain mesh booleans (union joins meshes, subtraction and intersection keep triangles by where their centres lie against the others' bounds).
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

	private static bool Inside(GameObject go, Vector3 worldPoint) => MeshOf(go).bounds.Contains(go.transform.InverseTransformPoint(worldPoint));

	// What the CSG library makes into target from target (objects[0]) and the rest, in target's local space: for a subtraction the
	// rest less target (its triangles outside target, and target's inside them as the cut's walls), for an intersection each one's
	// triangles inside all the others, for a union all of them.
	internal static void Combine(GameObject target, IList<GameObject> objects, Op op)
	{
		List<GameObject> parts = new List<GameObject> { target };
		foreach (GameObject go in objects)
		{
			if (go != null && MeshOf(go) != null && !parts.Contains(go)) parts.Add(go);
		}
		if (MeshOf(target) == null) return;
		Transform t = target.transform;
		List<Vector3> verts = new List<Vector3>();
		List<int> tris = new List<int>();
		foreach (GameObject part in parts)
		{
			Mesh mesh = MeshOf(part);
			Vector3[] pv = mesh.vertices;
			int[] pt = mesh.triangles;
			for (int i = 0; i + 2 < pt.Length; i += 3)
			{
				Vector3 centre = part.transform.TransformPoint((pv[pt[i]] + pv[pt[i + 1]] + pv[pt[i + 2]]) / 3f);
				bool keep = op == Op.Union
					|| (op == Op.Subtract ? (part == target ? parts.Exists(o => o != target && Inside(o, centre)) : !Inside(target, centre))
					: parts.TrueForAll(o => o == part || Inside(o, centre)));
				if (!keep) continue;
				for (int k = 0; k < 3; k++)
				{
					tris.Add(verts.Count);
					verts.Add(t.InverseTransformPoint(part.transform.TransformPoint(pv[pt[i + k]])));
				}
			}
		}
		Mesh result = new Mesh();
		result.name = MeshOf(target).name;
		result.vertices = verts.ToArray();
		result.uv = new Vector2[verts.Count];
		result.triangles = tris.ToArray();
		result.RecalculateNormals();
		result.RecalculateBounds();
		target.GetComponent<MeshFilter>().sharedMesh = result;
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
