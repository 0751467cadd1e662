/// <summary>
/// Sharing and viewing scope of a user's designs. The server sends the number; any value from 0
/// to the member count minus one is taken as is.
/// </summary>
public enum EnuPolicyScope
{
	Class = 0,
	School = 1,
	AllSchools = 2,
	Worldwide = 3,
	PUBLIC_POLICY = 4
}
