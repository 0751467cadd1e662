// Stand-in for the Gear Factory plugin: the gear's shape settings, regenerated into its mesh by ggp.GenerateGear.
using UnityEngine;

public class GFGearGen : MonoBehaviour
{
	public int numberOfTeeth = 12;
	// Outer (tip) radius; the valleys lie tipLength further in.
	public float radius = 2f;
	public float thickness = 1f;
	public float tipLength = 0.5f;
	// Widths of a tooth's tip and valley as fractions (0..1) of half the tooth pitch.
	public float tipSize = 0.5f;
	public float valleySize = 0.5f;
	// Shift of the tip towards the next tooth, -1..1 of a quarter pitch.
	public float skew;
	// Degrees.
	public float twistAngle;
	public float tipAngleOffset;
	public float valleyAngleOffset;
	public GFGear gear;
	public GFGearGenPolygon ggp = new GFGearGenPolygon();

	private void Awake()
	{
		if (gear == null)
		{
			gear = GetComponent<GFGear>();
		}
	}

	internal float Pitch { get { return 360f / Mathf.Max(3, numberOfTeeth); } }

	internal float TipCentre { get { return Pitch * 0.5f + skew * Pitch * 0.25f + tipAngleOffset; } }

	// Turns this gear about z so that a valley faces the other gear's nearest tooth, turning the
	// other way round.
	public void Align(GFGearGen other)
	{
		if (other == null || other == this)
		{
			return;
		}
		Vector3 a = transform.position;
		Vector3 b = other.transform.position;
		float contact = Mathf.Atan2(a.y - b.y, a.x - b.x) * Mathf.Rad2Deg;
		float phase = Mathf.Repeat(contact - other.transform.eulerAngles.z - other.TipCentre, other.Pitch) / other.Pitch;
		float angle = contact + 180f - valleyAngleOffset - phase * Pitch;
		Vector3 euler = transform.eulerAngles;
		euler.z = angle;
		transform.eulerAngles = euler;
		if (gear != null && other.gear != null)
		{
			gear.CCW = !other.gear.CCW;
		}
	}
}
