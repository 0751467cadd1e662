using System;
using System.Collections.Generic;
using DataModel;
using UnityEngine;

/// <summary>
/// The curve editor behind ShapeEditor: the points of a closed RageSpline, each with a control the
/// user drags. A press on empty space adds a point (in draw mode a drag sketches the outline); a
/// press on a control selects it. Points are in this object's space, z = 0.
/// </summary>
public class RuntimeEditor : MonoBehaviour
{
	public static RuntimeEditor Instance;

	public RageSpline rageSpline;

	// Side of the square drawing area in local units; the grid divides it into gridSize cells.
	public float areaSize = 8f;

	public float controlSize = 0.25f;

	public Color controlColour = Color.white;

	public Color activeControlColour = new Color(0.95f, 0.47f, 0.13f);

	private List<GameObject> controls = new List<GameObject>();

	private int activeControl = -1;

	private int amountOfDetail = 360;

	private bool shapeFill = true;

	private bool controlsVisible = true;

	private string editedShapeId = string.Empty;

	private GameObject grid;

	private Mesh controlMesh;

	private bool dragging;

	private bool dragRecorded;

	private bool sketching;

	public void Init()
	{
		Instance = this;
		if (rageSpline == null)
		{
			rageSpline = GetComponent<RageSpline>();
		}
		if (rageSpline == null)
		{
			rageSpline = gameObject.AddComponent<RageSpline>();
		}
		if (GetComponent<MeshRenderer>() == null)
		{
			gameObject.AddComponent<MeshRenderer>();
		}
		if (rageSpline.spline == null)
		{
			rageSpline.spline = new RageCurve();
		}
	}

	private void Awake()
	{
		if (Instance == null)
		{
			Init();
		}
	}

	#region Points

	public RageCurve GetRageCurve()
	{
		return (rageSpline != null) ? rageSpline.spline : null;
	}

	public int GetPointCount()
	{
		RageCurve curve = GetRageCurve();
		return (curve != null && curve.points != null) ? curve.points.Length : 0;
	}

	public int GetActiveControlIndex()
	{
		return activeControl;
	}

	/// <summary>
	/// Starts editing mesh (its points, handles and fill), or an empty outline when mesh is null.
	/// Saving then replaces shapeId, or makes a new mesh when it is empty.
	/// </summary>
	public void Reset(DataModelMesh mesh, string shapeId)
	{
		ClearControls();
		editedShapeId = shapeId ?? string.Empty;
		if (mesh != null && mesh.points != null)
		{
			float[] widths = new float[mesh.points.Length];
			for (int i = 0; i < widths.Length; i++)
			{
				widths[i] = 1f;
			}
			rageSpline.spline = new RageCurve(mesh.points, mesh.controls, mesh.natural, widths);
			shapeFill = mesh.isFilled;
		}
		else
		{
			rageSpline.spline = new RageCurve();
			shapeFill = true;
		}
		for (int i = 0; i < GetPointCount(); i++)
		{
			CreateControl(i);
		}
		RefreshMesh();
		RefreshEditorGUI();
		ShowOrHideGrid();
	}

	public void CleanUp()
	{
		ClearControls();
		dragging = false;
		sketching = false;
		if (grid != null)
		{
			UnityEngine.Object.Destroy(grid);
			grid = null;
		}
		if (rageSpline != null)
		{
			rageSpline.DestroyMesh();
		}
	}

	private void ClearControls()
	{
		foreach (GameObject control in controls)
		{
			if (control != null)
			{
				UnityEngine.Object.Destroy(control);
			}
		}
		controls.Clear();
		activeControl = -1;
	}

