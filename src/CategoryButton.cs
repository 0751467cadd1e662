using System.IO;
using SmartLocalization;
using UnityEngine;

/// <summary>
/// One shape pack button: in the Shaper or Blocker category panel of the editor, where a click makes
/// it the drawer's category, or in the shape explorer (shopPack), where the explorer handles the
/// click. A pack downloaded from the server has a category of "_" plus its id and shows the small
/// pack image cached as "shape_pack_small_&lt;id&gt;.png" (block_ for Blocker, hero_ for Hero packs).
/// </summary>
public class CategoryButton : MonoBehaviour
{
	public string category;
	public EnuDesignType module = EnuDesignType.Shaper;
	public int packId = -1;
	public bool shopPack;
	public UITexture packTexture;
	public GameObject loadingIndicator;

	private bool IsVoxelPanel
	{
		get { return VoxelPanelManager.Instance != null && VoxelPanelManager.Instance.categoryRootPanel.activeSelf; }
	}

	/// <summary>
	/// Sets up an editor category button for the open panel's module.
	/// </summary>
	public void SetCategory(string newCategory)
	{
		category = newCategory;
		module = IsVoxelPanel ? EnuDesignType.Voxel : EnuDesignType.Shaper;

		if (ShapeExplorer.Instance.IsInternalCategory(category) || category == "_offline")
		{
			packId = -1;
			string chinese = module == EnuDesignType.Shaper && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Contains("zh") ? "_chinese" : string.Empty;
			packTexture.mainTexture = Resources.Load("internal_shape_packs/" + category + (module == EnuDesignType.Voxel ? "_blocker_small" : "_shaper_small") + chinese) as Texture2D;
			loadingIndicator.SetActive(false);
		}
		else
		{
			packId = ShapeExplorer.Instance.GetCardPackIdFromCategoryString(category);
			SetImageFromDisk();
		}
	}

	/// <summary>
	/// Shows the cached small pack image, or the loading indicator until it has been downloaded.
	/// </summary>
	public void SetImageFromDisk()
	{
		string moduleString = module == EnuDesignType.Shaper ? "shape" : (module == EnuDesignType.Voxel ? "block" : "hero");
		FileInfo fileInfo = new FileInfo(MakerAssets.PATH_UI_TEXTURES + moduleString + "_pack_small_" + packId + ".png");

		if (fileInfo.Exists)
		{
			Texture2D tex = new Texture2D(4, 4);
			tex.LoadImage(File.ReadAllBytes(fileInfo.FullName));
			packTexture.mainTexture = tex;
			loadingIndicator.SetActive(false);
		}
		else
		{
			loadingIndicator.SetActive(true);
		}
	}

	/// <summary>
	/// Marks the button as the current category.
	/// </summary>
	public void Select()
	{
		UIButtonSelectable selectable = GetComponent<UIButtonSelectable>();
		if (selectable != null)
		{
			selectable.ChangeSelection(true);
		}
	}

	void OnClick()
	{
		if (shopPack || string.IsNullOrEmpty(category))
		{
			return;
		}

		if (module == EnuDesignType.Voxel)
		{
			VoxelPanelManager.Instance.UserCategoryChanged(category);
			VoxelPanelManager.Instance.CloseCategoryPanel();
		}
		else
		{
			ShapePanelManager.Instance.UserCategoryChanged(category);
			ShapePanelManager.Instance.CloseCategoryPanel();
		}
	}
}
