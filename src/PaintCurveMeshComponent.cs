/*
 * Lets the user draw tube-shaped curves onto a loaded model with pointer input, and keeps them as
 * the doodle that ToDataModel and LoadDoodle exchange. PointerDown raycasts to start a stroke or
 * pick a curve. PointerDrag adds points lifted off the model surface while a preview tube follows,
 * and PointerUp turns the stroke into a stored curve. Every change to the curve list goes through
 * SetCurves, which rebuilds all tubes under Curves and clears the selection. Before that, PushUndo
 * has snapshotted the old list, and afterwards MarkChanged stamps the current design.
 */
using System;
using System.Collections.Generic;
using DataModel;
using UnityEngine;

/// <summary>
/// The Doodler's painter: 3D curves drawn on the surface of a base model ("MainObject"), each shown
/// as a tube ("Curves"). The curves and the model name are the doodle that is saved
/// (DataModelDoodle); points are in this object's space.
/// </summary>
public class PaintCurveMeshComponent : MonoBehaviour
{
	/// <summary>
	/// Live doodle state: scene is the loaded model name, empty when none, and this class swaps
	/// curves for a new list through SetCurves rather than editing it in place.
	/// </summary>
	public class DoodleData
	{
		public string scene = string.Empty;
		public List<DataModelCurve3> curves = new List<DataModelCurve3>();
	}

	public Camera cam;

	/// <summary>
	/// Serves both as the radius stored with each point and as the distance a stroke point is
	/// lifted off the surface along the hit normal, so the tube rests on the model.
	/// </summary>
	public float brushRadius = 1f;

	/// <summary>
	/// Smallest local distance between consecutive stroke points; closer hits are dropped.
	/// </summary>
	public float pointSpacing = 1.5f;

	/// <summary>
	/// Vertices per ring: a curve of n points gets n*tubeSides ring vertices plus two cap centres,
	/// e.g. 10 points and 8 sides give 82 vertices.
	/// </summary>
	public int tubeSides = 8;

	public Color curveColour = new Color(0.95f, 0.47f, 0.13f);

	public Color selectedColour = new Color(0.63f, 0.92f, 0.91f);

	public string modelFolder = "DoodlerModels/";

	private DoodleData doodle = new DoodleData();

	private Transform curvesRoot;

	private Transform modelRoot;

	private List<GameObject> curveObjects = new List<GameObject>();

	/// <summary>
	/// Snapshots of earlier curve lists, oldest first; each copies the list but shares the curve
	/// objects.
	/// </summary>
	private List<List<DataModelCurve3>> undoStates = new List<List<DataModelCurve3>>();

	/// <summary>
	/// Index into curveObjects, or -1; every SetCurves resets it to -1.
	/// </summary>
	private int selectedCurve = -1;

	/// <summary>
	/// Non-null only while a stroke that began on the model is in progress; strokeNormals grows in
	/// step with it.
	/// </summary>
	private List<Vector3> strokePoints;

	private List<Vector3> strokeNormals;

	/// <summary>
	/// Preview tube for the stroke so far; it lives under Curves but is never in curveObjects.
	/// </summary>
	private GameObject strokeObject;

	private Vector3 pressPosition;

	public DoodleData Doodle
	{
		get { return doodle; }
	}

	public bool IsCurveSelected
	{
		get { return selectedCurve >= 0 && selectedCurve < curveObjects.Count; }
	}

	private void Awake()
	{
		curvesRoot = Child("Curves");
		modelRoot = Child("MainObject");
	}

	// Made on first use, as the painter may be called while its object is still inactive.
	private Transform CurvesRoot
	{
		get { return (curvesRoot != null) ? curvesRoot : (curvesRoot = Child("Curves")); }
	}

	private Transform ModelRoot
	{
		get { return (modelRoot != null) ? modelRoot : (modelRoot = Child("MainObject")); }
	}

	/// <summary>
	/// Finds the named direct child, or creates an empty one with an identity local transform, so
	/// everything under it shares this object's space.
	/// </summary>
	private Transform Child(string childName)
	{
		Transform child = transform.Find(childName);
		if (child == null)
		{
			child = new GameObject(childName).transform;
			child.parent = transform;
			child.localPosition = Vector3.zero;
			child.localRotation = Quaternion.identity;
			child.localScale = Vector3.one;
		}
		return child;
	}

