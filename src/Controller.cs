using System.Collections;
using System.Collections.Generic;
using DataModel;
using UnityEngine;

/// <summary>
/// The character (Avatar) module. The figure is built as a bone hierarchy under
/// ReferenceManagerEditor.avatarObject whenever an avatar design is open; its pose is the design's
/// DataModelCharacter (bone local positions and rotations, in the order of BoneNames).
/// Lengths are millimetres.
/// </summary>
public class Controller : MonoBehaviour
{
	public class UMAGenerator
	{
		public bool animatorPlaying;
	}

	public class UMAData
	{
		public SkinnedMeshRenderer myRenderer;
		public UMAGenerator umaGenerator = new UMAGenerator();
	}

	public static Controller Instance;

	public static readonly string[] BoneNames =
	{
		"Global", "Position", "Hips", "Spine", "Chest", "Neck", "Head",
		"LeftShoulder", "LeftArm", "LeftForeArm", "LeftHand",
		"RightShoulder", "RightArm", "RightForeArm", "RightHand",
		"LeftUpLeg", "LeftLeg", "LeftFoot", "RightUpLeg", "RightLeg", "RightFoot"
	};

	private static readonly int[] boneParents = { -1, 0, 1, 2, 3, 4, 5, 4, 7, 8, 9, 4, 11, 12, 13, 2, 15, 16, 2, 18, 19 };

	// Half the thickness of the limb that runs from each bone's parent to the bone.
	private static readonly float[] boneRadius = { 0f, 0f, 0f, 7f, 8f, 3f, 3f, 4f, 3.5f, 3f, 2.5f, 4f, 3.5f, 3f, 2.5f, 5f, 4f, 3.5f, 5f, 4f, 3.5f };

	// The body parts of the silhouette, in the order of ReferenceManagerStart.sliderParentObjects, and the bones whose rest
	// lengths each part's slider sets (the overview's: all of them).
	public static readonly string[] SliderGroups = { "overview", "head", "torso", "arms", "legs" };

	private static readonly int[][] sliderBones = { new[] { 3, 4, 5, 6, 8, 9, 10, 12, 13, 14, 16, 17, 19, 20 }, new[] { 5, 6 }, new[] { 3, 4 }, new[] { 8, 9, 10, 12, 13, 14 }, new[] { 16, 17, 19, 20 } };

	public AvatarAnimation avatarAnimation = new AvatarAnimation();

	public CharacterPoser characterPoser = new CharacterPoser();

	public UMAData umaData;

	public bool characterTutorialActive;

	public string currentMode = "sliders";

	public string currentSliders = "overview";

	public bool isFemale;

	private bool isLoading;

	private GameObject avatar;

	private DesignInfo appliedDesign;

	private List<Transform> bones = new List<Transform>();

	/// <summary>
	/// True while the figure of the open avatar design is still being put together.
	/// </summary>
	public bool loading
	{
		get { return isLoading || NeedsLoad(); }
	}

	private void Awake()
	{
		Instance = this;
	}

	private void Update()
	{
		if (!isLoading && NeedsLoad())
		{
			StartCoroutine(LoadAvatar());
		}
	}

	private bool NeedsLoad()
	{
		GameObject holder = (ReferenceManagerEditor.Instance != null) ? ReferenceManagerEditor.Instance.avatarObject : null;
		DesignInfo design = (ShapeManager.Instance != null) ? ShapeManager.Instance.GetDesign() : null;
		return holder != null && holder.activeInHierarchy && design != null && design.designType == EnuDesignType.Avatar && (avatar == null || appliedDesign != design);
	}

	private IEnumerator LoadAvatar()
	{
		isLoading = true;
		yield return null;
		DesignInfo design = ShapeManager.Instance.GetDesign();
		if (avatar == null)
		{
			BuildAvatar(ReferenceManagerEditor.Instance.avatarObject.transform);
		}
		characterPoser.ApplyBoneData(design.characterBoneData);
		// A saved figure carries its build in its bone positions (the hips are wider on a female).
		isFemale = bones[BoneIndex("LeftUpLeg")].localPosition.x > 6.5f;
		appliedDesign = design;
		// It opens on the whole figure's sliders (the editor's snapshot, taken when a design is left, empties them).
		currentSliders = "overview";
		SetActive(true);
		isLoading = false;
	}

