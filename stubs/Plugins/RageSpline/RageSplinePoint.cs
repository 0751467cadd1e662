// Stand-in for the RageSpline plugin: one curve point with its in/out bezier handles (relative to the point).
using UnityEngine;

public class RageSplinePoint
{
	public Vector3 point;
	public Vector3 inCtrl;
	public Vector3 outCtrl;
	public float widthMultiplier = 1f;
	public bool natural;

	public RageSplinePoint(Vector3 point, Vector3 inCtrl, Vector3 outCtrl, float widthMultiplier, bool natural)
	{
		this.point = point;
		this.inCtrl = inCtrl;
		this.outCtrl = outCtrl;
		this.widthMultiplier = widthMultiplier;
		this.natural = natural;
	}
}
