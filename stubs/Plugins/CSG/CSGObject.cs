// Stand-in for the CSG plugin: combines the meshes of the given objects (this one first) into this object's mesh (see MeshBoolean.Combine).
using System;
using System.Collections;
using UnityEngine;

public class CSGObject : MonoBehaviour
{
	// Does the work at once and returns an already finished routine, so it can be called directly
	// or run with StartCoroutine. progress gets 0 and 1; returning false at 0 cancels.
	public IEnumerator PerformCSG(CsgOperation.ECsgOperation operation, GameObject[] objects, Func<float, bool> progress)
	{
		if (progress == null || progress(0f))
		{
			MeshBoolean.Op op = operation == CsgOperation.ECsgOperation.ECO_Subtraction ? MeshBoolean.Op.Subtract
				: operation == CsgOperation.ECsgOperation.ECO_Intersection ? MeshBoolean.Op.Intersect : MeshBoolean.Op.Union;
			MeshBoolean.Combine(gameObject, objects ?? new GameObject[0], op);
			if (progress != null)
			{
				progress(1f);
			}
		}
		return new object[0].GetEnumerator();
	}
}
