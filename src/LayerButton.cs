/*
 * Shows one layer entry in a list, mirrors whether its shape is currently selected, and draws a
 * small thumbnail of either one mesh or a whole group of shapes. Awake hooks ToggleSelection to a
 * static selection event, and DeleteMe unhooks it before destroying the button. SetMeshInfo
 * subscribes to one mesh's change event and redraws the first thumbnail each time it fires.
 * SetGroupInfo drops that subscription and clones the first thumbnail once per grouped shape. It
 * then shears and places the clones and shrinks the whole cluster to fit the template thumbnail's
 * scale.
 */
using UnityEngine;

public class LayerButton : MonoBehaviour 
{
	/// <summary>
	/// Scene object this button stands for; matched against ShapeManager's selection and read for
	/// the group ids.
	/// </summary>
	public GameObject shape;
    /// <summary>
    /// Element 0 is the template thumbnail; SetGroupInfo replaces the whole array with clones of
    /// it.
    /// </summary>
    public GameObject[] layerThumbnailShapes;
    /// <summary>
    /// Cached state, so ToggleSelection only recolors when membership actually changes.
    /// </summary>
    public bool isSelected;
    public string layerName;
    /// <summary>
    /// Mesh whose change event is subscribed; null when none was set or after SetGroupInfo.
    /// </summary>
    private DataModelMesh dataModelMesh;
    
    public UISprite arrowSprite;
    public UILabel counterLabel;
    public Color colorWhenSelected;
    public Color colorWhenNotSelected;
 
    // Use this for initialization
    void Awake()
    {
        // Subscribed in Awake rather than OnEnable, so a disabled button keeps tracking selection;
        // the matching removal is in DeleteMe, not OnDestroy.
        EventDelegatemanager.onSelectAndDeselect += ToggleSelection;
    }
    void OnEnable()
    {
    }

    void OnDisable()
    {
        
    }

    void OnDestroy()
    {
        if (dataModelMesh != null)
        {
            // Drops the mesh subscription so the mesh no longer calls into a destroyed button.
            dataModelMesh.onMeshChangedE -= OnMeshChanged;
        }
    }

    /// <summary>
    /// Compares the selection with the cached flag and acts only on a transition, toggling the
    /// arrow and setting the "_Color2" material color of every thumbnail renderer. Any exception
    /// raised while checking or recoloring is caught and ignored here.
    /// </summary>
    public void ToggleSelection()
    {
        try
        {
            // Scans the selection list for an entry whose gameObject is this button's shape.
            if(ShapeManager.Instance.selectedShapes.Exists(m => m.gameObject == shape))
            {
                if (!isSelected)
                {
                    isSelected = true;
                    arrowSprite.enabled = true;
					foreach(GameObject go in layerThumbnailShapes)
						go.GetComponent<Renderer>().material.SetColor("_Color2",colorWhenSelected);
                }
            }
            else
            {
                if (isSelected)
                {
                    isSelected = false;
                    arrowSprite.enabled = false;
                    foreach(GameObject go in layerThumbnailShapes)
						go.GetComponent<Renderer>().material.SetColor("_Color2",colorWhenNotSelected);
                }
            }
        }
		catch(System.Exception exception)
		{
			
		}
    }

    /// <summary>
    /// When the shape editor is open, a click opens its save dialog instead of changing the
    /// selection.
    /// </summary>
    void OnClick()
    {
        if (ShapeEditor.IsShapeEditorEnabled)
        {
            ShapeEditor.Instance.ShowSaveDialog();
            return;
        }

        ShapeManager.Instance.SelectOrDeselectShape(shape);
        // Runs after the toggle, so it sees the updated selection.
        ShapeManager.Instance.OnSelectionChanged();
    }

    public string GetGroupUID()
    {
        // With no shape, the result is the empty string.
        string uid = string.Empty;
        if (shape != null)
        {
            uid = shape.GetComponent<ViewShape>().dataModelShape.modelBase.groupUID;
        }
        return uid;
    }

    public int GetGroupCreatorID()
    {
        // With no shape, -2 is returned as the group creator id.
        int groupID = -2;
        if (shape != null)
        {
            groupID = shape.GetComponent<ViewShape>().dataModelShape.modelBase.groupCreatorID;
        }
        return groupID;
    }

    public void UpdateName(string name)
    {
        gameObject.name = name;
    }