	#region Model

	/// <summary>
	/// Puts the named model under MainObject; a model missing from Resources becomes a plain plaque.
	/// </summary>
	public void LoadModel(string modelName)
	{
		ClearModel();
		GameObject prefab = Resources.Load<GameObject>(modelFolder + modelName);
		GameObject model;
		// A placeholder with no mesh counts as missing.
		if (prefab != null && prefab.GetComponentInChildren<MeshFilter>() != null)
		{
			model = UnityEngine.Object.Instantiate(prefab);
			// Meshes without a collider get a MeshCollider, because HitDoodle finds the model only
			// by physics raycast.
			foreach (MeshFilter filter in model.GetComponentsInChildren<MeshFilter>())
			{
				if (filter.GetComponent<Collider>() == null)
				{
					filter.gameObject.AddComponent<MeshCollider>().sharedMesh = filter.sharedMesh;
				}
			}
		}
		else
		{
			// The plaque is a 40 by 40 by 6 box centred on MainObject, with a matching BoxCollider
			// so it can still be drawn on.
			model = new GameObject();
			model.AddComponent<MeshFilter>().sharedMesh = BoxMesh(new Vector3(40f, 40f, 6f));
			model.AddComponent<MeshRenderer>();
			model.AddComponent<BoxCollider>().size = new Vector3(40f, 40f, 6f);
		}
		// The requested name is recorded even for the plaque, so a save keeps the model that was
		// asked for.
		model.name = modelName;
		model.transform.parent = ModelRoot;
		model.transform.localPosition = Vector3.zero;
		model.transform.localRotation = Quaternion.identity;
		doodle.scene = modelName;
	}

	public void ClearModel()
	{
		DestroyChildren(ModelRoot);
		doodle.scene = string.Empty;
	}

