// Stand-in for the TTFText plugin: 3D text as block letters, one box per visible character, written to the object's MeshFilter.
using System.Collections.Generic;
using UnityEngine;

public class TTFText : MonoBehaviour
{
	public string Text = "";
	public string FontId = "";
	public float Size = 1f;
	public float Depth = 0.25f;
	// One outline per visible character, then an empty closing one.
	public TTFTextOutline[] outlines = new TTFTextOutline[0];

	private const float CharWidth = 0.6f;
	private const float Advance = 0.7f;
	private const float LineHeight = 1.2f;

	// Mesh layout: the four front corners of every character first (in outline order), then the
	// back corners, then four vertices per side face.
	public void RebuildMesh()
	{
		List<Vector2[]> boxes = new List<Vector2[]>();
		float x = 0f, y = 0f;
		foreach (char c in Text ?? string.Empty)
		{
			if (c == '\n')
			{
				x = 0f;
				y -= LineHeight * Size;
				continue;
			}
			if (!char.IsWhiteSpace(c))
			{
				float w = CharWidth * Size, h = Size;
				boxes.Add(new[] { new Vector2(x, y), new Vector2(x + w, y), new Vector2(x + w, y + h), new Vector2(x, y + h) });
			}
			x += Advance * Size;
		}
		int k = boxes.Count;
		List<Vector3> verts = new List<Vector3>(24 * k);
		List<int> tris = new List<int>();
		outlines = new TTFTextOutline[k + 1];
		for (int i = 0; i < k; i++)
		{
			TTFTextOutline.Boundary boundary = new TTFTextOutline.Boundary();
			foreach (Vector2 p in boxes[i])
			{
				verts.Add(new Vector3(p.x, p.y, 0f));
				boundary.points.Add(new Vector3(p.x, p.y, 0f));
			}
			outlines[i] = new TTFTextOutline { boundaries = new[] { boundary } };
			int f = 4 * i;
			tris.AddRange(new[] { f, f + 2, f + 1, f, f + 3, f + 2 });
		}
		outlines[k] = new TTFTextOutline();
		for (int i = 0; i < k; i++)
		{
			int b = verts.Count;
			foreach (Vector2 p in boxes[i])
			{
				verts.Add(new Vector3(p.x, p.y, Depth * Size));
			}
			tris.AddRange(new[] { b, b + 1, b + 2, b, b + 2, b + 3 });
		}
		for (int i = 0; i < k; i++)
		{
			for (int e = 0; e < 4; e++)
			{
				Vector2 a = boxes[i][e], c = boxes[i][(e + 1) % 4];
				int s = verts.Count;
				verts.Add(new Vector3(a.x, a.y, 0f));
				verts.Add(new Vector3(c.x, c.y, 0f));
				verts.Add(new Vector3(c.x, c.y, Depth * Size));
				verts.Add(new Vector3(a.x, a.y, Depth * Size));
				tris.AddRange(new[] { s, s + 1, s + 2, s, s + 2, s + 3 });
			}
		}
		Vector2[] uv = new Vector2[verts.Count];
		float width = Mathf.Max(x, 0.0001f);
		for (int i = 0; i < uv.Length; i++)
		{
			uv[i] = new Vector2(verts[i].x / width, verts[i].y / Size);
		}
		Mesh mesh = new Mesh();
		mesh.vertices = verts.ToArray();
		mesh.uv = uv;
		mesh.triangles = tris.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter == null)
		{
			filter = gameObject.AddComponent<MeshFilter>();
		}
		filter.sharedMesh = mesh;
	}
}
