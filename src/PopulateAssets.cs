using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fills the editor's shape drawers from the local mesh library (MeshManager). HandleSocialEvents
/// keeps the mesh ids of every category; the drawer of the module being edited shows one
/// OnDragShape item per mesh of the current category, the gears drawer shows the built-in gears,
/// and the shape explorer's search grid is filled the same way.
/// </summary>
public class PopulateAssets : MonoBehaviour
{
	public static PopulateAssets Instance;

	public GameObject shapeItemPrefab;		// drawer item carrying an OnDragShape
	public GameObject loadingItemPrefab;	// LoadingDrawerItem put after the shapes when some are not on this device

	public Texture2D involuteGearIcon;
	public Texture2D customGearIcon;

	[HideInInspector]
	public bool hasPopulatedDrawers;

	/// <summary>
	/// Mesh of the shape open in the shape editor; tapping any other drawer shape asks to save.
	/// </summary>
	[HideInInspector]
	public string selectedShapeId = string.Empty;

	// The categories the shaper and blocker drawers are showing, empty when they show nothing.
	[HideInInspector]
	public string displayedEditorCategory = string.Empty;
	[HideInInspector]
	public string displayedEditorCategoryVoxel = string.Empty;

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// First fill of every drawer when the editor opens.
	/// </summary>
	public void PopulateItemsInDrawers()
	{
		PopulateShapes(false, EnuDesignType.Shaper);
		PopulateShapes(false, EnuDesignType.Voxel);
		PopulateShapes(false, EnuDesignType.Gears);
		hasPopulatedDrawers = true;
	}

	/// <summary>
	/// Shows the meshes of a category in the drawer of a module (NoModule: the design being
	/// edited), or in the shape explorer's search grid. The category is the user's current one for
	/// that module unless one is given. Ids whose mesh is not on this device are skipped and a
	/// LoadingDrawerItem after the shapes offers a refresh, or explains when offline.
	/// </summary>
	public void PopulateShapes(bool isFromShapeExplorer = false, EnuDesignType module = EnuDesignType.NoModule, bool clearGrid = true, bool keepScrollPosition = false, string category = "")
	{
		if (module == EnuDesignType.NoModule)
		{
			DesignInfo design = ShapeManager.Instance != null ? ShapeManager.Instance.GetDesign() : null;
			module = design != null ? design.designType : EnuDesignType.Shaper;
		}

		GameObject grid;
		UIScrollView scrollView;
		GameObject loadingIndicator = null;
		if (isFromShapeExplorer)
		{
			grid = ShapeExplorer.Instance.searchGrid.gameObject;
			scrollView = ShapeExplorer.Instance.searchPanelScrollView;
			loadingIndicator = ShapeExplorer.Instance.searchLoadingIndicator;
		}
		else if (module == EnuDesignType.Voxel)
		{
			grid = ReferenceManagerStart.Instance.shape3DInVoxelGrid;
			scrollView = ReferenceManagerStart.Instance.shape3DInVoxelDraggablePanel;
			if (VoxelPanelManager.Instance != null)
			{
				loadingIndicator = VoxelPanelManager.Instance.shapesLoadingIndicator;
			}
		}
		else if (module == EnuDesignType.Gears)
		{
			grid = ReferenceManagerStart.Instance.shape3DInGearsGrid;
			scrollView = ReferenceManagerStart.Instance.shape3DInGearsDraggablePanel;
		}
		else
		{
			grid = ReferenceManagerStart.Instance.shape3DInShapePanelGrid;
			scrollView = ReferenceManagerStart.Instance.shape3DInShapePanelDraggablePanel;
			if (ShapePanelManager.Instance != null)
			{
				loadingIndicator = ShapePanelManager.Instance.shapesLoadingIndicator;
			}
		}

		List<string> meshIds = new List<string>();
		if (module == EnuDesignType.Gears && !isFromShapeExplorer)
		{
			foreach (DataModelMesh gearMesh in MeshManager.Instance.defaultGearMeshes)
			{
				meshIds.Add(gearMesh.uniqueID);
			}
		}
		else
		{
			Dictionary<string, List<string>> categories = HandleSocialEvents.Instance.meshInCategoriesIds;
			string currentCategory = UserSettings.Instance.currentCategory;
			if (module == EnuDesignType.Voxel)
			{
				categories = HandleSocialEvents.Instance.meshInVoxelCategoriesIds;
				currentCategory = UserSettings.Instance.currentCategoryVoxel;
			}
			else if (module == EnuDesignType.Hero)
			{
				categories = HandleSocialEvents.Instance.meshInHeroCategoriesIds;
				currentCategory = UserSettings.Instance.currentCategoryHero;
			}

			if (category == string.Empty)
			{
				category = currentCategory;
			}
			if (categories.ContainsKey(category))
			{
				meshIds.AddRange(categories[category]);
			}

			if (!isFromShapeExplorer)
			{
				if (module == EnuDesignType.Voxel)
				{
					displayedEditorCategoryVoxel = category;
				}
				else
				{
					displayedEditorCategory = category;
				}
			}
		}

		if (clearGrid)
		{
			ClearShapeGrid(grid, keepScrollPosition ? null : scrollView, 0);
		}

		bool someMissing = false;
		foreach (string meshId in meshIds)
		{
			DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshId);
			if (mesh == null)
			{
				someMissing = true;
				continue;
			}
			AddShapeItem(grid, mesh, isFromShapeExplorer);
		}

