using System.Collections;
using System.Collections.Generic;
using DataModel;
using UnityEngine;

/// <summary>
/// The gears module: gear limits and defaults, pinholes, the rods between shapes, the powered
/// machine and the layout of the parts for 3D printing. Lengths are millimetres, angles degrees.
/// </summary>
public class GearsManager : MonoBehaviour
{
	public static GearsManager Instance;

	public int maxGears = 20;

	// Limits of the gear settings. A new gear starts from DataModelShape.CreateShape's values
	// (radius 20, thickness 5, 10 teeth 6 long, the rest 0; the custom gear has some negative).
	public float minimumGearRadius = 10f;
	public float maximumGearRadius = 60f;
	public float minimumGearThickness = 3f;
	public float maximumGearThickness = 20f;
	public int minimumGearTeeth = 6;
	public int maximumGearTeeth = 40;
	public float minimumGearToothLength = 2f;
	public float maximumGearToothLength = 10f;
	public float minimumGearToothWidth = -1f;
	public float maximumGearToothWidth = 1f;
	public float minimumGearToothAngle = -5f;
	public float maximumGearToothAngle = 5f;
	public float minimumGearToothSkew = -5f;
	public float maximumGearToothSkew = 5f;
	public float minimumGearToothValley = -2f;
	public float maximumGearToothValley = 2f;
	public float minimumGearToothValleyAngle = -5f;
	public float maximumGearToothValleyAngle = 5f;
	public float minimumGearToothTwist = -10f;
	public float maximumGearToothTwist = 10f;

	public float pinholeRadius = 2.5f;
	public float pinSubtractorGap = 2f;
	public float excessRequiredForGearPinholes = 1f;
	public float pinBaseHeight = 3f;

	// Turn rate of the powered gear at full speed, in degrees per second.
	public float maximumMachineSpeed = 180f;

	public Color selectedColour = new Color(0.627451f, 0.91764706f, 0.90588236f);
	public Color defaultColour = Color.white;

	public GameObject gearVariablesPanel;
	public GameObject pinWithJigsawBasePrefab;

	[HideInInspector]
	public bool gearSettingsShowing;
	[HideInInspector]
	public bool addedInitialGear;
	[HideInInspector]
	public bool restoreMachinePower;
	[HideInInspector]
	public bool positioningParts;
	[HideInInspector]
	public GFGear poweredGear;
	[HideInInspector]
	public List<GFGear> currentGearList = new List<GFGear>();
	[HideInInspector]
	public GameObject pinStart;
	[HideInInspector]
	public GameObject pinEnd;
	[HideInInspector]
	public ConnectingRod inProgressRod;

	// Parts for the STL export, one list of meshes per printed part.
	[HideInInspector]
	public List<MeshFilter> pins_export = new List<MeshFilter>();
	[HideInInspector]
	public List<List<MeshFilter>> gears_export = new List<List<MeshFilter>>();
	[HideInInspector]
	public List<List<MeshFilter>> baseRodParts_export = new List<List<MeshFilter>>();
	[HideInInspector]
	public List<List<MeshFilter>> baseSubtractorPins_export = new List<List<MeshFilter>>();
	[HideInInspector]
	public List<List<MeshFilter>> joiningRods_export = new List<List<MeshFilter>>();

	private bool machinePowered;
	private float machineSpeed = 0.5f;
	private GFGear selectedGear;
	private GameObject highlightedPin;
	private Material pinMaterial;
	// Turn rate of each driven gear relative to the powered gear; clockwise is positive.
	private Dictionary<GFGear, float> gearSpeeds = new Dictionary<GFGear, float>();
	// Gears coupled by a joining rod copy the rotation of the gear that drives them.
	private List<KeyValuePair<GFGear, GFGear>> coupledGears = new List<KeyValuePair<GFGear, GFGear>>();
	private List<KeyValuePair<UISlider, string>> gearSliders = new List<KeyValuePair<UISlider, string>>();

	private void Awake()
	{
		Instance = this;
		pinMaterial = new Material(Shader.Find("Standard"));
		pinMaterial.color = defaultColour;
		BuildPinPrefab();
	}