	public GameObject GetAvatar()
	{
		return (avatar != null && avatar.activeInHierarchy) ? avatar : null;
	}

	public static int BoneIndex(string boneName)
	{
		return System.Array.IndexOf(BoneNames, boneName);
	}

	private void BuildAvatar(Transform holder)
	{
		avatar = new GameObject("Avatar");
		avatar.transform.parent = holder;
		avatar.transform.localPosition = Vector3.zero;
		avatar.transform.localRotation = Quaternion.identity;
		avatar.transform.localScale = Vector3.one;
		avatar.AddComponent<Animator>();
		bones.Clear();
		for (int i = 0; i < BoneNames.Length; i++)
		{
			Transform bone = new GameObject(BoneNames[i]).transform;
			bone.parent = (boneParents[i] < 0) ? avatar.transform : bones[boneParents[i]];
			bone.localRotation = Quaternion.identity;
			bone.localScale = Vector3.one;
			bones.Add(bone);
			if (i >= 2)
			{
				GameObject target = new GameObject("BoneTarget");
				target.layer = LayerMask.NameToLayer("ManipulationControls");
				target.transform.parent = bone;
				target.transform.localPosition = Vector3.zero;
				target.transform.localRotation = Quaternion.identity;
				target.transform.localScale = Vector3.one;
				target.AddComponent<BoxCollider>().size = Vector3.one * Mathf.Max(4f, boneRadius[i] * 2f);
			}
		}
		GameObject body = new GameObject("UMARenderer");
		body.transform.parent = avatar.transform;
		body.transform.localPosition = Vector3.zero;
		body.transform.localRotation = Quaternion.identity;
		body.transform.localScale = Vector3.one;
		umaData = new UMAData();
		umaData.myRenderer = body.AddComponent<SkinnedMeshRenderer>();
		umaData.myRenderer.sharedMesh = new Mesh();
		umaData.myRenderer.bones = bones.ToArray();
		umaData.myRenderer.rootBone = bones[0];
		characterPoser.SetBones(bones, RestPositions(isFemale));
		SetBoneTargetsActive(currentMode == "bones");
	}

	/// <summary>
	/// The rest offsets of the bones from their parents, y up; about 100 mm tall.
	/// </summary>
	public static Vector3[] RestPositions(bool female)
	{
		float shoulder = female ? 3.5f : 4.5f;
		float hip = female ? 7f : 6f;
		float height = female ? 0.95f : 1f;
		Vector3[] rest =
		{
			Vector3.zero, Vector3.zero, new Vector3(0f, 52f, 0f), new Vector3(0f, 10f, 0f), new Vector3(0f, 14f, 0f), new Vector3(0f, 12f, 0f), new Vector3(0f, 5f, 0f),
			new Vector3(shoulder, 9f, 0f), new Vector3(7f, 0f, 0f), new Vector3(15f, 0f, 0f), new Vector3(14f, 0f, 0f),
			new Vector3(-shoulder, 9f, 0f), new Vector3(-7f, 0f, 0f), new Vector3(-15f, 0f, 0f), new Vector3(-14f, 0f, 0f),
			new Vector3(hip, -3f, 0f), new Vector3(0f, -22f, 0f), new Vector3(0f, -22f, 0f),
			new Vector3(-hip, -3f, 0f), new Vector3(0f, -22f, 0f), new Vector3(0f, -22f, 0f)
		};
		for (int i = 0; i < rest.Length; i++)
		{
			rest[i] *= height;
		}
		return rest;
	}

