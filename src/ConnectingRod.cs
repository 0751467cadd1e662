using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A bar between two shapes of a gears design. Base rods lie on the build plate under two meshing
/// gears and hold their axles apart; joining rods couple pinholes of two gears; hinged rods link a
/// gear pinhole to another shape. The rod is listed in viewOne.connectingRods only.
/// </summary>
public class ConnectingRod : MonoBehaviour
{
	public enum ConnectionType
	{
		baseRod,
		hingedRod,
		joiningRod
	}

	public ConnectionType connectionType;

	public ViewShape viewOne;

	public ViewShape viewTwo;

	public GameObject pinOne;

	public GameObject pinTwo;

	// While the rod is being drawn its free end follows the finger.
	[HideInInspector]
	public Vector3 fingerPosition;

	public float rodWidth = 4f;

	public float rodThickness = 2f;

	public Color validColour = new Color(0.85f, 0.85f, 0.85f);

	public Color invalidColour = new Color(0.9f, 0.2f, 0.2f);

	// Set while the ends are hinged: the rod then follows its pins every frame.
	[HideInInspector]
	public bool hinged;

	private MeshFilter _filter;

	private BoxCollider _collider;

	private Material _material;

	public void Setup(ConnectionType type, ViewShape one, GameObject oneP, ViewShape two, GameObject twoP)
	{
		connectionType = type;
		viewOne = one;
		pinOne = oneP;
		viewTwo = two;
		pinTwo = twoP;
		gameObject.name = type.ToString();
		gameObject.layer = LayerMask.NameToLayer("Shapes");
		transform.parent = one.transform.parent;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		_filter = gameObject.AddComponent<MeshFilter>();
		_material = new Material(Shader.Find("Standard"));
		_material.color = validColour;
		gameObject.AddComponent<MeshRenderer>().material = _material;
		_collider = gameObject.AddComponent<BoxCollider>();
		fingerPosition = EndPoint(one, oneP);
		RefreshMesh();
	}

	/// <summary>
	/// True when v is exactly one of the two ends.
	/// </summary>
	public bool ContainsSingle(ViewShape v)
	{
		return v != null && (viewOne == v) != (viewTwo == v);
	}

	public bool Joins(ViewShape a, ViewShape b)
	{
		return (viewOne == a && viewTwo == b) || (viewOne == b && viewTwo == a);
	}

	public IEnumerator DeleteRod()
	{
		yield return null;
		Detach();
		Object.Destroy(gameObject);
	}

	/// <summary>
	/// Removes the rod from both ends: their lists, their connection and their saved join.
	/// </summary>
	public void Detach()
	{
		RemoveAllConfigJoints(false);
		if (viewOne != null)
		{
			viewOne.connectingRods.Remove(this);
		}
		if (viewOne == null || viewTwo == null)
		{
			return;
		}
		bool stillConnected = false;
		foreach (ConnectingRod rod in GearsManager.Instance.GetAllConnectingRodsToAndFromShape(viewOne))
		{
			if (rod != this && rod.Joins(viewOne, viewTwo))
			{
				stillConnected = true;
			}
		}
		if (!stillConnected)
		{
			viewOne.connectedShapes.Remove(viewTwo);
			viewTwo.connectedShapes.Remove(viewOne);
		}
		if (connectionType != ConnectionType.baseRod)
		{
			ClearJoin(viewOne, viewTwo);
			ClearJoin(viewTwo, viewOne);
		}
	}

	private static void ClearJoin(ViewShape view, ViewShape other)
	{
		if (view.dataModelShape != null && view.dataModelShape.modelBase.isJoined && view.dataModelShape.modelBase.joinedGearID == other.dataModelShape.modelBase.shapeID)
		{
			view.dataModelShape.modelBase.isJoined = false;
			view.dataModelShape.modelBase.joinedGearID = 0;
			view.dataModelShape.modelBase.joinedPinIndex = 0;
		}
	}

	public void RefreshHeight()
	{
		RefreshMesh();
	}

