/*
 * Drives the voxel editor's category picker. It shows the current category's small image on the
 * category button, builds a grid of CategoryButton children when the picker opens, destroys them
 * when it closes, and switches the shape list when a category is chosen. Switching writes the
 * shared UserSettings.currentCategoryVoxel and reads the per-category mesh-id cache in
 * HandleSocialEvents. If the category is cached, shapes populate from that cache. If not and the
 * app is offline, the cache is rebuilt from meshes held by MeshManager. If not and online,
 * SocialManager is asked for mesh info and a loading indicator is shown. CategoryImageReceived
 * reloads images once a pack image is on disk.
 */
using System.Collections.Generic;
using System.Collections;
using System.IO;

using UnityEngine;


public class VoxelPanelManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the last instance to wake is the one stored here.
	/// </summary>
	public static VoxelPanelManager Instance;

	public UITexture categoryButtonTexture;
	public GameObject categoryButtonLoadingObject;
	public GameObject categoryRootPanel;
	public UIGrid categoryButtonGrid;
	public UIScrollView categoryScrollView;
	public GameObject newShapesBadge;
	public GameObject noResultsObject;
	public GameObject finishButton;
	public GameObject colorsPanel;
	public GameObject shapesLoadingIndicator;
	public GameObject labelGoOnline;

	/// <summary>
	/// Buttons created by CategoryButtonPressed. CloseCategoryPanel destroys them and empties the
	/// list, so the grid is rebuilt each time the picker opens.
	/// </summary>
	private List<CategoryButton> _categoryButtons = new List<CategoryButton>();


	void Awake()
	{
		Instance = this;
		
		// If the voxel grid already holds shapes when this wakes, the loading indicator is hidden
		// at once.
		if ( ReferenceManagerStart.Instance && ReferenceManagerStart.Instance.shape3DInVoxelGrid.transform.childCount > 0 )
		{
			shapesLoadingIndicator.SetActive(false);
		}
	}


	void Start()
	{
		RefreshUserCategories();

		// Shows the new badge while any category still has an entry in newBlocksInCategory.
		// UserCategoryChanged hides it when the last entry is removed.
		if ( UserSettings.Instance.newBlocksInCategory.Count > 0 )
		{
			newShapesBadge.SetActive(true);
		}
	}


	public void CategoryButtonPressed()
	{
		categoryRootPanel.SetActive(true);
		ReferenceManagerStart.Instance.blockSizePanel.SetActive(false);

		foreach ( string category in UserSettings.Instance.userCategoriesVoxel )
		{
			// Adds one button per user voxel category, in the order of userCategoriesVoxel. The
			// button matching the current category is selected.
			GameObject newCategoryButton = NGUITools.AddChild(categoryButtonGrid.gameObject, ReferenceManagerStart.Instance.categoryButtonPrefab, Vector3.zero);
			CategoryButton categoryButtonScript = newCategoryButton.GetComponent<CategoryButton>();
			categoryButtonScript.SetCategory(category);
			
			if ( UserSettings.Instance.currentCategoryVoxel == category )
			{
				// highlight current category button
				categoryButtonScript.Select();
			}
			
			_categoryButtons.Add(categoryButtonScript);
		}
		
		// Layout waits one frame so the grid sees its new children before Reposition, then waits
		// another frame before the scroll view resets to the repositioned content.
		StartCoroutine(RepositionCategoryGrid());
	}


	IEnumerator RepositionCategoryGrid()
	{
		yield return null;
		categoryButtonGrid.Reposition();
		yield return null;
		categoryScrollView.ResetPosition();
	}


	public void CloseCategoryPanel()
	{
		categoryRootPanel.SetActive(false);
		// The block size panel stays hidden while a tutorial runs.
		if ( ! TutorialManager.Instance.IsATutorialRunning() )
		{
			ReferenceManagerStart.Instance.blockSizePanel.SetActive(true);
		}

		foreach ( CategoryButton button in _categoryButtons )
		{
			// Destroys the whole button object, not just the script. Clearing the list afterwards
			// keeps stale references out of later loops.
			GameObject.Destroy(button.gameObject);
		}
		_categoryButtons.Clear();
	}


	/// <summary>
	/// Every open button for this pack reloads its image. If the pack is the current category, the
	/// main button is refreshed too; its category string is an underscore plus the id, so pack 42
	/// matches "_42".
	/// </summary>
	public void CategoryImageReceived(int packId)
	{
		foreach ( CategoryButton button in _categoryButtons )
		{
			if ( button.packId == packId )
			{
				
				button.SetImageFromDisk();
				
			}
		}

		if ( UserSettings.Instance.currentCategoryVoxel == "_" + packId )
		{
			// refresh image in current category button
			RefreshUserCategories();
		}
	}


	public void RefreshUserCategories()
	{
		string categoryString = UserSettings.Instance.currentCategoryVoxel;
		// An empty current category falls back to the category of the first entry in
		// blockerInternalPackDatas.
		if ( categoryString == string.Empty )
		{
			// pick defaukt category
			categoryString = ShapeExplorer.Instance.blockerInternalPackDatas[0].packCategory;
		}
		
		// Internal categories and "_offline" use a bundled texture from
		// Resources/internal_shape_packs/<category>_blocker_small. Any other category is a user
		// pack whose image is read from disk.
		if ( ShapeExplorer.Instance.IsInternalCategory(categoryString) || categoryString == "_offline" )
		{
			categoryButtonTexture.mainTexture = Resources.Load("internal_shape_packs/" + categoryString + "_blocker_small") as Texture2D;
			categoryButtonLoadingObject.SetActive(false);
			
			// MINE can be empty
			if ( categoryString == "_mine" &&
				HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey("_mine") &&
				HandleSocialEvents.Instance.meshInVoxelCategoriesIds["_mine"].Count == 0 )
			{
				// An empty "_mine" list means there is nothing to load, so the loading indicator
				// is replaced by the no-results message.
				shapesLoadingIndicator.SetActive(false);
				noResultsObject.SetActive(true);
			}
		}
		else
		{
			// it is a user pack
			int packId = ShapeExplorer.Instance.GetCardPackIdFromCategoryString(categoryString);
			// A missing pack id is only logged, and the file name below is then built with -1.
			if ( packId == -1 )
			{
				Debug.LogError("pack id not found and not internal pack");
			}
			
			// Reads the small pack image whole into memory. If the file is absent, the button
			// keeps its current texture and loading state.
			FileInfo infoSmall = new FileInfo(MakerAssets.PATH_UI_TEXTURES + "block_pack_small_" + packId + ".png");
			if ( infoSmall.Exists )
			{
				
				FileStream fsSmall = infoSmall.OpenRead();
				byte[] bytesSmall = new byte[infoSmall.Length];
				fsSmall.Read(bytesSmall, 0, (int)infoSmall.Length);
				fsSmall.Close();
				
				// The 4x4 size is only a starting size, because LoadImage resizes the texture to
				// the decoded image.
				Texture2D _texSmall = new Texture2D(4,4);
				_texSmall.LoadImage(bytesSmall);				
				categoryButtonTexture.mainTexture = _texSmall;
				categoryButtonLoadingObject.SetActive(false);
			}
		}
	}


	public void UserCategoryChanged(string newCategory, bool forceUpdate = false)
	{
		
		// Choosing the current category again does nothing unless forceUpdate is set.
		if ( !forceUpdate && UserSettings.Instance.currentCategoryVoxel == newCategory )
		{
			// nothing to do
			return;
		}
		
		// remove "new" badge
		if ( UserSettings.Instance.newBlocksInCategory.ContainsKey(newCategory) )
		{
			// Opening a category clears its new flag, and the badge hides once no category is
			// flagged.
			UserSettings.Instance.newBlocksInCategory.Remove(newCategory);
			
			if ( UserSettings.Instance.newBlocksInCategory.Count == 0 )
			{
				newShapesBadge.SetActive(false);
			}
		}

		// Clears both status labels up front; the branches below turn on whichever one applies.
		noResultsObject.SetActive(false);
		labelGoOnline.SetActive(false);
		
		// change the image for the current category button

		if ( ShapeExplorer.Instance.IsInternalCategory(newCategory) || newCategory == "_offline" )
		{
			categoryButtonTexture.mainTexture = Resources.Load("internal_shape_packs/" + newCategory + "_blocker_small") as Texture2D;
			categoryButtonLoadingObject.SetActive(false);
		}
		else
		{
			// it is a user pack
			int packId = ShapeExplorer.Instance.GetCardPackIdFromCategoryString(newCategory);
			if ( packId == -1 )
			{
				Debug.LogError("pack id not found and not internal pack");
			}
			
			// Loads the image the same way as RefreshUserCategories, except that a missing file
			// shows the loading object on the category button.
			FileInfo infoSmall = new FileInfo(MakerAssets.PATH_UI_TEXTURES + "block_pack_small_" + packId + ".png");
			if ( infoSmall.Exists )
			{
				FileStream fsSmall = infoSmall.OpenRead();
				byte[] bytesSmall = new byte[infoSmall.Length];
				fsSmall.Read(bytesSmall, 0, (int)infoSmall.Length);
				fsSmall.Close();
				
				Texture2D _texSmall = new Texture2D(4,4);
				_texSmall.LoadImage(bytesSmall);				
				categoryButtonTexture.mainTexture = _texSmall;
				categoryButtonLoadingObject.SetActive(false);
			}
			else
			{
				categoryButtonLoadingObject.SetActive(true);
			}
		}


		// check if categoey already has mesh informations
		if ( HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(newCategory) )
		{
			// A cached id list means mesh info for this category is already known, so the category
			// switches and shapes populate from the cache.
			UserSettings.Instance.currentCategoryVoxel = newCategory;

			if ( HandleSocialEvents.Instance.meshInVoxelCategoriesIds[newCategory].Count > 0 )
			{
				PopulateAssets.Instance.PopulateShapes(false, EnuDesignType.Voxel, true, false, string.Empty);
			}
			else
			{
				// it is empty
				// allow empty categories for _mine
				// this can happen if the user deletes all meshs in a pack

				if ( newCategory != "_mine" )
				{
					// Only "_mine" may be empty. For any other category this returns with
					// currentCategoryVoxel already switched and the grid left unchanged.
					Debug.LogWarning("have no results for a voxel category other than '_mine'");
					return;
				}

				shapesLoadingIndicator.SetActive(false);

				// clear shapes that are still in the grid
				PopulateAssets.Instance.ClearShapes(false, true);

				// Records "_mine" as the displayed category even though no shapes are populated.
				PopulateAssets.Instance.displayedEditorCategoryVoxel = "_mine";

				// display empty text
				noResultsObject.SetActive(true);
			}
		}
		else
		{
			UserSettings.Instance.currentCategoryVoxel = newCategory;
			
			// Offline, the id list is built from meshes already held by MeshManager whose category
			// matches.
			if ( ! SocialManager.Instance.m_bIsConnectedToInternet )
			{
				// create new list of meshIds for this pack
				List<string> IDs = new List<string>();
				
				foreach ( System.Collections.Generic.KeyValuePair<string, DataModelMesh> pair in MeshManager.Instance.Meshes )
				{
					DataModelMesh mesh = (DataModelMesh)pair.Value;
					
					if ( mesh.category == newCategory )
					{
						// add it to list
						IDs.Add(mesh.uniqueID);
					}
				}
				
				if ( IDs.Count > 0 )
				{
					// add this packId to dictionary
					if ( HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(newCategory) )
					{
						// Removing first keeps Dictionary.Add from throwing on an existing key.
						HandleSocialEvents.Instance.meshInVoxelCategoriesIds.Remove(newCategory);
					}
					HandleSocialEvents.Instance.meshInVoxelCategoriesIds.Add(newCategory, new List<string>(IDs));
					
					// clear shapes that are still in the grid
					PopulateAssets.Instance.ClearShapes(false, true);
					
					PopulateAssets.Instance.PopulateShapes(false, EnuDesignType.Voxel, true, false, string.Empty);
				}
				else
				{
					// nothing to populat
					// clear shapes that are still in the grid
					PopulateAssets.Instance.ClearShapes(false, true);
					
					// With no local meshes for this category, the grid stays empty and a prompt to
					// go online is shown.
					if ( IDs.Count == 0 )
					{
						labelGoOnline.SetActive(true);
					}
				}
			}
			else
			{
				// Online with no cache: mesh info is requested with the HandleSocialEvents object
				// passed along, then the grid is cleared and the loading indicator shown.
				bool meshDataExists = false;
				
				// we need to downlaod the meshdata for this category
				SocialManager.Instance.GetMeshInfoForVoxelCategory( newCategory, meshDataExists, HandleSocialEvents.Instance.gameObject );
				
				PopulateAssets.Instance.ClearShapes(false, true);
				
				shapesLoadingIndicator.SetActive(true);
			}
		}
	}
}