	/// <summary>
	/// Rebuilds the body mesh as one box per limb, from each bone's parent to the bone in the
	/// current pose, plus the head above the neck; each bone's pick box goes on its limb (the head's on the head).
	/// </summary>
	public void RefreshAvatarMesh()
	{
		if (avatar == null || umaData == null)
		{
			return;
		}
		List<Vector3> vertices = new List<Vector3>();
		List<int> triangles = new List<int>();
		Matrix4x4 toAvatar = avatar.transform.worldToLocalMatrix;
		for (int i = 3; i < bones.Count; i++)
		{
			Vector3 from = toAvatar.MultiplyPoint(bones[boneParents[i]].position);
			Vector3 to = toAvatar.MultiplyPoint(bones[i].position);
			AddLimb(vertices, triangles, from, to, boneRadius[i]);
			FitTarget(bones[i], bones[boneParents[i]].position, bones[i].position, boneRadius[i]);
		}
		Transform headBone = bones[BoneIndex("Head")];
		Vector3 head = toAvatar.MultiplyPoint(headBone.position);
		AddLimb(vertices, triangles, head, head + toAvatar.MultiplyVector(headBone.up) * 12f, 6f);
		FitTarget(headBone, headBone.position, headBone.position + headBone.up * 12f, 6f);
		Mesh mesh = umaData.myRenderer.sharedMesh;
		mesh.triangles = new int[0];
		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// Puts a bone's pick box on what is drawn for it, the limb between two points (world), so a tap
	/// picks the bone drawn there.
	/// </summary>
	private static void FitTarget(Transform bone, Vector3 from, Vector3 to, float radius)
	{
		Transform target = bone.Find("BoneTarget");
		Vector3 a = bone.InverseTransformPoint(from), b = bone.InverseTransformPoint(to);
		target.localPosition = (a + b) * 0.5f;
		target.localRotation = Quaternion.FromToRotation(Vector3.forward, b - a);
		target.GetComponent<BoxCollider>().size = new Vector3(radius * 2f, radius * 2f, (b - a).magnitude);
	}

	private static void AddLimb(List<Vector3> vertices, List<int> triangles, Vector3 from, Vector3 to, float radius)
	{
		Vector3 along = to - from;
		if (along.sqrMagnitude < 0.0001f)
		{
			along = Vector3.up * 0.01f;
		}
		Vector3 side = Vector3.Cross(along, (Mathf.Abs(along.normalized.z) > 0.9f) ? Vector3.up : Vector3.forward).normalized * radius;
		Vector3 front = Vector3.Cross(along, side).normalized * radius;
		int start = vertices.Count;
		foreach (Vector3 end in new Vector3[] { from, to })
		{
			vertices.Add(end - side - front);
			vertices.Add(end + side - front);
			vertices.Add(end + side + front);
			vertices.Add(end - side + front);
		}
		int[] faces = { 0, 1, 2, 0, 2, 3, 4, 6, 5, 4, 7, 6, 0, 4, 5, 0, 5, 1, 1, 5, 6, 1, 6, 2, 2, 6, 7, 2, 7, 3, 3, 7, 4, 3, 4, 0 };
		foreach (int face in faces)
		{
			triangles.Add(start + face);
		}
	}

	private void SetBoneTargetsActive(bool active)
	{
		foreach (Transform bone in bones)
		{
			Transform target = bone.Find("BoneTarget");
			if (target != null)
			{
				target.gameObject.SetActive(active);
			}
		}
	}

	/// <summary>
	/// Shows or hides the character editor; hiding also forgets which design the figure shows, so
	/// the next avatar design is applied afresh.
	/// </summary>
	public void SetActive(bool active)
	{
		ReferenceManagerStart refs = ReferenceManagerStart.Instance;
		if (refs != null && refs.UIPanelAvatar != null)
		{
			refs.UIPanelAvatar.SetActive(active);
		}
		if (active)
		{
			ShowUIPanels();
			return;
		}
		avatarAnimation.Pause();
		characterPoser.DeselectBones();
		if (refs != null && refs.avatarGenderPanel != null)
		{
			refs.avatarGenderPanel.SetActive(false);
		}
		appliedDesign = null;
	}

	public void ShowGenderPanel()
	{
		ReferenceManagerStart refs = ReferenceManagerStart.Instance;
		if (refs != null && refs.avatarGenderPanel != null)
		{
			refs.avatarGenderPanel.SetActive(true);
		}
	}

	public void HideUIPanels()
	{
		SetPanels(false);
	}

	public void ShowUIPanels()
	{
		SetPanels(true);
	}

	private void SetPanels(bool show)
	{
		ReferenceManagerStart refs = ReferenceManagerStart.Instance;
		if (refs == null)
		{
			return;
		}
		SetPanel(refs.avatarModePanel, show);
		SetPanel(refs.avatarPlayPausePanel, show);
		SetPanel(refs.avatarAnimationsPanel, show && currentMode == "animation");
		SetPanel(refs.avatarSilhouettePanel, show && currentMode == "sliders" && currentSliders != "empty");
		ShowSliders(show && currentMode == "sliders");
	}

	/// <summary>
	/// Shows the chosen body part's sliders (its entry of sliderParentObjects), set to how long that part is; the others hidden.
	/// </summary>
	private void ShowSliders(bool show)
	{
		GameObject[] parents = ReferenceManagerStart.Instance.sliderParentObjects;
		for (int i = 0; i < parents.Length; i++)
		{
			bool shown = show && SliderGroups[i] == currentSliders;
			SetPanel(parents[i], shown);
			if (shown)
			{
				parents[i].GetComponentInChildren<UISlider>().Set(PartLength(i) - 0.5f, false);
			}
		}
	}

	/// <summary>
	/// How long a body part is for the build: its first bone's length over its rest length.
	/// </summary>
	private float PartLength(int group)
	{
		int bone = sliderBones[group][0];
		return bones[bone].localPosition.magnitude / RestPositions(isFemale)[bone].magnitude;
	}

	/// <summary>
	/// A body part's slider (0 to 1) sets its bones' rest lengths from half to one and a half times the build's; the figure is
	/// kept in the design's bone positions. While the tutorial waits for it, a move counts as the camera's moves do.
	/// </summary>
	public void SliderMoved(int group, float value)
	{
		float scale = (value + 0.5f) / PartLength(group);
		foreach (int bone in sliderBones[group])
		{
			bones[bone].localPosition *= scale;
		}
		characterPoser.UpdateBoneRotationValues();
		if (TutorialManager.Instance.needSliderMovement)
		{
			TutorialManager.Instance.cameraMovementReceived++;
		}
	}

	private static void SetPanel(GameObject panel, bool show)
	{
		if (panel != null)
		{
			panel.SetActive(show);
		}
	}

	/// <summary>
	/// Picks the body-part group the sliders act on; "empty" shows none.
	/// </summary>
	public void SetSliders(string sliderGroup)
	{
		currentSliders = sliderGroup;
		ReferenceManagerStart refs = ReferenceManagerStart.Instance;
		if (refs != null)
		{
			SetPanel(refs.avatarSilhouettePanel, currentMode == "sliders" && sliderGroup != "empty" && GetAvatar() != null);
			ShowSliders(currentMode == "sliders" && GetAvatar() != null);
		}
	}

	/// <summary>
	/// The character editor's buttons: gender (Male/Female), play/pause, and the modes sliders,
	/// bones (posing) and animation.
	/// </summary>
	public void UIButtonPress(GameObject button)
	{
		string buttonName = button.name.ToLower();
		if (buttonName.Contains("female") || buttonName.Contains("male"))
		{
			SetGender(buttonName.Contains("female"));
			return;
		}
		if (buttonName.Contains("pause"))
		{
			avatarAnimation.Pause();
			return;
		}
		if (buttonName.Contains("play"))
		{
			avatarAnimation.Play();
			return;
		}
		if (buttonName.Contains("bone") || buttonName.Contains("pose"))
		{
			currentMode = "bones";
			avatarAnimation.Pause();
			if (TutorialManager.Instance.awaitingPoseSelection)
			{
				TutorialManager.Instance.ProgressTutorial();
			}
		}
		else if (buttonName.Contains("anim"))
		{
			currentMode = "animation";
			characterPoser.DeselectBones();
		}
		else
		{
			currentMode = "sliders";
			characterPoser.DeselectBones();
		}
		SetBoneTargetsActive(currentMode == "bones");
		ShowUIPanels();
	}

	private void SetGender(bool female)
	{
		isFemale = female;
		SetPanel((ReferenceManagerStart.Instance != null) ? ReferenceManagerStart.Instance.avatarGenderPanel : null, false);
		if (avatar == null)
		{
			return;
		}
		characterPoser.SetRestPositions(RestPositions(female));
		characterPoser.UpdateBoneRotationValues();
		if (TutorialManager.Instance.awaitingCharSpawn)
		{
			TutorialManager.Instance.ProgressTutorial();
		}
	}

	public void StopTween()
	{
		if (avatar != null)
		{
			iTween.Stop(avatar);
		}
	}

	public void UnloadUMAAssets()
	{
		if (avatar != null)
		{
			Object.Destroy(avatar);
		}
		avatar = null;
		umaData = null;
		appliedDesign = null;
		bones.Clear();
		characterPoser.SetBones(bones, new Vector3[0]);
	}
}
