/// <summary>
/// What a list of tags belongs to.
/// </summary>
public enum EnuItemType
{
	Design
}
