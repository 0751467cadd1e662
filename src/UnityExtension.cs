using UnityEngine;

public static class UnityExtension
{
	/// <summary>
	/// Depth-first search of the descendants of parent for one named name; null when there is none.
	/// </summary>
	public static GameObject GetChildByName(this GameObject parent, string name)
	{
		foreach (Transform child in parent.transform)
		{
			if (child.name == name)
			{
				return child.gameObject;
			}

			GameObject found = GetChildByName(child.gameObject, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// The first T on the object itself or, going up, on one of its ancestors; null when none has one.
	/// </summary>
	public static T FirstAncestorOfType<T>(this GameObject child) where T : Component
	{
		for (Transform current = child.transform; current != null; current = current.parent)
		{
			T found = current.GetComponent<T>();
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}
}