		if (someMissing)
		{
			GameObject loadingItem = NGUITools.AddChild(grid, loadingItemPrefab);
			LoadingDrawerItem drawerItem = loadingItem.GetComponent<LoadingDrawerItem>();
			if (drawerItem == null)
			{
				drawerItem = loadingItem.AddComponent<LoadingDrawerItem>();
			}
			drawerItem.SwitchIcon(SocialManager.Instance.m_bIsConnectedToInternet ? "refresh" : "error");
		}

		if (loadingIndicator != null)
		{
			loadingIndicator.SetActive(false);
		}

		RepositionGrid(grid, keepScrollPosition ? null : scrollView);

		if (!isFromShapeExplorer)
		{
			hasPopulatedDrawers = true;
		}
	}

	/// <summary>
	/// Adds a shape made on this device (drawn, imported or converted) to the front of its category,
	/// the category on screen when none is given, and shows it at once when that category is the
	/// one in the drawer. A category this device has not loaded yet is left for the drawer to load.
	/// </summary>
	public void AddNewShape(string meshId, string category)
	{
		DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshId);
		if (mesh == null)
		{
			return;
		}

		bool isVoxel = mesh.meshType == DataModel.MeshType.VoxelMesh;
		Dictionary<string, List<string>> categories = isVoxel ? HandleSocialEvents.Instance.meshInVoxelCategoriesIds : HandleSocialEvents.Instance.meshInCategoriesIds;
		string currentCategory = isVoxel ? UserSettings.Instance.currentCategoryVoxel : UserSettings.Instance.currentCategory;

		if (category == string.Empty)
		{
			category = currentCategory;
		}
		if (!categories.ContainsKey(category))
		{
			return;
		}
		if (!categories[category].Contains(meshId))
		{
			categories[category].Insert(0, meshId);
		}
		// The shop's own pack of that category, once loaded, lists it too; one not loaded yet
		// loads the whole category when it's opened.
		EnuDesignType module = isVoxel ? EnuDesignType.Voxel : EnuDesignType.Shaper;
		ShapeExplorer.ShapePackData pack = ShapeExplorer.Instance.GetShapePackData(module, category);
		if (pack != null && pack.meshIdsInPack.Count > 0 && !pack.meshIdsInPack.Contains(meshId))
		{
			ShapeExplorer.Instance.AddShapeToInternalPack(module, category, meshId);
		}

		if (category == currentCategory)
		{
			PopulateShapes(false, isVoxel ? EnuDesignType.Voxel : EnuDesignType.Shaper);
		}
	}

	/// <summary>
	/// Shows the drawer that matches a design when it is opened, refilling it when its category
	/// changed since it was last filled.
	/// </summary>
	public void UpdateGridShapes(EnuDesignType designType)
	{
		if (designType == EnuDesignType.Voxel)
		{
			if (displayedEditorCategoryVoxel != UserSettings.Instance.currentCategoryVoxel)
			{
				PopulateShapes(false, EnuDesignType.Voxel);
			}
		}
		else if (designType == EnuDesignType.Gears)
		{
			if (ReferenceManagerStart.Instance.shape3DInGearsGrid.transform.childCount == 0)
			{
				PopulateShapes(false, EnuDesignType.Gears);
			}
		}
		else if (displayedEditorCategory != UserSettings.Instance.currentCategory)
		{
			PopulateShapes(false, EnuDesignType.Shaper);
		}
	}

	/// <summary>
	/// Unlocking moves shapes to the front of their category list; the drawers on screen are
	/// refilled in the new order, keeping their scroll position.
	/// </summary>
	public void RefreshCurrentCategoryIndexes()
	{
		if (displayedEditorCategory != string.Empty)
		{
			PopulateShapes(false, EnuDesignType.Shaper, true, true, displayedEditorCategory);
		}
		if (displayedEditorCategoryVoxel != string.Empty)
		{
			PopulateShapes(false, EnuDesignType.Voxel, true, true, displayedEditorCategoryVoxel);
		}
	}

	/// <summary>
	/// After a logout no drawer counts as showing a category.
	/// </summary>
	public void ResetCurrentCategories()
	{
		displayedEditorCategory = string.Empty;
		displayedEditorCategoryVoxel = string.Empty;
	}

	/// <summary>
	/// Empties the shaper drawer, the blocker drawer (voxel) or the shape explorer's search grid.
	/// </summary>
	public void ClearShapes(bool isFromShapeExplorer, bool voxel = false)
	{
		if (isFromShapeExplorer)
		{
			ClearShapeGrid(ShapeExplorer.Instance.searchGrid.gameObject, ShapeExplorer.Instance.searchPanelScrollView, 0);
		}
		else if (voxel)
		{
			ClearShapeGrid(ReferenceManagerStart.Instance.shape3DInVoxelGrid, ReferenceManagerStart.Instance.shape3DInVoxelDraggablePanel, 0);
			displayedEditorCategoryVoxel = string.Empty;
		}
		else
		{
			ClearShapeGrid(ReferenceManagerStart.Instance.shape3DInShapePanelGrid, ReferenceManagerStart.Instance.shape3DInShapePanelDraggablePanel, 0);
			displayedEditorCategory = string.Empty;
		}
	}

	/// <summary>
	/// Destroys the grid's items from index firstItemToRemove on. They are taken out of the grid
	/// first, as Destroy only happens at the end of the frame and the grid is often refilled and
	/// read in the same frame.
	/// </summary>
	public void ClearShapeGrid(GameObject grid, UIScrollView scrollView, int firstItemToRemove)
	{
		for (int i = grid.transform.childCount - 1; i >= firstItemToRemove; i--)
		{
			GameObject item = grid.transform.GetChild(i).gameObject;
			item.transform.parent = null;
			Destroy(item);
		}

		RepositionGrid(grid, scrollView);
	}

	/// <summary>
	/// Shows only the shaper drawer's shapes that carry the tag picked in the drawer's tag list; an
	/// empty pick, or the list's first entry, shows them all.
	/// </summary>
	public void SetTagForGridShapes(bool reposition)
	{
		UIPopupListEx tagList = ShapePanelManager.Instance.popupListMeshTags;
		string tag = tagList.value;
		bool showAll = string.IsNullOrEmpty(tag) || (tagList.items.Count > 0 && tagList.items[0] == tag);

		GameObject grid = ReferenceManagerStart.Instance.shape3DInShapePanelGrid;
		for (int i = 0; i < grid.transform.childCount; i++)
		{
			Transform item = grid.transform.GetChild(i);
			OnDragShape dragShape = item.GetComponentInChildren<OnDragShape>();
			if (dragShape != null && dragShape.GetMesh != null)
			{
				item.gameObject.SetActive(showAll || dragShape.GetMesh.ContainsTag(tag));
			}
		}

		if (reposition)
		{
			RepositionGrid(grid, ReferenceManagerStart.Instance.shape3DInShapePanelDraggablePanel);
		}
	}

	/// <summary>
	/// One drawer item for a mesh: its icon (the gear icons for generated gears, otherwise the
	/// mesh thumbnail, fetched when it is not on this device), lock, new and selected marks.
	/// </summary>
	GameObject AddShapeItem(GameObject grid, DataModelMesh mesh, bool inShapeExplorer)
	{
		GameObject item = NGUITools.AddChild(grid, shapeItemPrefab);
		OnDragShape dragShape = item.GetComponentInChildren<OnDragShape>(true);
		if (dragShape == null)
		{
			dragShape = item.AddComponent<OnDragShape>();
		}

		dragShape.inShapeExplorer = inShapeExplorer;
		dragShape.SetMeshInfo(mesh);

		UITexture iconTexture = dragShape.iconTexture;
		if (iconTexture != null)
		{
			if (mesh.meshType == DataModel.MeshType.GearCustom)
			{
				iconTexture.mainTexture = mesh.meshName.Contains("involute") ? involuteGearIcon : customGearIcon;
			}
			else
			{
				mesh.onTextureChangedE -= dragShape.OnTextureChanged;
				mesh.onTextureChangedE += dragShape.OnTextureChanged;
				iconTexture.mainTexture = mesh.GetTexture();

				bool fetching = false;
				if (iconTexture.mainTexture == null && !string.IsNullOrEmpty(mesh.pictureUrl) && SocialManager.Instance.m_bIsConnectedToInternet)
				{
					fetching = true;
					if (!mesh.isTextureRequestRunning)
					{
						mesh.isTextureRequestRunning = true;
						if (!mesh.pictureUrl.EndsWith(".jpg"))
						{
							mesh.pictureUrl = mesh.pictureUrl + ".jpg";
						}
						StartCoroutine(SocialManager.Instance.LoadMeshTextureWWW(mesh.pictureUrl, mesh.uniqueID, iconTexture));
					}
				}
				if (dragShape.loadingIndicator != null)
				{
					dragShape.loadingIndicator.SetActive(fetching);
				}
			}
		}

		if (dragShape.newIconObject != null)
		{
			dragShape.newIconObject.SetActive(mesh.newShape);
		}
		if (dragShape.selectedObject != null)
		{
			dragShape.selectedObject.SetActive(mesh.uniqueID == selectedShapeId);
		}

		return item;
	}

	void RepositionGrid(GameObject grid, UIScrollView scrollView)
	{
		UIGrid uiGrid = grid.GetComponent<UIGrid>();
		if (uiGrid != null)
		{
			if (grid.activeInHierarchy)
			{
				uiGrid.Reposition();
			}
			else
			{
				uiGrid.repositionNow = true;
			}
		}

		if (scrollView != null)
		{
			scrollView.ResetPosition();
		}
	}
}
