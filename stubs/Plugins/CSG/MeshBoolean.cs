// Stand-in for the CSG and BooleanRT plugins (shared part): mesh booleans on BSP trees. Each mesh's triangles are cut where they
// cross the other's surface, and a piece is kept or dropped by which side of that surface it lies on, so the result is closed.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal static class MeshBoolean
{
	internal enum Op { Union, Subtract, Intersect }

	// How far from a plane a point may lie and still be on it; set from the operands' size for each operation.
	private static float eps = 1e-5f;

	private struct Vert
	{
		public Vector3 pos;
		public Vector2 uv;
	}

	// A convex, flat polygon with its plane.
	private class Poly
	{
		public List<Vert> verts;
		public Vector3 normal;
		public float dist;

		public Poly Flipped()
		{
			List<Vert> reversed = new List<Vert>(verts);
			reversed.Reverse();
			return new Poly { verts = reversed, normal = -normal, dist = -dist };
		}
	}

	// A node of a BSP tree: only its plane is needed, as the trees here only sort other polygons.
	private class Node
	{
		public Vector3 normal;
		public float dist;
		public Node front, back;
	}

	private const int On = 0, Front = 1, Back = 2, Spanning = 3;

	// Puts poly, or its pieces on each side, into the lists: one lying in the plane goes to coFront when it faces the same way.
	private static void Split(Vector3 normal, float dist, Poly poly, List<Poly> coFront, List<Poly> coBack, List<Poly> front, List<Poly> back)
	{
		int all = 0;
		int[] sides = new int[poly.verts.Count];
		for (int i = 0; i < sides.Length; i++)
		{
			float d = Vector3.Dot(normal, poly.verts[i].pos) - dist;
			sides[i] = d < -eps ? Back : d > eps ? Front : On;
			all |= sides[i];
		}
		if (all == On)
		{
			(Vector3.Dot(normal, poly.normal) > 0f ? coFront : coBack).Add(poly);
			return;
		}
		if (all != Spanning)
		{
			(all == Front ? front : back).Add(poly);
			return;
		}
		List<Vert> f = new List<Vert>(), b = new List<Vert>();
		for (int i = 0; i < sides.Length; i++)
		{
			int j = (i + 1) % sides.Length;
			Vert vi = poly.verts[i], vj = poly.verts[j];
			if (sides[i] != Back) f.Add(vi);
			if (sides[i] != Front) b.Add(vi);
			if ((sides[i] | sides[j]) == Spanning)
			{
				float t = (dist - Vector3.Dot(normal, vi.pos)) / Vector3.Dot(normal, vj.pos - vi.pos);
				Vert cut = new Vert { pos = vi.pos + (vj.pos - vi.pos) * t, uv = vi.uv + (vj.uv - vi.uv) * t };
				f.Add(cut);
				b.Add(cut);
			}
		}
		if (f.Count >= 3) front.Add(new Poly { verts = f, normal = poly.normal, dist = poly.dist });
		if (b.Count >= 3) back.Add(new Poly { verts = b, normal = poly.normal, dist = poly.dist });
	}

	private static Node Build(List<Poly> polys)
	{
		if (polys.Count == 0) return null;
		Node root = new Node();
		Stack<(Node, List<Poly>)> work = new Stack<(Node, List<Poly>)>();
		work.Push((root, polys));
		while (work.Count > 0)
		{
			(Node node, List<Poly> list) = work.Pop();
			node.normal = list[0].normal;
			node.dist = list[0].dist;
			List<Poly> f = new List<Poly>(), b = new List<Poly>(), inPlane = new List<Poly>();
			foreach (Poly p in list) Split(node.normal, node.dist, p, inPlane, inPlane, f, b);
			if (f.Count > 0) work.Push((node.front = new Node(), f));
			if (b.Count > 0) work.Push((node.back = new Node(), b));
		}
		return root;
	}

	// The pieces of polys outside the solid that tree bounds (one lying on its surface counts as outside when it faces the same way).
	private static List<Poly> Clip(Node tree, List<Poly> polys)
	{
		if (tree == null) return new List<Poly>(polys);
		List<Poly> kept = new List<Poly>();
		Stack<(Node, List<Poly>)> work = new Stack<(Node, List<Poly>)>();
		work.Push((tree, polys));
		while (work.Count > 0)
		{
			(Node node, List<Poly> list) = work.Pop();
			List<Poly> f = new List<Poly>(), b = new List<Poly>();
			foreach (Poly p in list) Split(node.normal, node.dist, p, f, b, f, b);
			if (node.front != null) work.Push((node.front, f));
			else kept.AddRange(f);
			if (node.back != null) work.Push((node.back, b));
		}
		return kept;
	}

	private static List<Poly> Flip(List<Poly> polys) => polys.ConvertAll(p => p.Flipped());

	// a and b joined: a outside b, and b outside a; where their faces meet in one plane facing the same way, a's is kept.
	private static List<Poly> Union(List<Poly> a, List<Poly> b)
	{
		Node ta = Build(a), tb = Build(b);
		List<Poly> result = Clip(tb, a);
		result.AddRange(Flip(Clip(ta, Flip(Clip(ta, b)))));
		return result;
	}

	private static Bounds BoundsOf(List<Poly> polys)
	{
		Bounds bounds = new Bounds(polys[0].verts[0].pos, Vector3.zero);
		foreach (Poly p in polys)
		{
			foreach (Vert v in p.verts) bounds.Encapsulate(v.pos);
		}
		return bounds;
	}

	// a op b; solids whose bounds don't meet only need joining, or leave a alone, or nothing.
	private static List<Poly> Solve(List<Poly> a, List<Poly> b, Op op)
	{
		if (a.Count == 0 || b.Count == 0 || !BoundsOf(a).Intersects(BoundsOf(b)))
		{
			if (op == Op.Intersect) return new List<Poly>();
			List<Poly> joined = new List<Poly>(a);
			if (op == Op.Union) joined.AddRange(b);
			return joined;
		}
		return op == Op.Union ? Union(a, b) : op == Op.Subtract ? Flip(Union(Flip(a), b)) : Flip(Union(Flip(a), Flip(b)));
	}

	private static Mesh MeshOf(GameObject go)
	{
		MeshFilter filter = go != null ? go.GetComponent<MeshFilter>() : null;
		return filter != null ? filter.sharedMesh : null;
	}

	// go's triangles as polygons in target's local space.
	private static List<Poly> PolysOf(GameObject go, Transform target)
	{
		Mesh mesh = MeshOf(go);
		Vector3[] pos = mesh.vertices;
		Vector2[] uv = mesh.uv;
		int[] tris = mesh.triangles;
		List<Poly> polys = new List<Poly>();
		for (int i = 0; i + 2 < tris.Length; i += 3)
		{
			List<Vert> verts = new List<Vert>();
			for (int k = 0; k < 3; k++)
			{
				int index = tris[i + k];
				verts.Add(new Vert { pos = target.InverseTransformPoint(go.transform.TransformPoint(pos[index])), uv = uv.Length == pos.Length ? uv[index] : Vector2.zero });
			}
			Vector3 normal = Vector3.Cross(verts[1].pos - verts[0].pos, verts[2].pos - verts[0].pos);
			if (normal.magnitude <= eps * eps) continue; // no area, so no plane
			normal = normal.normalized;
			polys.Add(new Poly { verts = verts, normal = normal, dist = Vector3.Dot(normal, verts[0].pos) });
		}
		return polys;
	}

	// firstCuts: the result is target less the others (else the others less target); union and intersection take them all.
	private static void Run(GameObject target, IList<GameObject> operands, Op op, bool firstCuts)
	{
		if (MeshOf(target) == null) return;
		List<GameObject> others = new List<GameObject>();
		foreach (GameObject go in operands)
		{
			if (go != null && go != target && MeshOf(go) != null && !others.Contains(go)) others.Add(go);
		}
		Transform t = target.transform;
		eps = 1e-5f;
		List<Poly> result = PolysOf(target, t);
		List<List<Poly>> parts = others.ConvertAll(go => PolysOf(go, t));
		Bounds all = new Bounds(Vector3.zero, Vector3.zero);
		foreach (List<Poly> part in parts.Prepend(result).Where(p => p.Count > 0)) all.Encapsulate(BoundsOf(part));
		eps = 1e-5f * Mathf.Max(1f, all.size.magnitude);
		if (op == Op.Subtract && !firstCuts)
		{
			List<Poly> cutter = result;
			result = new List<Poly>();
			foreach (List<Poly> part in parts) result = Solve(result, part, Op.Union);
			result = Solve(result, cutter, Op.Subtract);
		}
		else
		{
			foreach (List<Poly> part in parts) result = Solve(result, part, op);
		}
		List<Vector3> verts = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> tris = new List<int>();
		foreach (Poly p in result)
		{
			for (int k = 1; k + 1 < p.verts.Count; k++)
			{
				foreach (Vert v in new[] { p.verts[0], p.verts[k], p.verts[k + 1] })
				{
					tris.Add(verts.Count);
					verts.Add(v.pos);
					uvs.Add(v.uv);
				}
			}
		}
		Mesh mesh = new Mesh();
		mesh.name = MeshOf(target).name;
		mesh.vertices = verts.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = tris.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		target.GetComponent<MeshFilter>().sharedMesh = mesh;
	}

	// What the CSG library makes into target (objects[0]) from it and the rest, in target's local space: for a subtraction the rest
	// less target, for an intersection what lies inside them all, for a union all of them.
	internal static void Combine(GameObject target, IList<GameObject> objects, Op op) => Run(target, objects, op, false);

	// BooleanRT's: target less, within or joined with the operands, written into target's MeshFilter in its local space.
	internal static void Apply(GameObject target, IList<GameObject> operands, Op op) => Run(target, operands, op, true);
}
