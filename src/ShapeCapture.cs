using System;
using System.IO;
using UnityEngine;
using PicaVoxel;

/// <summary>
/// The capture step that turns something made in the editor into a mesh of the user's library: a
/// shape drawn in the shape editor, or blocks selected in the blocker. It is shown on its own in
/// front of the capture camera, the user turns, pans and zooms that view, and the capture takes
/// the picture used as the mesh's icon. The mesh is then saved on this device and sent to the
/// server (DataModelMesh.Save), put first in its drawer category, and a new drawn shape is added
/// to the design.
/// </summary>
public class ShapeCapture : MonoBehaviour
{
	public static ShapeCapture Instance;

	public GameObject rootPanel;
	public Camera captureCamera;
	public Transform stage;			// where the captured object sits, in front of captureCamera

	/// <summary>
	/// The blocks being captured. ModifyTerrain also uses it as scratch space: the blocker brush
	/// holds its voxel array.
	/// </summary>
	public Volume volume;

	public Material materialMeshOutline;
	public Material materialMeshShadow;

	public Camera CurrentCamera
	{
		get { return captureCamera; }
	}

	private EnuDesignType _module;
	private DataModelMesh _mesh;
	private GameObject _previewObject;

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Opens the capture of a shape drawn in the shape editor (Shaper, with its mesh) or of the
	/// blocks ModifyTerrain copied into volume (Voxel).
	/// </summary>
	public void OpenCaptureProcess(EnuDesignType module, DataModelMesh meshData = null)
	{
		_module = module;
		_mesh = meshData;

		rootPanel.SetActive(true);
		captureCamera.enabled = true;

		Bounds bounds;
		if (module == EnuDesignType.Voxel)
		{
			// The volume's origin is its corner, so it is moved back by half its size to sit
			// centred on the stage.
			Vector3 size = new Vector3(volume.XSize, volume.YSize, volume.ZSize) * volume.VoxelSize;
			volume.transform.position = stage.position - size * 0.5f;
			volume.UpdateAllChunks();
			bounds = new Bounds(stage.position, size);
		}
		else
		{
			_previewObject = NGUITools.AddChild(stage.gameObject);
			_previewObject.name = meshData.meshName;
			Mesh mesh = MeshManager.Instance.GetMesh(meshData);
			_previewObject.AddComponent<MeshFilter>().mesh = mesh;
			_previewObject.AddComponent<MeshRenderer>().material = ShapeManager.Instance.materialMaker3DObject;

			// Outline and shadow copies, slightly larger and offset, as the mesh importer draws
			// its model.
			AddPreviewCopy(mesh, materialMeshOutline, new Vector3(0.04f, 0.04f, 0.04f));
			AddPreviewCopy(mesh, materialMeshShadow, new Vector3(0.09f, 0.04f, 0.14f));

			bounds = new Bounds(stage.position, mesh.bounds.size);
		}

		// The camera starts from its home view, with the field of view fitted to the object and a
		// margin: 2*atan(0.7*size/distance).
		CameraOrbit orbit = captureCamera.GetComponent<CameraOrbit>();
		if (orbit != null)
		{
			orbit.ResetView();
		}
		float largestSide = Mathf.Max(bounds.size.x, Mathf.Max(bounds.size.y, bounds.size.z));
		float distance = (captureCamera.transform.position - stage.position).magnitude;
		captureCamera.fieldOfView = 2f * Mathf.Atan(0.7f * largestSide / distance) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// The capture button: takes the picture and finishes the mesh.
	/// </summary>
	public void Capture()
	{
		StartCoroutine(CaptureIcon());
	}

	/// <summary>
	/// Closes the capture without a picture. With keepShape a drawn shape is still saved and added,
	/// just without an icon; otherwise (leaving the editor) only an edited shape's mesh is saved.
	/// Captured blocks are dropped either way.
	/// </summary>
	public void Cancel(bool keepShape)
	{
		if (_module == EnuDesignType.Shaper && _mesh != null && (keepShape || !IsNewShape()))
		{
			FinishShape(null, null);
		}
		Close();
	}

	System.Collections.IEnumerator CaptureIcon()
	{
		yield return new WaitForEndOfFrame();

		// A 256-pixel square from the middle of the capture camera's view is the large icon, and a
		// 64-pixel copy is the drawer thumbnail.
		Vector3 centre = captureCamera.ViewportToScreenPoint(new Vector3(0.5f, 0.5f, 0f));
		Texture2D largeIcon = new Texture2D(256, 256, TextureFormat.ARGB32, false);
		largeIcon.ReadPixels(new Rect(centre.x - 128f, centre.y - 128f, 256f, 256f), 0, 0);
		largeIcon.Apply();

		Texture2D thumbnail = new Texture2D(256, 256, TextureFormat.ARGB32, false);
		thumbnail.SetPixels(largeIcon.GetPixels());
		thumbnail.Apply();
		TextureScale.Bilinear(thumbnail, 64, 64);

		if (_module == EnuDesignType.Voxel)
		{
			FinishBlocks(thumbnail, largeIcon);
		}
		else
		{
			FinishShape(thumbnail, largeIcon);
		}
		Close();
	}

	/// <summary>
	/// A drawn shape: a new one goes into the "_drawn" category and onto the canvas as a drawn
	/// shape (its undo removes the mesh again), which ends the tutorial's drawing step; an edited
	/// one only has its mesh saved again.
	/// </summary>
	void FinishShape(Texture2D thumbnail, Texture2D largeIcon)
	{
		DataModelMesh mesh = _mesh;
		bool isNewShape = IsNewShape();

		SetIcons(mesh, thumbnail, largeIcon);

		if (isNewShape)
		{
			mesh.isInDrawer = true;
			mesh.unlocked = true;
			mesh.modificationDate = DateTime.Now;
			MeshManager.Instance.AddMeshData(mesh);
			mesh.Save(true, true);

			PopulateAssets.Instance.AddNewShape(mesh.uniqueID, "_drawn");
			if (ShapePanelManager.Instance != null)
			{
				ShapePanelManager.Instance.ShapeAddedToCategory();
			}

			ShapeManager.Instance.newDrawnShape = true;
			ShapeManager.Instance.AddAndSelectShape(Vector3.zero, mesh.uniqueID);
			if (TutorialManager.Instance != null && TutorialManager.Instance.awaitingDrawnShape)
			{
				TutorialManager.Instance.ProgressTutorial();
			}
		}
		else
		{
			mesh.Save(true, true);
			HandleSocialEvents.Instance.EditMesh(mesh, false);
			if (thumbnail != null && SocialManager.IsConnectedToInternet)
			{
				StartCoroutine(SocialManager.Instance.EditMeshIcons(mesh.uniqueID, thumbnail.EncodeToPNG(), largeIcon.EncodeToPNG(), null, HandleSocialEvents.Instance.gameObject));
			}
		}
	}

	/// <summary>
	/// Captured blocks become a new block mesh in the "_mine" category; its voxel data is what
	/// World.AddCapture reads back when it is used.
	/// </summary>
	void FinishBlocks(Texture2D thumbnail, Texture2D largeIcon)
	{
		DataModelMesh mesh = new DataModelMesh();
		mesh.uniqueID = SocialManager.Instance.GenerateGUID();
		mesh.meshName = "Capture";
		mesh.meshType = DataModel.MeshType.VoxelMesh;
		mesh.voxelData = volume.SaveForSerialize();
		mesh.isBaseDataLoaded = true;
		mesh.isInVoxelDrawer = true;
		mesh.unlocked = true;
		mesh.modificationDate = DateTime.Now;

		SetIcons(mesh, thumbnail, largeIcon);
		MeshManager.Instance.AddMeshData(mesh);
		mesh.Save(true, true);

		PopulateAssets.Instance.AddNewShape(mesh.uniqueID, "_mine");
	}

	/// <summary>
	/// The thumbnail is saved by SetTexture; the large icon is written next to it and kept, as the
	/// server upload reads both.
	/// </summary>
	void SetIcons(DataModelMesh mesh, Texture2D thumbnail, Texture2D largeIcon)
	{
		if (thumbnail == null)
		{
			return;
		}

		mesh.SetTexture(thumbnail, true);
		File.WriteAllBytes(MakerAssets.PATH_MESHES + mesh.uniqueID + "_lrg.png", largeIcon.EncodeToPNG());
		mesh.largeTexture = largeIcon;
	}

	bool IsNewShape()
	{
		foreach (GameObject shape in ShapeManager.Instance.shapes)
		{
			if (shape.GetComponent<ViewShape>().dataModelShape.modelBase.meshUID == _mesh.uniqueID)
			{
				return false;
			}
		}
		return true;
	}

	void AddPreviewCopy(Mesh mesh, Material material, Vector3 offset)
	{
		GameObject copy = NGUITools.AddChild(_previewObject);
		copy.transform.localScale = Vector3.one * 1.08f;
		copy.transform.localPosition = -offset;
		copy.AddComponent<MeshFilter>().mesh = mesh;
		copy.AddComponent<MeshRenderer>().material = material;
	}

	void Close()
	{
		if (_previewObject != null)
		{
			Destroy(_previewObject);
			_previewObject = null;
		}
		if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Capture)
		{
			ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
		}

		captureCamera.enabled = false;
		rootPanel.SetActive(false);
		_mesh = null;
	}
}
