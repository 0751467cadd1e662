// Stand-in for the RageSpline plugin: builds a real mesh from the closed curve (filled by ear clipping, or an outline ribbon), optionally extruded.
using System.Collections.Generic;
using UnityEngine;

public class RageSpline : MonoBehaviour
{
	public enum Fill { none, solid, gradient, landscape, SELF_INTERSECTING_LOOPS, NONE = none }

	public enum Outline { None, ALL_LOOPS, INDEX }

	public RageCurve spline = new RageCurve();
	public float extrudeDepth;
	public float outlineWidth = 0.1f;
	public Color fillColor1 = Color.black;
	public Color fillColor2 = Color.white;
	public Color outlineColor1 = Color.black;

	public Vector3[] rageMeshVerts = new Vector3[0];
	public int[] rageMeshTris = new int[0];
	public Vector2[] rageMeshUVs = new Vector2[0];

	private Fill fill = Fill.solid;
	private Outline outline = Outline.None;
	private int vertexCount = 32;

	public Fill GetFill() { return fill; }
	public void SetFill(Fill value) { fill = value; }
	public void SetOutline(Outline value) { outline = value; }
	public int GetVertexCount() { return vertexCount; }
	public void SetVertexCount(int count) { vertexCount = Mathf.Max(1, count); }
	public void SetExtrustionDepth(float depth) { extrudeDepth = Mathf.Max(0f, depth); }
	public Color GetFillColor1() { return fillColor1; }
	public Color GetFillColor2() { return fillColor2; }
	public Color GetOutlineColor1() { return outlineColor1; }

