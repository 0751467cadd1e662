/// <summary>
/// The doors of the walk-around world. Home is where the hero starts.
/// </summary>
public enum DoorType
{
	home,
	gallery,
	shop,
	academy
}
