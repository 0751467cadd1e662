// Stand-in for the CSG plugin's maths helper class (the game only names it).
namespace CsgUnityMaster
{
	public static class Math3d
	{
	}
}
