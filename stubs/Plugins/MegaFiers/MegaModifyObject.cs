// Stand-in for the MegaFiers plugin: keeps the unmodified vertices of the object's mesh and writes the MegaBend results into it.
using UnityEngine;

public class MegaModifyObject : MonoBehaviour
{
	private Mesh _mesh;
	private Vector3[] _original;
	private Vector3[] _written;
	private string _settings;

	// The mesh was replaced or rebuilt: its current vertices become the unmodified ones.
	public void MeshUpdated()
	{
		_mesh = null;
	}

	private void LateUpdate()
	{
		MeshFilter filter = GetComponent<MeshFilter>();
		MegaBend[] bends = GetComponents<MegaBend>();
		if (filter == null || filter.sharedMesh == null || bends.Length == 0)
		{
			return;
		}
		Mesh mesh = filter.sharedMesh;
		Vector3[] current = mesh.vertices;
		bool changed = mesh != _mesh || _written == null || !SameVertices(current, _written);
		if (changed)
		{
			_mesh = mesh;
			_original = current;
		}
		string settings = "";
		foreach (MegaBend bend in bends)
		{
			settings += bend.Settings + ";";
		}
		if (!changed && settings == _settings)
		{
			return;
		}
		_settings = settings;
		float minX = float.MaxValue, maxX = float.MinValue;
		foreach (Vector3 v in _original)
		{
			minX = Mathf.Min(minX, v.x);
			maxX = Mathf.Max(maxX, v.x);
		}
		Vector3[] result = (Vector3[])_original.Clone();
		foreach (MegaBend bend in bends)
		{
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = bend.Map(result[i], minX, maxX);
			}
		}
		mesh.vertices = result;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		_written = result;
	}

	private static bool SameVertices(Vector3[] a, Vector3[] b)
	{
		if (a.Length != b.Length)
		{
			return false;
		}
		for (int i = 0; i < a.Length; i++)
		{
			if (a[i] != b[i])
			{
				return false;
			}
		}
		return true;
	}
}
