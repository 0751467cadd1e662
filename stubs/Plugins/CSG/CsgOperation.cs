// Stand-in for the CSG plugin: the boolean operations it offers.
public class CsgOperation
{
	public enum ECsgOperation
	{
		ECO_Union,
		ECO_Subtraction,
		ECO_Intersection,
		E_CSG_UNION = ECO_Union
	}
}
