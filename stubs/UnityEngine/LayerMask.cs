// Stand-in for the Unity engine: layers (a fixed table of the layer names the game asks for).
namespace UnityEngine
{
	/// <summary>
	/// Layer names come from a fixed table filled in the static constructor rather than from
	/// project settings, as Unity does.
	/// </summary>
	public struct LayerMask
	{
		static readonly string[] names = new string[32];

		static LayerMask()
		{
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
			string[] custom =
			{
				"3DScene", "Carousel", "ColorScrollLayer", "DropDown", "Hero", "ImportedMesh", "ImportedMeshManipulation",
				"ManipulationControls", "MoviePlayer", "PopupLoadDrawerItems", "PopupScrollLayer", "Popups", "SaveOptionLayer",
				"SelectFileLayer", "SelectedGalleryItem", "ShapeExplorer", "Shapes", "Stingers", "UIBars", "UILayer"
			};
			for (int i = 0; i < custom.Length; i++) names[8 + i] = custom[i];
		}

		int mask;

		public int value
		{
			get => mask;
			set => mask = value;
		}

		public static implicit operator int(LayerMask m) => m.mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };

		public static int NameToLayer(string layerName) => System.Array.IndexOf(names, layerName);

		public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
	}
}
