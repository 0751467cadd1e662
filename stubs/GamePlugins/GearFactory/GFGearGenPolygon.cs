// Stand-in for the Gear Factory plugin: builds the gear mesh (teeth around a circle, extruded by the thickness, optionally twisted).
using System.Collections.Generic;
using UnityEngine;

public class GFGearGenPolygon
{
	public void GenerateGear(GFGearGen gen)
	{
		List<Vector2> outline = Outline(gen);
		int m = outline.Count;
		float half = gen.thickness * 0.5f;
		Quaternion twist = Quaternion.Euler(0f, 0f, gen.twistAngle);
		List<Vector3> verts = new List<Vector3>();
		List<int> tris = new List<int>();
		// Front face (z = -half, facing -z): centre then outline; back face likewise, twisted.
		verts.Add(new Vector3(0f, 0f, -half));
		foreach (Vector2 p in outline)
		{
			verts.Add(new Vector3(p.x, p.y, -half));
		}
		verts.Add(new Vector3(0f, 0f, half));
		foreach (Vector2 p in outline)
		{
			verts.Add(twist * new Vector3(p.x, p.y, 0f) + new Vector3(0f, 0f, half));
		}
		for (int i = 0; i < m; i++)
		{
			int j = (i + 1) % m;
			tris.AddRange(new[] { 0, 1 + j, 1 + i });
			tris.AddRange(new[] { m + 1, m + 2 + i, m + 2 + j });
		}
		for (int i = 0; i < m; i++)
		{
			int j = (i + 1) % m;
			Vector3 af = verts[1 + i], bf = verts[1 + j], ab = verts[m + 2 + i], bb = verts[m + 2 + j];
			int start = verts.Count;
			verts.AddRange(new[] { af, bf, bb, af, bb, ab });
			for (int k = 0; k < 6; k++)
			{
				tris.Add(start + k);
			}
		}
		Vector2[] uv = new Vector2[verts.Count];
		float size = Mathf.Max(0.0001f, gen.radius * 2f);
		for (int i = 0; i < uv.Length; i++)
		{
			uv[i] = new Vector2(verts[i].x / size + 0.5f, verts[i].y / size + 0.5f);
		}
		Mesh mesh = new Mesh();
		mesh.name = "Gear";
		mesh.vertices = verts.ToArray();
		mesh.uv = uv;
		mesh.triangles = tris.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		MeshFilter filter = gen.GetComponent<MeshFilter>();
		if (filter == null)
		{
			filter = gen.gameObject.AddComponent<MeshFilter>();
		}
		filter.sharedMesh = mesh;
	}

	// Four corners per tooth, counter-clockwise: valley start and end on the root circle, tip start
	// and end on the outer circle.
	private static List<Vector2> Outline(GFGearGen gen)
	{
		int teeth = Mathf.Max(3, gen.numberOfTeeth);
		float pitch = gen.Pitch;
		float outer = Mathf.Max(0.01f, gen.radius);
		float root = Mathf.Clamp(gen.radius - gen.tipLength, outer * 0.1f, outer);
		float valleyHalf = Mathf.Clamp(gen.valleySize, 0.02f, 1f) * pitch * 0.25f;
		float tipHalf = Mathf.Clamp(gen.tipSize, 0.02f, 1f) * pitch * 0.25f;
		List<Vector2> outline = new List<Vector2>(teeth * 4);
		float last = float.MinValue;
		for (int i = 0; i < teeth; i++)
		{
			float a = i * pitch;
			float valley = a + gen.valleyAngleOffset;
			float tip = a + gen.TipCentre;
			float limit = (i + 1) * pitch + gen.valleyAngleOffset - valleyHalf;
			float[] angles = { valley - valleyHalf, valley + valleyHalf, tip - tipHalf, tip + tipHalf };
			float[] radii = { root, root, outer, outer };
			for (int k = 0; k < 4; k++)
			{
				// Corners are kept in order so the outline never folds back on itself.
				float angle = Mathf.Min(Mathf.Max(angles[k], last), limit);
				last = angle;
				float rad = angle * Mathf.Deg2Rad;
				outline.Add(new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * radii[k]);
			}
		}
		return outline;
	}
}