    public void DeleteMe()
    {
        EventDelegatemanager.onSelectAndDeselect -= ToggleSelection;
        // Destroy only takes effect at the end of the frame, so unparenting first removes the
        // button from its parent's children at once.
        transform.parent = null;
        Destroy(gameObject);
    }

    public void UpdatePosition()
    {
        // Names the object after the shape's local z, for example "0.3", overwriting any name set
        // by UpdateName.
        gameObject.name = shape.transform.localPosition.z.ToString();
    }

    /// <summary>
    /// Counts 0 to 9 show as the digit and anything above as "+", so 12 shows "+"; the label is
    /// enabled even for 0.
    /// </summary>
    private void ShowCount(int count)
    {
        if (count > 9)
        {
            counterLabel.text = "+";
        }
        else {
            counterLabel.text = count.ToString();
        }
        counterLabel.enabled = true;
    }

    /// <summary>
    /// The old subscription is removed before the new one is added, so one button never listens to
    /// two meshes at once. The immediate OnMeshChanged call builds the thumbnail without waiting
    /// for a change.
    /// </summary>
    public void SetMeshInfo(DataModelMesh meshData)
    {
        if (dataModelMesh != null)
        {
            dataModelMesh.onMeshChangedE -= OnMeshChanged;
        }

        dataModelMesh = meshData;
        dataModelMesh.onMeshChangedE += OnMeshChanged;
        OnMeshChanged();
    }

    void OnMeshChanged()
    {
        // Only the first thumbnail is regenerated from the mesh.
        MeshManager.Instance.GenerateMesh(layerThumbnailShapes [0], dataModelMesh, false);
    }

