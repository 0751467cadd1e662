/// <summary>
/// What kind of file MakerAssets.ShowFileInput asks the user for.
/// </summary>
public enum FileInputType
{
	Photo,
	Pattern,
	Texture,
	Mesh,
	Stl,
	Screenshot,
	Video,
	MovieCapture
}
