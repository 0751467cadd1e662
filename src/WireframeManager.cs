using UnityEngine;

public static class WireframeManager
{
	/// <summary>
	/// Destroys the wireframe objects ("collision_mesh" children, see ViewShape.AddWireframeObject)
	/// drawn from mesh.
	/// </summary>
	public static void DestroyWireMesh(Mesh mesh)
	{
		if (mesh == null)
		{
			return;
		}

		foreach (MeshFilter filter in Object.FindObjectsOfType<MeshFilter>())
		{
			if (filter.name == "collision_mesh" && filter.sharedMesh == mesh)
			{
				Object.Destroy(filter.gameObject);
			}
		}
	}
}