	private void Start()
	{
		ReferenceManagerStart refs = ReferenceManagerStart.Instance;
		if (refs == null)
		{
			return;
		}
		if (refs.gearVariablesPanel != null)
		{
			gearVariablesPanel = refs.gearVariablesPanel;
		}
		AddGearSlider(refs.gearToothAngleSlider, "Slider (Angle)");
		AddGearSlider(refs.gearToothWidthSlider, "Slider (Width)");
		AddGearSlider(refs.gearToothCountSlider, "Slider (Count)");
		AddGearSlider(refs.gearToothLengthSlider, "Slider (Length)");
		AddGearSlider(refs.gearToothSkewSlider, "Slider (Skew)");
		AddGearSlider(refs.gearToothValleySlider, "Slider (Valley)");
		AddGearSlider(refs.gearToothValleyAngleSlider, "Slider (ValleyAngle)");
		AddGearSlider(refs.gearToothTwistSlider, "Slider (Twist)");
		if (refs.machineSpeedSlider != null)
		{
			machineSpeed = refs.machineSpeedSlider.value;
		}
	}

	private void AddGearSlider(UISlider slider, string sliderName)
	{
		if (slider == null)
		{
			return;
		}
		gearSliders.Add(new KeyValuePair<UISlider, string>(slider, sliderName));
		EventDelegate.Add(slider.onChange, delegate
		{
			if (selectedGear != null && selectedGear.view != null && gearSettingsShowing)
			{
				selectedGear.view.AdjustGearVariables(slider.gameObject, slider.value, ShapeManager.Instance.CurrentTime);
			}
		});
		slider.onDragFinished += delegate
		{
			if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.AdjustGear)
			{
				ShapeManager.Instance.ActionComplete();
			}
		};
	}

	private void Update()
	{
		if (inProgressRod != null && ShapeManager.Instance != null && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.DrawJoiningRod)
		{
			// The drag ended away from a pinhole.
			DeleteRodNow(inProgressRod);
			inProgressRod = null;
			pinStart = null;
		}
		if (!machinePowered || poweredGear == null)
		{
			return;
		}
		float step = machineSpeed * maximumMachineSpeed * Time.deltaTime;
		foreach (KeyValuePair<GFGear, float> pair in gearSpeeds)
		{
			if (pair.Key != null && !IsCoupled(pair.Key))
			{
				// The design turns clockwise about -forward, which is a negative turn about z.
				pair.Key.transform.Rotate(0f, 0f, -pair.Value * step);
			}
		}
		foreach (KeyValuePair<GFGear, GFGear> pair in coupledGears)
		{
			if (pair.Key != null && pair.Value != null)
			{
				pair.Key.MatchRotation(pair.Value);
			}
		}
		foreach (GFGear gear in gearSpeeds.Keys)
		{
			if (gear == null || gear.view == null)
			{
				continue;
			}
			foreach (ConnectingRod rod in GetAllConnectingRodsToAndFromShape(gear.view))
			{
				if (rod.connectionType != ConnectingRod.ConnectionType.baseRod)
				{
					rod.RefreshMesh();
				}
			}
		}
	}

	private bool IsCoupled(GFGear gear)
	{
		foreach (KeyValuePair<GFGear, GFGear> pair in coupledGears)
		{
			if (pair.Key == gear)
			{
				return true;
			}
		}
		return false;
	}

	#region Gears and pinholes

	/// <summary>
	/// Makes obj a gear: the generator component, its three pinholes and its place in the machine.
	/// The first gear, or a loaded gear saved with power, becomes the powered gear.
	/// </summary>
	public void SetupGear(GameObject obj, DataModelShape dataShape = null)
	{
		ViewShape view = obj.GetComponent<ViewShape>();
		GFGearGen gen = obj.GetComponent<GFGearGen>();
		if (gen == null)
		{
			gen = obj.AddComponent<GFGearGen>();
		}
		GFGear gear = obj.GetComponent<GFGear>();
		if (gear == null)
		{
			gear = obj.AddComponent<GFGear>();
		}
		gear.gearGen = gen;
		gen.gear = gear;
		gear.view = view;
		gear.toothCountBeforeMove = -1;
		view._gearGen = gear.gearGen;
		if (!currentGearList.Contains(gear))
		{
			currentGearList.Add(gear);
		}
		if (poweredGear == null || (dataShape != null && dataShape.modelBase.hasPower))
		{
			poweredGear = gear;
		}
		if (view.pinSubtractors.Count == 0)
		{
			for (int i = 0; i < 3; i++)
			{
				view.pinSubtractors.Add(CreatePinSubtractor(view));
			}
		}
	}

	/// <summary>
	/// Pinholes for a shape that is not a gear, one at each attachment point of its mesh.
	/// </summary>
	public void AddPinholeSubtractors(ViewShape view)
	{
		int count = (view.dataModelMesh != null && view.dataModelMesh.attachmentPoints != null) ? view.dataModelMesh.attachmentPoints.Length : 0;
		while (view.pinSubtractors.Count < count)
		{
			view.pinSubtractors.Add(CreatePinSubtractor(view));
		}
	}

	private GameObject CreatePinSubtractor(ViewShape view)
	{
		GameObject pin = new GameObject("PinSubtractor");
		pin.layer = LayerMask.NameToLayer("Shapes");
		pin.transform.parent = view.transform;
		pin.transform.localPosition = Vector3.zero;
		// The cylinder axis (y) is turned onto the shape's z axis.
		pin.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
		pin.transform.localScale = new Vector3(pinholeRadius * 2f, 1f, pinholeRadius * 2f);
		pin.AddComponent<MeshFilter>().sharedMesh = CylinderMesh(16);
		pin.AddComponent<MeshRenderer>().sharedMaterial = pinMaterial;
		BoxCollider box = pin.AddComponent<BoxCollider>();
		box.size = new Vector3(1f, 2f, 1f);
		return pin;
	}

	/// <summary>
	/// Keeps the shape id unique, so saved joins (joinedGearID) name exactly one shape.
	/// </summary>
	public void AssignShapeNumber(ViewShape view)
	{
		foreach (GameObject shape in ShapeManager.Instance.shapes)
		{
			ViewShape other = (shape != null) ? shape.GetComponent<ViewShape>() : null;
			if (other != null && other != view && other.dataModelShape.modelBase.shapeID == view.dataModelShape.modelBase.shapeID)
			{
				DataModelShape.lastShapeID++;
				view.dataModelShape.modelBase.shapeID = DataModelShape.lastShapeID;
				return;
			}
		}
	}

	/// <summary>
	/// Brings a gear into the machine after it was added, duplicated, scaled or aligned: its
	/// meshing with every other gear. With refreshRods the rods at the shape are placed again.
	/// </summary>
	public void ProcessViewShapeUpdates(ViewShape view, bool updateConnections, bool refreshRods = false)
	{
		if (view == null)
		{
			return;
		}
		if (view.IsGear)
		{
			GFGear gear = view._gearGen.gear;
			if (!currentGearList.Contains(gear))
			{
				currentGearList.Add(gear);
			}
			DataModelShapeBase data = view.dataModelShape.modelBase;
			// The contact test needs the size now; the mesh (and thickness) follow on the next
			// evaluation, which compares the thickness to resize the pinholes.
			view._gearGen.radius = data.gearRadius;
			view._gearGen.numberOfTeeth = data.toothCount;
			view._gearGen.tipLength = data.toothLength;
			if (updateConnections && !IsCustom(view))
			{
				foreach (GFGear other in currentGearList)
				{
					if (other != null && other != gear && other.view != null && !IsCustom(other.view))
					{
						SetShapesConnectedState(false, view, other.view, gear.isTouching(other), ConnectingRod.ConnectionType.baseRod, null, null);
					}
				}
			}
		}
		if (refreshRods)
		{
			foreach (ConnectingRod rod in GetAllConnectingRodsToAndFromShape(view))
			{
				rod.RefreshPins();
			}
		}
	}

	private static bool IsCustom(ViewShape view)
	{
		return view.dataModelMesh != null && view.dataModelMesh.meshName.Contains("custom");
	}

	public IEnumerator SelectGear(GFGear gear)
	{
		// Waits a frame so the selection that triggered this has settled.
		yield return null;
		selectedGear = gear;
		if (gearSettingsShowing)
		{
			UpdateGearPanel(true);
		}
	}

	public void DeselectGears()
	{
		selectedGear = null;
		if (gearSettingsShowing || (gearVariablesPanel != null && gearVariablesPanel.activeSelf))
		{
			UpdateGearPanel(false);
		}
	}

	/// <summary>
	/// Shows or hides the gear settings; shown sliders take the selected gear's values, mapped back
	/// onto 0..1 the way ViewShape.AdjustGearVariables maps them out.
	/// </summary>
	public void UpdateGearPanel(bool show)
	{
		gearSettingsShowing = show && selectedGear != null && selectedGear.view != null;
		if (gearVariablesPanel != null)
		{
			gearVariablesPanel.SetActive(gearSettingsShowing);
		}
		if (!gearSettingsShowing)
		{
			return;
		}
		DataModelShapeBase data = selectedGear.view.dataModelShape.modelBase;
		foreach (KeyValuePair<UISlider, string> pair in gearSliders)
		{
			float value = 0f;
			switch (pair.Value)
			{
				case "Slider (Angle)":
					value = Mathf.InverseLerp(minimumGearToothAngle, maximumGearToothAngle, data.toothAngleOffset);
					break;
				case "Slider (Width)":
					value = Mathf.InverseLerp(minimumGearToothWidth, maximumGearToothWidth, data.toothWidth);
					break;
				case "Slider (Count)":
					value = Mathf.InverseLerp(minimumGearTeeth, maximumGearTeeth, data.toothCount);
					break;
				case "Slider (Length)":
					value = Mathf.InverseLerp(minimumGearToothLength, maximumGearToothLength, data.toothLength);
					break;
				case "Slider (Skew)":
					value = Mathf.InverseLerp(minimumGearToothSkew, maximumGearToothSkew, data.toothSkew);
					break;
				case "Slider (Valley)":
					value = Mathf.InverseLerp(minimumGearToothValley, maximumGearToothValley, data.toothValleySize);
					break;
				case "Slider (ValleyAngle)":
					value = Mathf.InverseLerp(minimumGearToothValleyAngle, maximumGearToothValleyAngle, data.toothValleyAngleOffset);
					break;
				case "Slider (Twist)":
					value = Mathf.InverseLerp(minimumGearToothTwist, maximumGearToothTwist, data.twistAngle);
					break;
			}
			pair.Key.Set(value, false);
		}
	}

	public void TogglePinholeHighlight(bool on, GameObject pin)
	{
		if (highlightedPin != null)
		{
			highlightedPin.GetComponent<Renderer>().material.color = defaultColour;
			highlightedPin = null;
		}
		if (on && pin != null)
		{
			highlightedPin = pin;
			Renderer renderer = pin.GetComponent<Renderer>();
			renderer.enabled = true;
			renderer.material.color = selectedColour;
		}
	}

	#endregion

	#region Rods

	private ConnectingRod CreateRod(ConnectingRod.ConnectionType type, ViewShape view, GameObject pin)
	{
		ConnectingRod rod = new GameObject(type.ToString()).AddComponent<ConnectingRod>();
		rod.Setup(type, view, pin, null, null);
		return rod;
	}

	private void DeleteRodNow(ConnectingRod rod)
	{
		rod.Detach();
		Object.Destroy(rod.gameObject);
	}

	public void StartDrawingJoiningRod(GameObject pin)
	{
		ViewShape view = pin.GetComponentInParent<ViewShape>();
		if (view == null)
		{
			return;
		}
		if (inProgressRod != null)
		{
			DeleteRodNow(inProgressRod);
		}
		ToggleMachinePower(false, false, true);
		pinStart = pin;
		pinEnd = null;
		inProgressRod = CreateRod(ConnectingRod.ConnectionType.joiningRod, view, pin);
		// The rod under the finger must not hide the pinholes from the pointer's ray.
		inProgressRod.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.DrawJoiningRod;
		ShapeManager.Instance.anyActionMade = true;
		TogglePinholeHighlight(true, pin);
	}

	/// <summary>
	/// Finishes the rod being drawn from pinStart at pinEnd: gear to gear gives a joining rod,
	/// anything else a hinged rod. The same pair of shapes can be joined only once.
	/// </summary>
	public void DrawJoiningRod()
	{
		ConnectingRod rod = inProgressRod;
		ViewShape one = (rod != null) ? rod.viewOne : null;
		ViewShape two = (pinEnd != null) ? pinEnd.GetComponentInParent<ViewShape>() : null;
		bool valid = one != null && two != null && one != two && GetShapesConnectingRod(one, two, ConnectingRod.ConnectionType.joiningRod) == null && GetShapesConnectingRod(one, two, ConnectingRod.ConnectionType.hingedRod) == null;
		if (valid)
		{
			ConnectingRod.ConnectionType type = (one.IsGear && two.IsGear) ? ConnectingRod.ConnectionType.joiningRod : ConnectingRod.ConnectionType.hingedRod;
			SetShapesConnectedState(true, one, two, true, type, pinStart, pinEnd);
			if (ShapeManager.Instance.GetDesign() != null)
			{
				ShapeManager.Instance.GetDesign().lastChange = System.DateTime.Now.Ticks;
			}
		}
		else if (rod != null)
		{
			DeleteRodNow(rod);
		}
		inProgressRod = null;
		pinStart = null;
		pinEnd = null;
		ShapeManager.Instance.anyActionMade = true;
	}

	/// <summary>
	/// Removes rods that lost an end (a shape deleted or a drawing never finished).
	/// </summary>
	public void DeleteAnyUnstableJoiningRods()
	{
		foreach (ConnectingRod rod in Object.FindObjectsOfType<ConnectingRod>())
		{
			if (rod != inProgressRod && (rod.viewOne == null || rod.viewTwo == null))
			{
				DeleteRodNow(rod);
			}
		}
	}

	/// <summary>
	/// Connects or disconnects two shapes with a rod of the given type. A joining or hinged rod
	/// takes over the rod being drawn and is saved on both shapes (isJoined, joinedGearID,
	/// joinedPinIndex).
	/// </summary>
	public void SetShapesConnectedState(bool updatePower, ViewShape a, ViewShape b, bool connected, ConnectingRod.ConnectionType type, GameObject pinA, GameObject pinB)
	{
		if (a == null || b == null || a == b)
		{
			return;
		}
		ConnectingRod rod = GetShapesConnectingRod(a, b, type);
		if (connected && rod == null)
		{
			if (!a.connectedShapes.Contains(b))
			{
				a.connectedShapes.Add(b);
			}
			if (!b.connectedShapes.Contains(a))
			{
				b.connectedShapes.Add(a);
			}
			if (inProgressRod != null && inProgressRod.viewOne == a && type != ConnectingRod.ConnectionType.baseRod)
			{
				rod = inProgressRod;
				inProgressRod = null;
				rod.gameObject.layer = LayerMask.NameToLayer("Shapes");
			}
			else
			{
				rod = CreateRod(type, a, pinA);
			}
			rod.connectionType = type;
			rod.gameObject.name = type.ToString();
			rod.pinOne = pinA;
			rod.viewTwo = b;
			rod.pinTwo = pinB;
			a.connectingRods.Add(rod);
			if (type != ConnectingRod.ConnectionType.baseRod)
			{
				SaveJoin(a, b, pinA);
				SaveJoin(b, a, pinB);
			}
			if (type == ConnectingRod.ConnectionType.hingedRod)
			{
				rod.AddHingeJoints(false);
			}
			rod.UpdatePlacement(true);
		}
		else if (!connected && rod != null)
		{
			DeleteRodNow(rod);
		}
		if (updatePower)
		{
			UpdatePowerFlow(false, true);
		}
	}

	private static void SaveJoin(ViewShape view, ViewShape other, GameObject pin)
	{
		DataModelShapeBase data = view.dataModelShape.modelBase;
		data.isJoined = true;
		data.joinedGearID = other.dataModelShape.modelBase.shapeID;
		data.joinedPinIndex = Mathf.Max(0, view.pinSubtractors.IndexOf(pin));
	}

	public ConnectingRod GetShapesConnectingRod(ViewShape a, ViewShape b, ConnectingRod.ConnectionType type)
	{
		foreach (ConnectingRod rod in GetAllConnectingRodsToAndFromShape(a))
		{
			if (rod.connectionType == type && rod.Joins(a, b))
			{
				return rod;
			}
		}
		return null;
	}

	public List<ConnectingRod> GetAllConnectingRodsToAndFromShape(ViewShape view)
	{
		List<ConnectingRod> rods = new List<ConnectingRod>();
		if (view == null)
		{
			return rods;
		}
		foreach (ConnectingRod rod in view.connectingRods)
		{
			if (rod != null)
			{
				rods.Add(rod);
			}
		}
		foreach (ViewShape other in AllViews())
		{
			if (other == view)
			{
				continue;
			}
			foreach (ConnectingRod rod in other.connectingRods)
			{
				if (rod != null && rod.ContainsSingle(view) && !rods.Contains(rod))
				{
					rods.Add(rod);
				}
			}
		}
		return rods;
	}

	/// <summary>
	/// The first gear meshing with this gear (held to it by a base rod).
	/// </summary>
	public ViewShape GetGearConnectedToThisGear(GFGear gear)
	{
		if (gear == null || gear.view == null)
		{
			return null;
		}
		foreach (ViewShape other in gear.view.connectedShapes)
		{
			if (other != null && other.IsGear && GetShapesConnectingRod(gear.view, other, ConnectingRod.ConnectionType.baseRod) != null)
			{
				return other;
			}
		}
		return null;
	}

	private List<ViewShape> AllViews()
	{
		List<ViewShape> views = new List<ViewShape>();
		if (ShapeManager.Instance == null)
		{
			return views;
		}
		foreach (GameObject shape in ShapeManager.Instance.shapes)
		{
			ViewShape view = (shape != null) ? shape.GetComponent<ViewShape>() : null;
			if (view != null)
			{
				views.Add(view);
			}
		}
		return views;
	}

	/// <summary>
	/// After a gears design is loaded: meshing gears get their base rods, saved joins their rods
	/// again, and an empty design gets its first (powered) gear.
	/// </summary>
	public void SetJoinedShapes()
	{
		List<ViewShape> views = AllViews();
		if (views.Count == 0 && !SocialManager.Instance.isImageMaker && MeshManager.Instance.defaultGearMeshes.Count > 0)
		{
			if (ShapeManager.Instance.AddShape(string.Empty, MeshManager.Instance.defaultGearMeshes[0].uniqueID, Vector3.zero, false, string.Empty, string.Empty, false) != null)
			{
				addedInitialGear = true;
			}
			return;
		}
		foreach (ViewShape view in views)
		{
			if (view.IsGear)
			{
				ProcessViewShapeUpdates(view, true);
				if (view.dataModelShape.modelBase.hasPower)
				{
					poweredGear = view._gearGen.gear;
				}
			}
		}
		foreach (ViewShape view in views)
		{
			DataModelShapeBase data = view.dataModelShape.modelBase;
			if (!data.isJoined)
			{
				continue;
			}
			ViewShape other = views.Find(o => o != view && o.dataModelShape.modelBase.shapeID == data.joinedGearID);
			if (other == null)
			{
				data.isJoined = false;
				continue;
			}
			DataModelShapeBase otherData = other.dataModelShape.modelBase;
			int otherPin = (otherData.isJoined && otherData.joinedGearID == data.shapeID) ? otherData.joinedPinIndex : 0;
			ConnectingRod.ConnectionType type = (view.IsGear && other.IsGear) ? ConnectingRod.ConnectionType.joiningRod : ConnectingRod.ConnectionType.hingedRod;
			SetShapesConnectedState(false, view, other, true, type, PinAt(view, data.joinedPinIndex), PinAt(other, otherPin));
		}
		// The loader renumbers the shapes after this call, so the joins are saved again next frame.
		StartCoroutine(SaveJoinsAfterRenumbering());
	}

	private IEnumerator SaveJoinsAfterRenumbering()
	{
		yield return null;
		foreach (ViewShape view in AllViews())
		{
			foreach (ConnectingRod rod in view.connectingRods)
			{
				if (rod != null && rod.viewTwo != null && rod.connectionType != ConnectingRod.ConnectionType.baseRod)
				{
					SaveJoin(rod.viewOne, rod.viewTwo, rod.pinOne);
					SaveJoin(rod.viewTwo, rod.viewOne, rod.pinTwo);
				}
			}
		}
	}

	private static GameObject PinAt(ViewShape view, int index)
	{
		return (index >= 0 && index < view.pinSubtractors.Count) ? view.pinSubtractors[index] : null;
	}

	/// <summary>
	/// Removes a shape from the machine: its rods, its connections and, for the powered gear, the
	/// power (the next gear added takes it).
	/// </summary>
	public void ShapeDeleted(ViewShape view)
	{
		if (view == null)
		{
			return;
		}
		foreach (ConnectingRod rod in GetAllConnectingRodsToAndFromShape(view))
		{
			DeleteRodNow(rod);
		}
		foreach (ViewShape other in AllViews())
		{
			other.connectedShapes.Remove(view);
		}
		view.connectedShapes.Clear();
		if (view.IsGear)
		{
			GFGear gear = view._gearGen.gear;
			currentGearList.Remove(gear);
			if (selectedGear == gear)
			{
				DeselectGears();
			}
			// The power is not handed to another gear: clearing the canvas deletes every gear of the
			// saved design, and a handover would mark one of them powered in the design's data.
			if (poweredGear == gear)
			{
				poweredGear = null;
			}
		}
		UpdatePowerFlow(false, false);
	}

	public void RemoveGearsFromList()
	{
		if (inProgressRod != null)
		{
			DeleteRodNow(inProgressRod);
		}
		inProgressRod = null;
		pinStart = null;
		pinEnd = null;
		currentGearList.Clear();
		poweredGear = null;
		selectedGear = null;
		machinePowered = false;
		restoreMachinePower = false;
		gearSpeeds.Clear();
		coupledGears.Clear();
	}

	#endregion

	#region Machine

	/// <summary>
	/// Starts or stops the machine. A temporary stop (while the user edits) remembers whether the
	/// machine ran, for ShapeManager.ActionComplete to restart it; updateSlider takes the speed from
	/// the machine speed slider.
	/// </summary>
	public void ToggleMachinePower(bool powerOn, bool updateSlider, bool temporary = false)
	{
		if (temporary && !powerOn)
		{
			restoreMachinePower |= machinePowered;
		}
		else
		{
			restoreMachinePower = false;
		}
		if (updateSlider && ReferenceManagerStart.Instance != null && ReferenceManagerStart.Instance.machineSpeedSlider != null)
		{
			machineSpeed = ReferenceManagerStart.Instance.machineSpeedSlider.value;
		}
		if (powerOn && !machinePowered)
		{
			UpdatePowerFlow(false, false);
		}
		machinePowered = powerOn && poweredGear != null;
	}

	/// <summary>
	/// Works out how the power spreads from the powered gear: a meshing gear turns the other way at
	/// the ratio of the tooth counts, a gear coupled by a rod turns with its driver. alignGears
	/// turns each driven gear so its teeth sit in its driver's gaps.
	/// </summary>
	public void UpdatePowerFlow(bool alignGears, bool refreshRods)
	{
		gearSpeeds.Clear();
		coupledGears.Clear();
		currentGearList.RemoveAll(g => g == null || g.view == null);
		foreach (GFGear gear in currentGearList)
		{
			gear.view.dataModelShape.modelBase.hasPower = gear == poweredGear;
		}
		if (poweredGear != null && poweredGear.view != null)
		{
			Queue<GFGear> queue = new Queue<GFGear>();
			gearSpeeds[poweredGear] = 1f;
			poweredGear.CCW = false;
			queue.Enqueue(poweredGear);
			while (queue.Count > 0)
			{
				GFGear driver = queue.Dequeue();
				float speed = gearSpeeds[driver];
				foreach (ViewShape other in driver.view.connectedShapes)
				{
					if (other == null || !other.IsGear || gearSpeeds.ContainsKey(other._gearGen.gear))
					{
						continue;
					}
					GFGear driven = other._gearGen.gear;
					float drivenSpeed = speed;
					if (driver.isTouching(driven))
					{
						drivenSpeed = -speed * driver.gearGen.numberOfTeeth / Mathf.Max(1, driven.gearGen.numberOfTeeth);
						if (alignGears)
						{
							driven.gearGen.Align(driver.gearGen);
						}
					}
					else
					{
						coupledGears.Add(new KeyValuePair<GFGear, GFGear>(driven, driver));
					}
					driven.CCW = drivenSpeed < 0f;
					gearSpeeds[driven] = drivenSpeed;
					queue.Enqueue(driven);
				}
			}
		}
		if (!refreshRods)
		{
			return;
		}
		foreach (ViewShape view in AllViews())
		{
			foreach (ConnectingRod rod in view.connectingRods)
			{
				if (rod != null)
				{
					rod.RefreshMesh();
				}
			}
		}
	}

	#endregion

	#region Export

	/// <summary>
	/// Puts the printable parts in place for the STL export: gears flat on the plate in a row, one
	/// pin per gear beside it, the rods where they are. The lists
	/// are filled in the order EventManager.SaveToDisk writes the part folders.
	/// </summary>
	public void LayoutDesignPartsForExport()
	{
		positioningParts = true;
		StartCoroutine(LayoutParts());
	}

	private IEnumerator LayoutParts()
	{
		ToggleMachinePower(false, false);
		pins_export.Clear();
		gears_export.Clear();
		baseRodParts_export.Clear();
		baseSubtractorPins_export.Clear();
		joiningRods_export.Clear();
		float x = 0f;
		const float gap = 5f;
		foreach (ViewShape view in AllViews())
		{
			if (view.IsGear)
			{
				// Flat on the plate, face down, whatever the machine turned it to.
				view.transform.rotation = Quaternion.identity;
				float radius = Mathf.Max(view.dataModelShape.modelBase.gearRadius, minimumGearRadius);
				float thickness = view.dataModelShape.modelBase.gearThickness;
				x += radius;
				view.transform.position = new Vector3(x, 0f, -thickness / 2f);
				gears_export.Add(new List<MeshFilter> { view.GetComponent<MeshFilter>() });
				x += radius + gap;
				GameObject pin = Object.Instantiate(pinWithJigsawBasePrefab, new Vector3(x, 0f, 0f), Quaternion.identity);
				pin.SetActive(true);
				pins_export.AddRange(pin.GetComponentsInChildren<MeshFilter>());
				x += pinholeRadius * 4f + gap;
			}
			foreach (ConnectingRod rod in view.connectingRods)
			{
				if (rod == null)
				{
					continue;
				}
				List<MeshFilter> part = new List<MeshFilter> { rod.GetComponent<MeshFilter>() };
				if (rod.connectionType == ConnectingRod.ConnectionType.baseRod)
				{
					baseRodParts_export.Add(part);
					// The axle holes are cut from the base by the pinholes at both ends.
					List<MeshFilter> holes = new List<MeshFilter>();
					foreach (GameObject hole in new GameObject[] { rod.pinOne, rod.pinTwo })
					{
						if (hole != null)
						{
							holes.Add(hole.GetComponent<MeshFilter>());
						}
					}
					baseSubtractorPins_export.Add(holes);
				}
				else
				{
					joiningRods_export.Add(part);
				}
			}
		}
		yield return null;
		positioningParts = false;
	}

	#endregion

	#region Meshes

	/// <summary>
	/// The pin prefab is built from cylinders when the scene gives none: a base, a middle that fits
	/// the pinhole, a top cap and the jigsaw base that locks into the plate.
	/// </summary>
	private void BuildPinPrefab()
	{
		if (pinWithJigsawBasePrefab == null)
		{
			pinWithJigsawBasePrefab = new GameObject("pinWithJigsawBasePrefab");
		}
		if (pinWithJigsawBasePrefab.transform.Find("pin_top") != null)
		{
			return;
		}
		AddPinPart("pin_base", new Vector3(pinholeRadius * 2.4f, pinBaseHeight / 2f, pinholeRadius * 2.4f), pinBaseHeight / 2f, 16);
		AddPinPart("pin_middle", new Vector3(pinholeRadius * 1.8f, 2f, pinholeRadius * 1.8f), pinBaseHeight + 2f, 16);
		AddPinPart("pin_top", new Vector3(pinholeRadius * 2.4f, 0.5f, pinholeRadius * 2.4f), pinBaseHeight + 4.5f, 16);
		AddPinPart("jigsaw_base", new Vector3(pinholeRadius * 4f, 1f, pinholeRadius * 4f), -1f, 6);
		pinWithJigsawBasePrefab.SetActive(false);
	}

	private void AddPinPart(string partName, Vector3 scale, float height, int sides)
	{
		GameObject part = new GameObject(partName);
		part.transform.parent = pinWithJigsawBasePrefab.transform;
		part.transform.localPosition = new Vector3(0f, height, 0f);
		part.transform.localRotation = Quaternion.identity;
		part.transform.localScale = scale;
		part.AddComponent<MeshFilter>().sharedMesh = CylinderMesh(sides);
		part.AddComponent<MeshRenderer>().sharedMaterial = pinMaterial;
	}

	/// <summary>
	/// A closed cylinder of diameter 1 and height 2 along y, like the engine's primitive.
	/// </summary>
	private static Mesh CylinderMesh(int sides)
	{
		Vector3[] vertices = new Vector3[sides * 2 + 2];
		List<int> triangles = new List<int>();
		vertices[sides * 2] = new Vector3(0f, -1f, 0f);
		vertices[sides * 2 + 1] = new Vector3(0f, 1f, 0f);
		for (int i = 0; i < sides; i++)
		{
			float angle = i * Mathf.PI * 2f / sides;
			float px = Mathf.Cos(angle) * 0.5f;
			float pz = Mathf.Sin(angle) * 0.5f;
			vertices[i] = new Vector3(px, -1f, pz);
			vertices[i + sides] = new Vector3(px, 1f, pz);
			int next = (i + 1) % sides;
			triangles.AddRange(new int[] { i, i + sides, next, next, i + sides, next + sides });
			triangles.AddRange(new int[] { sides * 2, i, next });
			triangles.AddRange(new int[] { sides * 2 + 1, next + sides, i + sides });
		}
		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	#endregion
}