	/// <summary>
	/// Makes the control of point index; it goes into the control list at that index.
	/// </summary>
	public void CreateControl(int index)
	{
		if (controlMesh == null)
		{
			controlMesh = QuadMesh(new Vector3[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f) });
		}
		GameObject control = new GameObject("Control");
		control.layer = gameObject.layer;
		control.transform.parent = transform;
		control.transform.localRotation = Quaternion.identity;
		control.transform.localScale = Vector3.one * controlSize;
		control.AddComponent<MeshFilter>().sharedMesh = controlMesh;
		control.AddComponent<MeshRenderer>().material.color = controlColour;
		control.SetActive(controlsVisible);
		controls.Insert(Mathf.Clamp(index, 0, controls.Count), control);
		RefreshControl(index);
	}

	public void RemoveActiveControlAt(int index)
	{
		if (index < 0 || index >= controls.Count)
		{
			return;
		}
		UnityEngine.Object.Destroy(controls[index]);
		controls.RemoveAt(index);
		if (activeControl == index)
		{
			activeControl = -1;
		}
		else if (activeControl > index)
		{
			activeControl--;
		}
	}

	/// <summary>
	/// Removes the selected point and its control (undoable).
	/// </summary>
	public void DeleteActiveControl()
	{
		int index = activeControl;
		if (index < 0 || index >= GetPointCount())
		{
			return;
		}
		ShapeEditor.Instance.AddToUndo(EnuShapeEditorUndoRedoType.NodePosition);
		List<RageSplinePoint> points = new List<RageSplinePoint>(GetRageCurve().points);
		points.RemoveAt(index);
		GetRageCurve().points = points.ToArray();
		RemoveActiveControlAt(index);
		RefreshMesh();
		RefreshEditorGUI();
	}

	public void RefreshControl(int index)
	{
		if (index < 0 || index >= controls.Count || index >= GetPointCount())
		{
			return;
		}
		RageSplinePoint point = GetRageCurve().points[index];
		controls[index].transform.localPosition = point.point + new Vector3(0f, 0f, -0.01f);
		controls[index].GetComponent<Renderer>().material.color = (index == activeControl) ? activeControlColour : controlColour;
	}

	/// <summary>
	/// Brings every control to its point and the point-type buttons to the selected point.
	/// </summary>
	public void RefreshEditorGUI()
	{
		if (activeControl >= GetPointCount())
		{
			activeControl = -1;
		}
		for (int i = 0; i < controls.Count; i++)
		{
			RefreshControl(i);
		}
		if (activeControl >= 0 && ShapeEditor.Instance != null)
		{
			ShapeEditor.Instance.RefreshPointType(true, GetRageCurve().points[activeControl].natural);
		}
	}

	public void ShowOrHideControls(bool show)
	{
		controlsVisible = show;
		foreach (GameObject control in controls)
		{
			if (control != null)
			{
				control.SetActive(show);
			}
		}
	}

	/// <summary>
	/// Makes the selected point smooth (handles along the line through its neighbours, a quarter of
	/// their distance long) or sharp (no handles). Undoable.
	/// </summary>
	public void SetPointSmoothness(bool smooth)
	{
		int count = GetPointCount();
		if (activeControl < 0 || activeControl >= count)
		{
			return;
		}
		RageSplinePoint point = GetRageCurve().points[activeControl];
		if (point.natural == smooth)
		{
			return;
		}
		ShapeEditor.Instance.AddToUndo(EnuShapeEditorUndoRedoType.PointTypeChange);
		point.natural = smooth;
		if (smooth && count > 2)
		{
			Vector3 previous = GetRageCurve().points[(activeControl + count - 1) % count].point;
			Vector3 next = GetRageCurve().points[(activeControl + 1) % count].point;
			Vector3 handle = (next - previous) * 0.25f;
			point.inCtrl = -handle;
			point.outCtrl = handle;
		}
		else
		{
			point.inCtrl = Vector3.zero;
			point.outCtrl = Vector3.zero;
		}
		RefreshControl(activeControl);
		RefreshMesh();
	}

	#endregion

	#region Shape settings

	public bool GetShapeFill()
	{
		return shapeFill;
	}

	public void SetShapeFill(bool fill, bool addToUndo = true)
	{
		if (fill == shapeFill)
		{
			return;
		}
		if (addToUndo)
		{
			ShapeEditor.Instance.AddToUndo(EnuShapeEditorUndoRedoType.ShapeTypeChange);
		}
		shapeFill = fill;
		RefreshMesh();
	}

	public int GetAmountOfDetail()
	{
		return amountOfDetail;
	}

	/// <summary>
	/// Sets how many vertices the outline is sampled into (1 to 360) and returns the value kept.
	/// </summary>
	public int SetAmountOfDetail(int amount, bool refreshMesh = false, bool addToUndo = false)
	{
		amount = Mathf.Clamp(amount, 1, 360);
		if (amount != amountOfDetail)
		{
			if (addToUndo)
			{
				ShapeEditor.Instance.AddToUndo(EnuShapeEditorUndoRedoType.VertexCountChange);
			}
			amountOfDetail = amount;
		}
		if (refreshMesh)
		{
			RefreshMesh();
		}
		return amountOfDetail;
	}

	/// <summary>
	/// Sets up the spline the way a saved mesh is rebuilt (MeshManager.GenerateMeshData) and
	/// regenerates it.
	/// </summary>
	private void PrepareSpline(float extrudeDepth)
	{
		bool allStraight = true;
		foreach (RageSplinePoint point in GetRageCurve().points)
		{
			if (point.inCtrl != Vector3.zero || point.outCtrl != Vector3.zero)
			{
				allStraight = false;
			}
		}
		rageSpline.SetVertexCount(allStraight ? Mathf.Max(1, GetPointCount()) : amountOfDetail);
		rageSpline.SetFill(shapeFill ? RageSpline.Fill.SELF_INTERSECTING_LOOPS : RageSpline.Fill.NONE);
		rageSpline.SetOutline(shapeFill ? RageSpline.Outline.ALL_LOOPS : RageSpline.Outline.INDEX);
		rageSpline.SetExtrustionDepth(extrudeDepth);
		rageSpline.RefreshMesh();
	}

	public void RefreshMesh()
	{
		if (rageSpline == null)
		{
			return;
		}
		if (GetPointCount() < 2)
		{
			rageSpline.DestroyMesh();
			return;
		}
		PrepareSpline(0f);
	}

	#endregion

	#region Grid

	public void ShowOrHideGrid()
	{
		bool show = ShapeEditor.Instance != null && ShapeEditor.Instance.snapToGrid;
		if (show)
		{
			RefreshGrid();
		}
		else if (grid != null)
		{
			grid.SetActive(false);
		}
	}

	/// <summary>
	/// Draws the grid lines, gridSize cells across the drawing area.
	/// </summary>
	public void RefreshGrid()
	{
		if (grid == null)
		{
			grid = new GameObject("Grid");
			grid.layer = gameObject.layer;
			grid.transform.parent = transform;
			grid.transform.localPosition = new Vector3(0f, 0f, 0.01f);
			grid.transform.localRotation = Quaternion.identity;
			grid.transform.localScale = Vector3.one;
			grid.AddComponent<MeshFilter>();
			grid.AddComponent<MeshRenderer>().material.color = new Color(0.8f, 0.8f, 0.8f);
		}
		int cells = Mathf.Max(1, GridCells());
		float half = areaSize / 2f;
		float line = areaSize / 400f;
		List<Vector3> vertices = new List<Vector3>();
		for (int i = 0; i <= cells; i++)
		{
			float at = -half + i * areaSize / cells;
			vertices.AddRange(new Vector3[] { new Vector3(at - line, -half, 0f), new Vector3(at + line, -half, 0f), new Vector3(at + line, half, 0f), new Vector3(at - line, half, 0f) });
			vertices.AddRange(new Vector3[] { new Vector3(-half, at - line, 0f), new Vector3(half, at - line, 0f), new Vector3(half, at + line, 0f), new Vector3(-half, at + line, 0f) });
		}
		grid.GetComponent<MeshFilter>().sharedMesh = QuadMesh(vertices.ToArray());
		grid.SetActive(ShapeEditor.Instance == null || ShapeEditor.Instance.snapToGrid);
	}

	private int GridCells()
	{
		return (ShapeEditor.Instance != null) ? ShapeEditor.Instance.gridSize : 10;
	}

	private Vector3 Snap(Vector3 local)
	{
		local.z = 0f;
		if (ShapeEditor.Instance == null || !ShapeEditor.Instance.snapToGrid)
		{
			return local;
		}
		float cell = areaSize / Mathf.Max(1, GridCells());
		local.x = Mathf.Round(local.x / cell) * cell;
		local.y = Mathf.Round(local.y / cell) * cell;
		return local;
	}

	#endregion

	#region Input

	private void Update()
	{
		if (rageSpline == null || ShapeEditor.Instance == null || !ShapeEditor.IsShapeEditorEnabled)
		{
			return;
		}
		Vector3 local;
		if (Input.GetMouseButtonDown(0))
		{
			if (PointerOnArea(out local))
			{
				PointerDown(local);
			}
		}
		else if (Input.GetMouseButton(0))
		{
			if ((dragging || sketching) && PointerOnArea(out local))
			{
				PointerDrag(local);
			}
		}
		else if (dragging || sketching)
		{
			dragging = false;
			sketching = false;
			RefreshEditorGUI();
		}
	}

	private bool PointerOnArea(out Vector3 local)
	{
		local = Vector3.zero;
		Camera editorCamera = ReferenceManagerSplash.Instance.editorShapesCamera;
		Ray ray = editorCamera.ScreenPointToRay(Input.mousePosition);
		Plane plane = new Plane(transform.forward, transform.position);
		float distance;
		if (!plane.Raycast(ray, out distance))
		{
			return false;
		}
		local = transform.worldToLocalMatrix.MultiplyPoint(ray.GetPoint(distance));
		local.z = 0f;
		return Mathf.Abs(local.x) <= areaSize && Mathf.Abs(local.y) <= areaSize;
	}

	private void PointerDown(Vector3 local)
	{
		int count = GetPointCount();
		int nearest = -1;
		float pick = controlSize * 1.5f;
		for (int i = 0; i < count; i++)
		{
			float d = Vector3.Distance(GetRageCurve().points[i].point, local);
			if (controlsVisible && d <= pick)
			{
				nearest = i;
				pick = d;
			}
		}
		if (nearest >= 0)
		{
			// A press on a control selects it; dragging then moves its point.
			activeControl = nearest;
			dragging = true;
			dragRecorded = false;
			RefreshEditorGUI();
			return;
		}
		if (ShapeEditor.Instance.drawShape)
		{
			// Draw mode sketches one outline; "Draw new" clears it for another.
			if (count > 0)
			{
				return;
			}
			ShapeEditor.Instance.AddToUndo(EnuShapeEditorUndoRedoType.NodePosition);
			sketching = true;
			InsertPoint(0, Snap(local));
			return;
		}
		ShapeEditor.Instance.AddToUndo(EnuShapeEditorUndoRedoType.NodePosition);
		int index = InsertIndex(local);
		InsertPoint(index, Snap(local));
		activeControl = index;
		dragging = true;
		dragRecorded = true;
		RefreshEditorGUI();
	}

	private void PointerDrag(Vector3 local)
	{
		Vector3 point = Snap(local);
		if (sketching)
		{
			int count = GetPointCount();
			if (count == 0 || Vector3.Distance(GetRageCurve().points[count - 1].point, point) >= areaSize / 40f)
			{
				InsertPoint(count, point);
			}
			return;
		}
		if (activeControl < 0 || activeControl >= GetPointCount() || GetRageCurve().points[activeControl].point == point)
		{
			return;
		}
		if (!dragRecorded)
		{
			ShapeEditor.Instance.AddToUndo(EnuShapeEditorUndoRedoType.NodePosition);
			dragRecorded = true;
		}
		GetRageCurve().points[activeControl].point = point;
		RefreshControl(activeControl);
		RefreshMesh();
	}

	/// <summary>
	/// Where a new point goes: into the outline edge it is nearest to, once there are three points;
	/// otherwise at the end.
	/// </summary>
	private int InsertIndex(Vector3 local)
	{
		int count = GetPointCount();
		if (count < 3)
		{
			return count;
		}
		int best = count;
		float bestDistance = float.MaxValue;
		for (int i = 0; i < count; i++)
		{
			Vector3 a = GetRageCurve().points[i].point;
			Vector3 b = GetRageCurve().points[(i + 1) % count].point;
			Vector3 ab = b - a;
			float t = (ab.sqrMagnitude > 0f) ? Mathf.Clamp01(Vector3.Dot(local - a, ab) / ab.sqrMagnitude) : 0f;
			float d = Vector3.Distance(local, a + ab * t);
			if (d < bestDistance)
			{
				bestDistance = d;
				best = i + 1;
			}
		}
		return best;
	}

	private void InsertPoint(int index, Vector3 point)
	{
		List<RageSplinePoint> points = new List<RageSplinePoint>(GetRageCurve().points);
		points.Insert(index, new RageSplinePoint(point, Vector3.zero, Vector3.zero, 1f, false));
		GetRageCurve().points = points.ToArray();
		if (activeControl >= index)
		{
			activeControl++;
		}
		CreateControl(index);
		RefreshMesh();
	}

	#endregion

	#region Mesh

	/// <summary>
	/// Turns the outline into the drawn shape's mesh data: the edited mesh when one is being
	/// edited, else a new mesh in the mesh library. The points are kept so the shape can be edited
	/// again; the vertices are those a reload rebuilds from them. bounds is the shape's size.
	/// </summary>
	public DataModelMesh CreateMeshObject(string meshName, out Bounds bounds)
	{
		DataModelMesh meshData = (editedShapeId != string.Empty) ? MeshManager.Instance.GetMeshData(editedShapeId) : null;
		if (meshData == null)
		{
			meshData = new DataModelMesh();
			meshData.uniqueID = SocialManager.Instance.GenerateGUID();
			meshData.isOnServer = false;
			meshData.newShape = true;
			meshData.isInDrawer = true;
			MeshManager.Instance.AddMeshData(meshData);
		}
		RageSplinePoint[] points = GetRageCurve().points;
		meshData.meshName = meshName;
		meshData.meshType = MeshType.BezierClosed;
		meshData.modificationDate = DateTime.Now;
		meshData.isFilled = shapeFill;
		meshData.vertexCount = amountOfDetail;
		meshData.points = new Vector3[points.Length];
		meshData.controls = new Vector3[points.Length * 2];
		meshData.natural = new bool[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			meshData.points[i] = points[i].point;
			meshData.controls[i * 2] = points[i].inCtrl;
			meshData.controls[i * 2 + 1] = points[i].outCtrl;
			meshData.natural[i] = points[i].natural;
		}
		float extrudeDepth = MeshManager.Instance.extrudeDepth;
		PrepareSpline(extrudeDepth);
		meshData.vertices = (Vector3[])rageSpline.rageMeshVerts.Clone();
		meshData.uv = (Vector2[])rageSpline.rageMeshUVs.Clone();
		meshData.triangles = (int[])rageSpline.rageMeshTris.Clone();
		bounds = UVGeneratingAndMeshShrink(ref meshData.vertices, ref meshData.uv, extrudeDepth > 0f, false);
		meshData.isBaseDataLoaded = true;
		meshData.ExtractOutlinePoints();
		meshData.Save(true, true, true, false);
		RefreshMesh();
		return meshData;
	}

	/// <summary>
	/// Maps value from the range oldMin..oldMax onto newMin..newMax, without clamping.
	/// </summary>
	public static float ConvertRange(float oldMin, float oldMax, float newMin, float newMax, float value)
	{
		if (oldMax == oldMin)
		{
			return newMin;
		}
		return newMin + (value - oldMin) * (newMax - newMin) / (oldMax - oldMin);
	}

	/// <summary>
	/// Centres a flat shape mesh on the origin and shrinks it to a width or height of 1 (depth is
	/// kept when extruded, else flattened), and gives it planar UVs over its outline. Returns the
	/// bounds before the shrink when returnOriginalBounds, else after it.
	/// </summary>
	public static Bounds UVGeneratingAndMeshShrink(ref Vector3[] vertices, ref Vector2[] uv, bool extruded, bool returnOriginalBounds)
	{
		if (vertices == null || vertices.Length == 0)
		{
			uv = new Vector2[0];
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		Bounds original = new Bounds(vertices[0], Vector3.zero);
		foreach (Vector3 vertex in vertices)
		{
			original.Encapsulate(vertex);
		}
		float largest = Mathf.Max(original.size.x, original.size.y);
		float scale = (largest > 0f) ? 1f / largest : 1f;
		if (uv == null || uv.Length != vertices.Length)
		{
			uv = new Vector2[vertices.Length];
		}
		Bounds shrunk = new Bounds();
		for (int i = 0; i < vertices.Length; i++)
		{
			Vector3 v = vertices[i];
			uv[i] = new Vector2((original.size.x > 0f) ? (v.x - original.min.x) / original.size.x : 0f, (original.size.y > 0f) ? (v.y - original.min.y) / original.size.y : 0f);
			v = new Vector3((v.x - original.center.x) * scale, (v.y - original.center.y) * scale, extruded ? v.z : 0f);
			vertices[i] = v;
			if (i == 0)
			{
				shrunk = new Bounds(v, Vector3.zero);
			}
			else
			{
				shrunk.Encapsulate(v);
			}
		}
		return returnOriginalBounds ? original : shrunk;
	}

	private static Mesh QuadMesh(Vector3[] corners)
	{
		int[] triangles = new int[corners.Length / 4 * 6];
		for (int q = 0; q < corners.Length / 4; q++)
		{
			int v = q * 4;
			int t = q * 6;
			triangles[t] = v;
			triangles[t + 1] = v + 2;
			triangles[t + 2] = v + 1;
			triangles[t + 3] = v;
			triangles[t + 4] = v + 3;
			triangles[t + 5] = v + 2;
		}
		Mesh mesh = new Mesh();
		mesh.vertices = corners;
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	#endregion
}