	public void SetGroupInfo(DataModelShape[] shapesInGroup)
	{
		// Clearing the mesh stops mesh changes from redrawing slot 0 over the group thumbnails.
		if (dataModelMesh != null)
		{
			dataModelMesh.onMeshChangedE -= OnMeshChanged;
			dataModelMesh = null;
		}

		// The count is shown even when the group is empty, in which case nothing else changes.
		ShowCount(shapesInGroup.Length);

        if (shapesInGroup.Length > 0)
        {
            // The template stays in the scene but leaves the array; a second call would use the
            // first clone as its template.
            GameObject originalLayerThumbnailShape = layerThumbnailShapes[0];
            layerThumbnailShapes = new GameObject[shapesInGroup.Length];
            for (int i = 0; i < shapesInGroup.Length; i++)
            {
                // Initial set up. We create a duplicate of the original shape
                DataModelShape shape = shapesInGroup[i];
                // Only the first keyframe supplies each clone's position, scale, rotation and
                // shear; each clone gets z of i / ViewShape.layersPerUnitZ, stacking the clones by
                // their index i.
                DataModel.DataKeyframe initialKeyframe = shape.modelBase.keyframes[0];
                GameObject newLayerThumbnailShape = GameObject.Instantiate(originalLayerThumbnailShape);
                newLayerThumbnailShape.transform.parent = originalLayerThumbnailShape.transform.parent;
                newLayerThumbnailShape.transform.localPosition = new Vector3(initialKeyframe.positionX, initialKeyframe.positionY, i / ViewShape.layersPerUnitZ);
                newLayerThumbnailShape.transform.localScale = new Vector3(initialKeyframe.scaleX, initialKeyframe.scaleY, 1f);
                // Rotating about -forward makes the stored angle turn the opposite way to Unity's
                // usual positive z rotation.
                newLayerThumbnailShape.transform.localRotation = Quaternion.AngleAxis(initialKeyframe.rotation, -Vector3.forward);
                layerThumbnailShapes[i] = newLayerThumbnailShape;

                // Apply shape's transform
                DataModelMesh meshData = MeshManager.Instance.GetMeshData(shape.modelBase.meshUID);
                // Without mesh data, the clone keeps the template's mesh, unsheared.
                if (meshData != null)
                {
                    Matrix4x4 shearMatrix = shape.GetShearMatrix(new Vector2(initialKeyframe.shearX, initialKeyframe.shearY));
                    MeshManager.Instance.GenerateMesh(newLayerThumbnailShape, meshData, false);
                    Mesh mesh = newLayerThumbnailShape.GetComponent<MeshFilter>().mesh;
                    Vector3[] shearedVertices = new Vector3[mesh.vertices.Length];
                    for (int j = 0; j < mesh.vertices.Length; j++)
                    {
                        // Each vertex is moved through the shear matrix built from the first
                        // keyframe's shear values.
                        shearedVertices[j] = shearMatrix.MultiplyPoint(mesh.vertices[j]);
                    }
                    // The sheared array must be assigned back, and RecalculateBounds keeps the
                    // renderer bounds used below in step with the sheared shape.
                    mesh.vertices = shearedVertices;
                    mesh.RecalculateBounds();
                }
            }

            // Get the median point between all the shapes
            Vector3 median = Vector3.zero;
            // The mean of the bounds centers: centers (0,0) and (2,4) give (1,2).
            foreach (GameObject layerThumbnailShape in layerThumbnailShapes) 
            {
                median += layerThumbnailShape.GetComponent<Renderer>().bounds.center;
            }
            // Length is at least 1 here, so the division is defined.
            median /= layerThumbnailShapes.Length;

            // Encapsulate the bounds of all the thumbnail shapes
            Bounds encapsulatedBounds = new Bounds(median, Vector3.zero);
            foreach (GameObject layerThumbnailShape in layerThumbnailShapes) 
            {
                encapsulatedBounds.Encapsulate(layerThumbnailShape.GetComponent<Renderer>().bounds);
            }

            // Get the top right (A) + bottom left (B) corners of the encapsulated bounds
            Vector3 a = new Vector3(encapsulatedBounds.center.x + encapsulatedBounds.extents.x, encapsulatedBounds.center.y + encapsulatedBounds.extents.y, 0);
            Vector3 b = new Vector3(encapsulatedBounds.center.x - encapsulatedBounds.extents.x, encapsulatedBounds.center.y - encapsulatedBounds.extents.y, 0);
            // Both corners are projected to screen pixels and multiplied by the camera's
            // orthographic size before their spans are compared.
            Vector3 aScreen = ReferenceManagerSplash.Instance.editorShapesCamera.orthographicSize * ReferenceManagerSplash.Instance.editorShapesCamera. WorldToScreenPoint(a);
            Vector3 bScreen = ReferenceManagerSplash.Instance.editorShapesCamera.orthographicSize * ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(b);

            // This us the scale to increase the encapsulated shapes so that they are the same scale as our original shape
            Vector3 originalLayerThumbnailShapeScale = originalLayerThumbnailShape.transform.localScale;
            float thumbnailScaleFactorX = originalLayerThumbnailShapeScale.x / (aScreen.x - bScreen.x);
            float thumbnailScaleFactorY = originalLayerThumbnailShapeScale.y / (aScreen.y - bScreen.y);
            // The smaller factor keeps the aspect ratio and fits both axes; a scale of (1,1) over
            // spans of 200 by 100 gives 0.005 and 0.01, so 0.005.
            float thumbnailScaleFactorMin = thumbnailScaleFactorX < thumbnailScaleFactorY ? thumbnailScaleFactorX : thumbnailScaleFactorY;

            // Scale and reposition all the thumbnail shapes so that they have the same relative scale and position between each other
            Vector3 originalPosition = originalLayerThumbnailShape.transform.localPosition;
            // The template sits at zero for the moment, so its world position is the reference
            // point; it is restored after the loop.
            originalLayerThumbnailShape.transform.localPosition = Vector3.zero;
            foreach (GameObject layerThumbnailShape in layerThumbnailShapes) 
            {
                layerThumbnailShape.transform.localScale = new Vector3(
                    layerThumbnailShape.transform.localScale.x * thumbnailScaleFactorMin, 
                    layerThumbnailShape.transform.localScale.y * thumbnailScaleFactorMin, 
                    1f);
                // Shifts each clone in world space so that the group's mean center lands on the
                // template's world position.
                layerThumbnailShape.transform.position -= new Vector3(
                    median.x - originalLayerThumbnailShape.transform.position.x, 
                    median.y - originalLayerThumbnailShape.transform.position.y, 0f);
                // Scales the recentered x and y offsets by the factor, adds the template's
                // position, and negates z.
                layerThumbnailShape.transform.localPosition = originalPosition + new Vector3(
                    layerThumbnailShape.transform.localPosition.x * thumbnailScaleFactorMin, 
                    layerThumbnailShape.transform.localPosition.y * thumbnailScaleFactorMin, 
                    -layerThumbnailShape.transform.localPosition.z);
            }
            originalLayerThumbnailShape.transform.localPosition = originalPosition;
        }
	}
}