	public void RefreshPins()
	{
		foreach (ViewShape view in new ViewShape[] { viewOne, viewTwo })
		{
			if (view != null)
			{
				view.SetPinReferences(view.IsGear);
			}
		}
		RefreshMesh();
	}

	public void RemoveAllConfigJoints(bool deleteRod)
	{
		hinged = false;
		if (deleteRod)
		{
			StartCoroutine(DeleteRod());
		}
	}

	public void AddHingeJoints(bool refreshPins)
	{
		if (refreshPins)
		{
			RefreshPins();
		}
		hinged = viewOne != null && viewTwo != null;
	}

	/// <summary>
	/// Places the rod between its ends again; an invalid placement (ends that cannot turn together)
	/// is shown in the invalid colour.
	/// </summary>
	public void UpdatePlacement(bool valid)
	{
		if (_material != null)
		{
			_material.color = valid ? validColour : invalidColour;
		}
		RefreshMesh();
	}

	private void LateUpdate()
	{
		if (hinged)
		{
			RefreshMesh();
		}
	}

	private Vector3 EndPoint(ViewShape view, GameObject pin)
	{
		if (pin != null)
		{
			return pin.transform.position;
		}
		if (view == null)
		{
			return fingerPosition;
		}
		Vector3 centre = view.transform.position;
		if (connectionType == ConnectionType.baseRod && view.IsGear)
		{
			// Base rods lie on the build plate (z = 0, with -z pointing up) under the gear axle.
			centre.z = -rodThickness / 2f;
		}
		return centre;
	}

	/// <summary>
	/// Rebuilds the bar as a box of rodWidth by rodThickness from one end to the other, laid on top
	/// of the higher end for pinhole rods.
	/// </summary>
	public void RefreshMesh()
	{
		if (_filter == null || viewOne == null)
		{
			return;
		}
		Vector3 start = EndPoint(viewOne, pinOne);
		Vector3 end = (viewTwo != null) ? EndPoint(viewTwo, pinTwo) : fingerPosition;
		if (connectionType != ConnectionType.baseRod)
		{
			float top = TopOf(viewOne);
			if (viewTwo != null)
			{
				top = Mathf.Min(top, TopOf(viewTwo));
			}
			start.z = end.z = top - rodThickness / 2f;
		}
		Transform parent = transform.parent;
		if (parent != null)
		{
			start = parent.worldToLocalMatrix.MultiplyPoint(start);
			end = parent.worldToLocalMatrix.MultiplyPoint(end);
		}
		Vector3 along = end - start;
		along.z = 0f;
		Vector3 side = (along.sqrMagnitude > 0.0001f) ? Vector3.Cross(along.normalized, Vector3.forward) : Vector3.right;
		side *= rodWidth / 2f;
		Vector3 depth = new Vector3(0f, 0f, rodThickness / 2f);
		// The ends are extended by half the width so the rod covers its pins.
		Vector3 extend = (along.sqrMagnitude > 0.0001f) ? along.normalized * (rodWidth / 2f) : Vector3.zero;
		Vector3 a = start - extend;
		Vector3 b = end + extend;
		Vector3[] vertices = new Vector3[]
		{
			a - side - depth, a + side - depth, b + side - depth, b - side - depth,
			a - side + depth, a + side + depth, b + side + depth, b - side + depth
		};
		int[] triangles = new int[]
		{
			0, 2, 1, 0, 3, 2,
			4, 5, 6, 4, 6, 7,
			0, 1, 5, 0, 5, 4,
			1, 2, 6, 1, 6, 5,
			2, 3, 7, 2, 7, 6,
			3, 0, 4, 3, 4, 7
		};
		Mesh mesh = _filter.sharedMesh;
		if (mesh == null)
		{
			mesh = new Mesh();
			_filter.sharedMesh = mesh;
		}
		mesh.triangles = new int[0];
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		_collider.center = mesh.bounds.center;
		_collider.size = mesh.bounds.size;
	}

	private static float TopOf(ViewShape view)
	{
		Renderer renderer = view.GetComponent<Renderer>();
		return (renderer != null) ? renderer.bounds.min.z : view.transform.position.z;
	}
}
