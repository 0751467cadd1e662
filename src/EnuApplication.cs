/// <summary>
/// Which app the shared code runs as: SocialManager.application, set in the first scene (Maker3D unless it names another).
/// </summary>
public enum EnuApplication
{
	Maker3D,
	Pictodeck,
	StickABug,
	ImageMaker
}
