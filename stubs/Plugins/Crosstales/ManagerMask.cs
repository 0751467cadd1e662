// Stand-in for the Crosstales BadWord Filter: which managers a MultiManager call uses.
namespace Crosstales.BadWord.Util
{
	[System.Flags]
	public enum ManagerMask
	{
		None = 0,
		All = 1,
		BadWord = 2,
		Domain = 4,
	}
}
