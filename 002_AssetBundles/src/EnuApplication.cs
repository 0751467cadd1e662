/// <summary>
/// Which app the shared code runs as. SocialManager.application is left at its default, Maker3D.
/// </summary>
public enum EnuApplication
{
	Maker3D,
	Pictodeck,
	StickABug,
	ImageMaker
}
