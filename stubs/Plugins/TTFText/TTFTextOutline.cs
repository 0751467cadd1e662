// Stand-in for the TTFText plugin: the outline of one glyph, as closed boundaries of points.
using System.Collections.Generic;
using UnityEngine;

public class TTFTextOutline
{
	public class Boundary
	{
		public List<Vector3> points = new List<Vector3>();

		public int Count { get { return points.Count; } }
	}

	public Boundary[] boundaries = new Boundary[0];
}
