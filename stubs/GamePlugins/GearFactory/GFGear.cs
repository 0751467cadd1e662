// Stand-in for the Gear Factory plugin: the gear on a shape (its generator and view, turning direction, contact with other gears, pin).
using System.Collections.Generic;
using UnityEngine;

public class GFGear : MonoBehaviour
{
	public GFGearGen gearGen;
	public ViewShape view;
	public bool CCW;
	public int toothCountBeforeMove = -1;
	public GameObject pin;

	private void Awake()
	{
		if (gearGen == null)
		{
			gearGen = GetComponent<GFGearGen>();
		}
		if (view == null)
		{
			view = GetComponent<ViewShape>();
		}
	}

	// Gears touch when their centres are no further apart than the sum of their outer radii and
	// their thicknesses overlap along z.
	public bool isTouching(GFGear other)
	{
		if (other == null || other == this || gearGen == null || other.gearGen == null)
		{
			return false;
		}
		Vector3 a = transform.position;
		Vector3 b = other.transform.position;
		if (Mathf.Abs(a.z - b.z) >= (gearGen.thickness + other.gearGen.thickness) * 0.5f)
		{
			return false;
		}
		float reach = gearGen.radius + other.gearGen.radius;
		return Vector2.Distance(new Vector2(a.x, a.y), new Vector2(b.x, b.y)) <= reach * 1.01f;
	}

	public List<GFGear> GetTouchingGears()
	{
		List<GFGear> touching = new List<GFGear>();
		foreach (GFGear other in FindObjectsOfType<GFGear>())
		{
			if (isTouching(other))
			{
				touching.Add(other);
			}
		}
		return touching;
	}

	// Gears on one axle turn together.
	public void MatchRotation(GFGear other)
	{
		transform.rotation = other.transform.rotation;
		CCW = other.CCW;
	}

	public void SetPinReferences()
	{
		foreach (Transform child in transform)
		{
			if (child.name.ToLowerInvariant().Contains("pin"))
			{
				pin = child.gameObject;
				return;
			}
		}
	}

	// Places the pin at its base and stretches it along z up to the top.
	public void UpdatePinDimensions(Vector3 basePosition, Vector3 startPosition, Vector3 topPosition)
	{
		if (pin == null)
		{
			return;
		}
		pin.transform.localPosition = basePosition;
		Vector3 scale = pin.transform.localScale;
		scale.z = Mathf.Max(0.001f, Mathf.Abs(topPosition.z - basePosition.z));
		pin.transform.localScale = scale;
	}
}
