// Stand-in for the MeshExtrusion script: finds the boundary edges of a mesh (edges used by one triangle only).
using System.Collections.Generic;

public static class MeshExtrusion
{
	public class Edge
	{
		// The two vertices in the winding order of the triangle that owns the edge.
		public int[] vertexIndex = new int[2];
		public int[] faceIndex = new int[2];
	}

	public static Edge[] BuildManifoldEdges(int vertexCount, int[] triangles)
	{
		Dictionary<long, Edge> open = new Dictionary<long, Edge>();
		List<long> order = new List<long>();
		Dictionary<long, int> uses = new Dictionary<long, int>();
		for (int t = 0; t + 2 < triangles.Length; t += 3)
		{
			for (int k = 0; k < 3; k++)
			{
				int a = triangles[t + k], b = triangles[t + (k + 1) % 3];
				long key = a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
				if (!uses.ContainsKey(key))
				{
					uses[key] = 0;
					order.Add(key);
					Edge edge = new Edge();
					edge.vertexIndex[0] = a;
					edge.vertexIndex[1] = b;
					edge.faceIndex[0] = t / 3;
					edge.faceIndex[1] = t / 3;
					open[key] = edge;
				}
				else
				{
					open[key].faceIndex[1] = t / 3;
				}
				uses[key]++;
			}
		}
		List<Edge> result = new List<Edge>();
		foreach (long key in order)
		{
			if (uses[key] == 1)
			{
				result.Add(open[key]);
			}
		}
		return result.ToArray();
	}
}
