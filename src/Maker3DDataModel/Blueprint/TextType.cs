namespace Maker3DDataModel.Blueprint
{
	/// <summary>
	/// Named by an alias (CatText) in ShapeManager.Canvas.cs; nothing in this tree uses it.
	/// </summary>
	public class TextType
	{
	}
}
