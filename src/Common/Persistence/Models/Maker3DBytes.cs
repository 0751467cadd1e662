namespace Common.Persistence.Models
{
	/// <summary>
	/// Named by an alias in ShapeManager.Canvas.cs; nothing in this tree uses it.
	/// </summary>
	public class Maker3DBytes
	{
	}
}
