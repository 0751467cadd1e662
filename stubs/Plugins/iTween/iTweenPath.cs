// Stand-in for the iTween plugin: a named list of path nodes that iTween.GetPath hands out.
using System.Collections.Generic;
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
	public string pathName = "";
	public List<Vector3> nodes = new List<Vector3>() { Vector3.zero, Vector3.zero };
	public int nodeCount { get { return nodes.Count; } }

	private static readonly Dictionary<string, iTweenPath> paths = new Dictionary<string, iTweenPath>();

	private void OnEnable()
	{
		if (!string.IsNullOrEmpty(pathName))
		{
			paths[pathName.ToLowerInvariant()] = this;
		}
	}

	private void OnDisable()
	{
		if (!string.IsNullOrEmpty(pathName) && paths.TryGetValue(pathName.ToLowerInvariant(), out iTweenPath p) && p == this)
		{
			paths.Remove(pathName.ToLowerInvariant());
		}
	}

	// The nodes of the path with that name (any case), or null when there is none.
	public static Vector3[] GetPath(string requestedName)
	{
		if (string.IsNullOrEmpty(requestedName))
		{
			return null;
		}
		if (!paths.TryGetValue(requestedName.ToLowerInvariant(), out iTweenPath path) || path == null)
		{
			path = null;
			foreach (iTweenPath candidate in FindObjectsOfType<iTweenPath>())
			{
				if (string.Equals(candidate.pathName, requestedName, System.StringComparison.OrdinalIgnoreCase))
				{
					path = candidate;
					break;
				}
			}
			if (path == null)
			{
				return null;
			}
		}
		return path.nodes.ToArray();
	}
}