	// Mesh layout: front-face vertices first (the outline in curve order, z = 0, facing -z); when
	// extruded, the back face (z = extrudeDepth) and then 6 vertices per side edge follow, so the
	// outline is the first eighth of the vertices.
	public void RefreshMesh()
	{
		List<List<Vector2>> loops = new List<List<Vector2>>();
		List<int> capTris = new List<int>();
		int points = spline != null && spline.points != null ? spline.points.Length : 0;
		List<Vector2> curve = points > 1 ? spline.Sample(Mathf.Max(1, vertexCount / points)) : new List<Vector2>();
		if (Area(curve) < 0f)
		{
			curve.Reverse();
		}
		if (curve.Count >= 3 && fill != Fill.none)
		{
			loops.Add(curve);
			capTris.AddRange(Triangulate(curve));
		}
		else if (curve.Count >= 2 && outline != Outline.None)
		{
			List<Vector2> outer = new List<Vector2>();
			List<Vector2> inner = new List<Vector2>();
			int n = curve.Count;
			for (int i = 0; i < n; i++)
			{
				Vector2 tangent = (curve[(i + 1) % n] - curve[(i + n - 1) % n]).normalized;
				Vector2 normal = new Vector2(tangent.y, -tangent.x) * (outlineWidth * 0.5f);
				outer.Add(curve[i] + normal);
				inner.Add(curve[i] - normal);
			}
			for (int i = 0; i < n; i++)
			{
				int j = (i + 1) % n;
				capTris.AddRange(new[] { i, j, n + j, i, n + j, n + i });
			}
			inner.Reverse();
			for (int i = 0; i < capTris.Count; i++)
			{
				if (capTris[i] >= n)
				{
					capTris[i] = n + (n - 1 - (capTris[i] - n));
				}
			}
			loops.Add(outer);
			loops.Add(inner);
		}
		BuildMesh(loops, capTris);
		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter == null)
		{
			filter = gameObject.AddComponent<MeshFilter>();
		}
		// No vertex colours are written here, so fill and outline colours never reach the mesh,
		// while RageSpline colours its vertices with them.
		Mesh mesh = new Mesh();
		mesh.vertices = rageMeshVerts;
		mesh.uv = rageMeshUVs;
		mesh.triangles = rageMeshTris;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		filter.sharedMesh = mesh;
	}

	private void BuildMesh(List<List<Vector2>> loops, List<int> capTris)
	{
		List<Vector2> cap = new List<Vector2>();
		foreach (List<Vector2> loop in loops)
		{
			cap.AddRange(loop);
		}
		int m = cap.Count;
		bool extruded = extrudeDepth > 0f && m > 0;
		List<Vector3> verts = new List<Vector3>(extruded ? 8 * m : m);
		List<int> tris = new List<int>();
		foreach (Vector2 p in cap)
		{
			verts.Add(new Vector3(p.x, p.y, 0f));
		}
		// Cap triangles are counter-clockwise in x/y; reversed they face -z.
		for (int i = 0; i < capTris.Count; i += 3)
		{
			tris.Add(capTris[i]);
			tris.Add(capTris[i + 2]);
			tris.Add(capTris[i + 1]);
		}
		if (extruded)
		{
			foreach (Vector2 p in cap)
			{
				verts.Add(new Vector3(p.x, p.y, extrudeDepth));
			}
			for (int i = 0; i < capTris.Count; i++)
			{
				tris.Add(m + capTris[i]);
			}
			foreach (List<Vector2> loop in loops)
			{
				for (int i = 0; i < loop.Count; i++)
				{
					Vector2 a = loop[i], b = loop[(i + 1) % loop.Count];
					Vector3 af = new Vector3(a.x, a.y, 0f), bf = new Vector3(b.x, b.y, 0f);
					Vector3 ab = new Vector3(a.x, a.y, extrudeDepth), bb = new Vector3(b.x, b.y, extrudeDepth);
					int start = verts.Count;
					verts.AddRange(new[] { af, bf, bb, af, bb, ab });
					for (int k = 0; k < 6; k++)
					{
						tris.Add(start + k);
					}
				}
			}
		}
		rageMeshVerts = verts.ToArray();
		rageMeshTris = tris.ToArray();
		rageMeshUVs = new Vector2[rageMeshVerts.Length];
		if (m > 0)
		{
			Vector2 min = cap[0], max = cap[0];
			foreach (Vector2 p in cap)
			{
				min = Vector2.Min(min, p);
				max = Vector2.Max(max, p);
			}
			Vector2 size = max - min;
			for (int i = 0; i < rageMeshVerts.Length; i++)
			{
				rageMeshUVs[i] = new Vector2(size.x > 0f ? (rageMeshVerts[i].x - min.x) / size.x : 0f, size.y > 0f ? (rageMeshVerts[i].y - min.y) / size.y : 0f);
			}
		}
	}

	private static float Area(List<Vector2> polygon)
	{
		float area = 0f;
		for (int i = 0; i < polygon.Count; i++)
		{
			Vector2 a = polygon[i], b = polygon[(i + 1) % polygon.Count];
			area += a.x * b.y - b.x * a.y;
		}
		return area * 0.5f;
	}

	// Ear clipping of a counter-clockwise polygon; when no ear is found (crossing edges) the next
	// corner is cut anyway so every vertex is used.
	private static List<int> Triangulate(List<Vector2> polygon)
	{
		List<int> result = new List<int>();
		List<int> remaining = new List<int>();
		for (int i = 0; i < polygon.Count; i++)
		{
			remaining.Add(i);
		}
		int guard = 0;
		while (remaining.Count > 3 && guard < polygon.Count * polygon.Count + 10)
		{
			guard++;
			int n = remaining.Count;
			int ear = -1;
			for (int i = 0; i < n && ear < 0; i++)
			{
				Vector2 a = polygon[remaining[(i + n - 1) % n]], b = polygon[remaining[i]], c = polygon[remaining[(i + 1) % n]];
				if (Cross(a, b, c) <= 0f)
				{
					continue;
				}
				bool inside = false;
				for (int j = 0; j < n && !inside; j++)
				{
					int v = remaining[j];
					if (v == remaining[(i + n - 1) % n] || v == remaining[i] || v == remaining[(i + 1) % n])
					{
						continue;
					}
					inside = InTriangle(polygon[v], a, b, c);
				}
				if (!inside)
				{
					ear = i;
				}
			}
			if (ear < 0)
			{
				ear = 0;
			}
			result.Add(remaining[(ear + n - 1) % n]);
			result.Add(remaining[ear]);
			result.Add(remaining[(ear + 1) % n]);
			remaining.RemoveAt(ear);
		}
		if (remaining.Count == 3)
		{
			result.AddRange(remaining);
		}
		return result;
	}

	private static float Cross(Vector2 a, Vector2 b, Vector2 c)
	{
		return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
	}

	private static bool InTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
	{
		return Cross(a, b, p) >= 0f && Cross(b, c, p) >= 0f && Cross(c, a, p) >= 0f;
	}

	public void DestroyMesh()
	{
		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter != null && filter.sharedMesh != null)
		{
			Destroy(filter.sharedMesh);
			filter.sharedMesh = null;
		}
	}

	// No physics colliders are made, so there are none to remove.
	public void DestroyPhysicsChildren()
	{
	}
}