	private static void DestroyChildren(Transform root)
	{
		while (root.childCount > 0)
		{
			Transform child = root.GetChild(0);
			// Unparented first, so the child count is right before the end-of-frame destroy.
			child.parent = null;
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}

	#endregion

	#region Curves

	/// <summary>
	/// Removes every curve when clear is true (also the Yes/No answer of the clear popup). The clear
	/// can be undone.
	/// </summary>
	public void ClearCurves(bool clear = true)
	{
		if (!clear)
		{
			return;
		}
		// Clearing an empty doodle adds no undo step and leaves lastChange alone, though the tubes
		// are still rebuilt.
		if (doodle.curves.Count > 0)
		{
			PushUndo();
			MarkChanged();
		}
		SetCurves(new List<DataModelCurve3>());
	}

	/// <summary>
	/// The undo snapshot is taken whether or not raiseEvent is set; raiseEvent only decides whether
	/// lastChange is stamped.
	/// </summary>
	public void DeleteSelection(bool raiseEvent)
	{
		if (!IsCurveSelected)
		{
			return;
		}
		PushUndo();
		List<DataModelCurve3> curves = new List<DataModelCurve3>(doodle.curves);
		// Removing an index shifts the following curves down by one; SetCurves then rebuilds every
		// tube to match.
		curves.RemoveAt(selectedCurve);
		SetCurves(curves);
		if (raiseEvent)
		{
			MarkChanged();
		}
	}

	public void Undo()
	{
		if (undoStates.Count == 0)
		{
			return;
		}
		// The list being replaced is not kept anywhere, so an undo cannot be redone.
		List<DataModelCurve3> curves = undoStates[undoStates.Count - 1];
		undoStates.RemoveAt(undoStates.Count - 1);
		SetCurves(curves);
		MarkChanged();
	}

	/// <summary>
	/// Taken before each change; when a 31st snapshot arrives the oldest is dropped, leaving at
	/// most 30 undo steps.
	/// </summary>
	private void PushUndo()
	{
		undoStates.Add(new List<DataModelCurve3>(doodle.curves));
		if (undoStates.Count > 30)
		{
			undoStates.RemoveAt(0);
		}
	}

	/// <summary>
	/// The list passed in becomes doodle.curves itself, so callers hand over a new list. Rebuilding
	/// here keeps curveObjects[i] matched to doodle.curves[i], which Select and DeleteSelection
	/// index by.
	/// </summary>
	private void SetCurves(List<DataModelCurve3> curves)
	{
		DestroyChildren(CurvesRoot);
		curveObjects.Clear();
		selectedCurve = -1;
		doodle.curves = curves;
		foreach (DataModelCurve3 curve in curves)
		{
			curveObjects.Add(CreateCurveObject(curve));
		}
	}

	/// <summary>
	/// Sets the current design's lastChange to the current local time in ticks; with no
	/// ShapeManager or no design it does nothing.
	/// </summary>
	private void MarkChanged()
	{
		DesignInfo design = (ShapeManager.Instance != null) ? ShapeManager.Instance.GetDesign() : null;
		if (design != null)
		{
			design.lastChange = DateTime.Now.Ticks;
		}
	}

	public DataModelDoodle ToDataModel()
	{
		DataModelDoodle data = new DataModelDoodle();
		data.scene = doodle.scene;
		// ToArray makes a new array, but the curve objects in it are the ones the painter still
		// holds.
		data.curves = doodle.curves.ToArray();
		return data;
	}

	/// <summary>
	/// Shows a saved doodle: its model and its curves, with no undo history.
	/// </summary>
	public void LoadDoodle(DataModelDoodle data)
	{
		ClearModel();
		undoStates.Clear();
		SetCurves(new List<DataModelCurve3>());
		if (data == null)
		{
			return;
		}
		if (!string.IsNullOrEmpty(data.scene))
		{
			LoadModel(data.scene);
		}
		List<DataModelCurve3> curves = new List<DataModelCurve3>();
		if (data.curves != null)
		{
			foreach (DataModelCurve3 curve in data.curves)
			{
				// Null curves and curves with fewer than two points are skipped, the same minimum
				// PointerUp uses.
				if (curve != null && curve.points != null && curve.points.Length > 1)
				{
					curves.Add(curve);
				}
			}
		}
		SetCurves(curves);
	}

	#endregion

	#region Drawing

	/// <summary>
	/// A press on the model starts a curve; a press on a curve selects it; anywhere else clears the
	/// selection.
	/// </summary>
	public void PointerDown(Vector3 screenPosition)
	{
		pressPosition = screenPosition;
		RaycastHit hit;
		if (!HitDoodle(screenPosition, false, out hit))
		{
			Select(-1);
			return;
		}
		if (IsUnder(hit.transform, CurvesRoot))
		{
			// IndexOf gives the hit tube's index in curveObjects; a tube not in that list gives
			// -1, which Select turns into no selection.
			Select(curveObjects.IndexOf(hit.transform.gameObject));
			return;
		}
		Select(-1);
		// The first point is always kept, as AddStrokePoint checks spacing only against an earlier
		// point.
		strokePoints = new List<Vector3>();
		strokeNormals = new List<Vector3>();
		AddStrokePoint(hit);
	}

	public void PointerDrag(Vector3 screenPosition)
	{
		RaycastHit hit;
		// Drags ray only against the model, so they pass through curves; a drag off the model adds
		// nothing but does not end the stroke.
		if (strokePoints != null && HitDoodle(screenPosition, true, out hit))
		{
			AddStrokePoint(hit);
		}
	}

	public void PointerUp()
	{
		if (strokeObject != null)
		{
			// The preview is removed before the real tube is built, so the stroke is not shown
			// twice.
			strokeObject.transform.parent = null;
			UnityEngine.Object.Destroy(strokeObject);
			strokeObject = null;
		}
		// A press with no drag keeps one point and makes no curve and no undo step.
		if (strokePoints != null && strokePoints.Count > 1)
		{
			PushUndo();
			List<DataModelCurve3> curves = new List<DataModelCurve3>(doodle.curves);
			curves.Add(MakeCurve(strokePoints, strokeNormals));
			SetCurves(curves);
			MarkChanged();
		}
		strokePoints = null;
		strokeNormals = null;
	}

	public bool IsDrawing
	{
		get { return strokePoints != null; }
	}

	private void AddStrokePoint(RaycastHit hit)
	{
		// The world hit is lifted along its normal by brushRadius before going into local space,
		// e.g. a hit at the world origin with normal (0,1,0) and radius 1 becomes the world point
		// (0,1,0).
		Vector3 point = transform.worldToLocalMatrix.MultiplyPoint(hit.point + hit.normal * brushRadius);
		Vector3 normal = transform.worldToLocalMatrix.MultiplyVector(hit.normal).normalized;
		// With pointSpacing 1.5, a point 1.2 from the last kept one is dropped, and the next must
		// be at least 1.5 away.
		if (strokePoints.Count > 0 && Vector3.Distance(strokePoints[strokePoints.Count - 1], point) < pointSpacing)
		{
			return;
		}
		strokePoints.Add(point);
		strokeNormals.Add(normal);
		if (strokePoints.Count > 1)
		{
			// The whole preview tube is rebuilt from all points each time a point is kept.
			if (strokeObject != null)
			{
				strokeObject.transform.parent = null;
				UnityEngine.Object.Destroy(strokeObject);
			}
			strokeObject = CreateCurveObject(MakeCurve(strokePoints, strokeNormals));
		}
	}

	/// <summary>
	/// Every point gets the current brushRadius as its size; lengthSamples equals the point count,
	/// and the curve is open with tension 0.5.
	/// </summary>
	private DataModelCurve3 MakeCurve(List<Vector3> points, List<Vector3> normals)
	{
		DataModelCurve3 curve = new DataModelCurve3();
		curve.lengthSamples = points.Count;
		curve.isLoop = false;
		curve.tension = 0.5f;
		curve.points = new SerializableVector3[points.Count];
		curve.normals = new SerializableVector3[points.Count];
		curve.sizes = new float[points.Count];
		for (int i = 0; i < points.Count; i++)
		{
			curve.points[i] = new SerializableVector3(points[i].x, points[i].y, points[i].z);
			curve.normals[i] = new SerializableVector3(normals[i].x, normals[i].y, normals[i].z);
			curve.sizes[i] = brushRadius;
		}
		return curve;
	}

	// The nearest hit on the model, or on the model or a curve; the stroke being drawn counts as
	// a curve, so strokes look through it at the model.
	private bool HitDoodle(Vector3 screenPosition, bool modelOnly, out RaycastHit result)
	{
		Camera rayCamera = (cam != null) ? cam : ReferenceManagerSplash.Instance.editorShapesCamera;
		// Takes the first hit, in the order RaycastAll returns them, that lies under MainObject,
		// or also under Curves when modelOnly is false.
		foreach (RaycastHit hit in Physics.RaycastAll(rayCamera.ScreenPointToRay(screenPosition)))
		{
			if (IsUnder(hit.transform, ModelRoot) || (!modelOnly && IsUnder(hit.transform, CurvesRoot)))
			{
				result = hit;
				return true;
			}
		}
		result = default(RaycastHit);
		return false;
	}

	/// <summary>
	/// Walks up from t, so root itself and any of its descendants count.
	/// </summary>
	private static bool IsUnder(Transform t, Transform root)
	{
		for (; t != null; t = t.parent)
		{
			if (t == root)
			{
				return true;
			}
		}
		return false;
	}

	private void Select(int index)
	{
		// Out-of-range indices, IndexOf's -1 included, mean no selection; all tubes are recoloured
		// afterwards.
		selectedCurve = (index >= 0 && index < curveObjects.Count) ? index : -1;
		for (int i = 0; i < curveObjects.Count; i++)
		{
			curveObjects[i].GetComponent<Renderer>().material.color = (i == selectedCurve) ? selectedColour : curveColour;
		}
	}

	#endregion

	#region Meshes

	/// <summary>
	/// One mesh serves both the renderer and the MeshCollider, which is what lets a press select a
	/// curve by raycast.
	/// </summary>
	private GameObject CreateCurveObject(DataModelCurve3 curve)
	{
		GameObject curveObject = new GameObject("Curve");
		curveObject.transform.parent = CurvesRoot;
		curveObject.transform.localPosition = Vector3.zero;
		curveObject.transform.localRotation = Quaternion.identity;
		curveObject.transform.localScale = Vector3.one;
		Mesh mesh = TubeMesh(curve);
		curveObject.AddComponent<MeshFilter>().sharedMesh = mesh;
		curveObject.AddComponent<MeshRenderer>().material.color = curveColour;
		curveObject.AddComponent<MeshCollider>().sharedMesh = mesh;
		return curveObject;
	}

	/// <summary>
	/// A closed tube through the curve's points, with each ring as wide as the point's size and
	/// turned by the surface normal, so the tube lies flat on the model.
	/// </summary>
	private Mesh TubeMesh(DataModelCurve3 curve)
	{
		int count = curve.points.Length;
		List<Vector3> vertices = new List<Vector3>();
		List<int> triangles = new List<int>();
		for (int i = 0; i < count; i++)
		{
			Vector3 point = ToVector(curve.points[i]);
			// The tangent spans both neighbours, clamped at the ends: with three points, i=0 uses
			// p1-p0, i=1 uses p2-p0 and i=2 uses p2-p1.
			Vector3 tangent = ToVector(curve.points[Mathf.Min(i + 1, count - 1)]) - ToVector(curve.points[Mathf.Max(i - 1, 0)]);
			Vector3 normal = (curve.normals != null && i < curve.normals.Length) ? ToVector(curve.normals[i]) : Vector3.up;
			Vector3 side = Vector3.Cross(tangent, normal);
			// If tangent and normal are parallel the cross product vanishes, so a fixed axis is
			// crossed instead: right when the tangent is nearly vertical, up otherwise.
			if (side.sqrMagnitude < 0.000001f)
			{
				side = Vector3.Cross(tangent, (Mathf.Abs(tangent.normalized.y) > 0.9f) ? Vector3.right : Vector3.up);
			}
			side = side.normalized;
			// up completes a right-angled frame, so each ring is a circle at right angles to the
			// tangent.
			Vector3 up = Vector3.Cross(side, tangent).normalized;
			// Falls back to brushRadius when sizes is null or too short.
			float radius = (curve.sizes != null && i < curve.sizes.Length) ? curve.sizes[i] : brushRadius;
			for (int s = 0; s < tubeSides; s++)
			{
				float angle = s * Mathf.PI * 2f / tubeSides;
				vertices.Add(point + (side * Mathf.Cos(angle) + up * Mathf.Sin(angle)) * radius);
			}
			if (i == 0)
			{
				continue;
			}
			// ring is the first vertex of the previous ring, and each side joins it to the new
			// ring with two triangles. For example, with 8 sides at i=2, ring is 8, and s=7 gives
			// (15,23,8) and (8,23,16).
			int ring = (i - 1) * tubeSides;
			for (int s = 0; s < tubeSides; s++)
			{
				int next = (s + 1) % tubeSides;
				triangles.AddRange(new int[] { ring + s, ring + tubeSides + s, ring + next, ring + next, ring + tubeSides + s, ring + tubeSides + next });
			}
		}
		// End caps close the tube, so it prints as a solid.
		int first = vertices.Count;
		vertices.Add(ToVector(curve.points[0]));
		vertices.Add(ToVector(curve.points[count - 1]));
		// Both caps fan from a centre vertex to the first or last ring, with the two fans wound in
		// opposite order.
		int last = (count - 1) * tubeSides;
		for (int s = 0; s < tubeSides; s++)
		{
			int next = (s + 1) % tubeSides;
			triangles.AddRange(new int[] { first, next, s, first + 1, last + s, last + next });
		}
		Mesh mesh = new Mesh();
		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();
		// Vertices are shared between side and cap triangles, so the recomputed normals are
		// averaged across the rims.
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	private static Vector3 ToVector(SerializableVector3 v)
	{
		return new Vector3(v.x, v.y, v.z);
	}

	private static Mesh BoxMesh(Vector3 size)
	{
		// Eight shared corners around the origin and two triangles per face; a size of (40,40,6)
		// spans -20 to 20 on x and y and -3 to 3 on z.
		Vector3 h = size / 2f;
		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[]
		{
			new Vector3(-h.x, -h.y, -h.z), new Vector3(h.x, -h.y, -h.z), new Vector3(h.x, h.y, -h.z), new Vector3(-h.x, h.y, -h.z),
			new Vector3(-h.x, -h.y, h.z), new Vector3(h.x, -h.y, h.z), new Vector3(h.x, h.y, h.z), new Vector3(-h.x, h.y, h.z)
		};
		mesh.triangles = new int[] { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4, 1, 2, 6, 1, 6, 5, 2, 3, 7, 2, 7, 6, 3, 0, 4, 3, 4, 7 };
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	#endregion
}
