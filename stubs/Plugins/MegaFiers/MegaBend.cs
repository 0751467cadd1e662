// Stand-in for the MegaFiers plugin: a bend of the mesh along x, curving towards +y, by `angle` degrees over from..to.
using UnityEngine;

public class MegaBend : MonoBehaviour
{
	public float angle;
	public float from;
	public float to;
	public bool doRegion;
	public Vector3 Offset = Vector3.zero;

	private void Update()
	{
		// Modifiers are applied by the object's MegaModifyObject.
		if (GetComponent<MegaModifyObject>() == null)
		{
			gameObject.AddComponent<MegaModifyObject>();
		}
	}

	internal string Settings { get { return angle + "/" + from + "/" + to + "/" + doRegion + "/" + Offset; } }

	internal Vector3 Map(Vector3 v, float minX, float maxX)
	{
		float lo = doRegion ? from : minX, hi = doRegion ? to : maxX;
		float length = hi - lo;
		float radians = angle * Mathf.Deg2Rad;
		if (Mathf.Abs(radians) < 1e-5f || length <= 1e-6f)
		{
			return v;
		}
		Vector3 p = v - Offset;
		float xc = doRegion ? Mathf.Clamp(p.x, from, to) : p.x;
		float radius = length / radians;
		float theta = xc / radius;
		float r = radius - p.y;
		float sin = Mathf.Sin(theta), cos = Mathf.Cos(theta);
		float beyond = p.x - xc;
		Vector3 bent = new Vector3(r * sin + beyond * cos, radius - r * cos + beyond * sin, p.z);
		return bent + Offset;
	}
}
