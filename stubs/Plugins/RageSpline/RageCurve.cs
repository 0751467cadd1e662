// Stand-in for the RageSpline plugin: a closed bezier curve, sampled into an outline.
using System.Collections.Generic;
using UnityEngine;

public class RageCurve
{
	public RageSplinePoint[] points = new RageSplinePoint[0];

	public RageCurve()
	{
	}

	// controls holds the in-handle of point i at 2i and its out-handle at 2i + 1.
	public RageCurve(Vector3[] pts, Vector3[] controls, bool[] natural, float[] widths)
	{
		points = new RageSplinePoint[pts.Length];
		for (int i = 0; i < pts.Length; i++)
		{
			points[i] = new RageSplinePoint(pts[i],
				controls != null && 2 * i < controls.Length ? controls[2 * i] : Vector3.zero,
				controls != null && 2 * i + 1 < controls.Length ? controls[2 * i + 1] : Vector3.zero,
				widths != null && i < widths.Length ? widths[i] : 1f,
				natural != null && i < natural.Length && natural[i]);
		}
	}

	// Point t (0..1) along the segment from point i to the next one.
	public Vector3 GetSegmentPoint(int i, float t)
	{
		RageSplinePoint a = points[i];
		RageSplinePoint b = points[(i + 1) % points.Length];
		Vector3 p0 = a.point, p1 = a.point + a.outCtrl, p2 = b.point + b.inCtrl, p3 = b.point;
		float u = 1f - t;
		return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
	}

	private bool IsStraight(int i)
	{
		return points[i].outCtrl == Vector3.zero && points[(i + 1) % points.Length].inCtrl == Vector3.zero;
	}

	// The closed outline as 2D points: straight segments give their start point only, curved ones
	// `perCurve` evenly spaced samples; repeated points are dropped.
	public List<Vector2> Sample(int perCurve)
	{
		List<Vector2> outline = new List<Vector2>();
		int n = points == null ? 0 : points.Length;
		for (int i = 0; i < n; i++)
		{
			int steps = IsStraight(i) ? 1 : Mathf.Max(1, perCurve);
			for (int s = 0; s < steps; s++)
			{
				Vector3 p = GetSegmentPoint(i, s / (float)steps);
				Vector2 q = new Vector2(p.x, p.y);
				if (outline.Count == 0 || (outline[outline.Count - 1] - q).sqrMagnitude > 1e-12f)
				{
					outline.Add(q);
				}
			}
		}
		while (outline.Count > 1 && (outline[0] - outline[outline.Count - 1]).sqrMagnitude <= 1e-12f)
		{
			outline.RemoveAt(outline.Count - 1);
		}
		return outline;
	}

	// True when two non-neighbouring edges of the sampled outline cross.
	public bool HasIntersectingLines()
	{
		List<Vector2> outline = Sample(8);
		int n = outline.Count;
		for (int i = 0; i < n; i++)
		{
			Vector2 a = outline[i], b = outline[(i + 1) % n];
			for (int j = i + 2; j < n; j++)
			{
				if (i == 0 && j == n - 1)
				{
					continue;
				}
				if (SegmentsCross(a, b, outline[j], outline[(j + 1) % n]))
				{
					return true;
				}
			}
		}
		return false;
	}

	private static float Cross(Vector2 o, Vector2 a, Vector2 b)
	{
		return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
	}

	private static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
	{
		float d1 = Cross(c, d, a), d2 = Cross(c, d, b), d3 = Cross(a, b, c), d4 = Cross(a, b, d);
		return ((d1 > 0f && d2 < 0f) || (d1 < 0f && d2 > 0f)) && ((d3 > 0f && d4 < 0f) || (d3 < 0f && d4 > 0f));
	}
}
