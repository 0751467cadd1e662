// Stand-in for the BooleanRT plugin: applies a boolean of obj2 onto obj1's mesh (see MeshBoolean).
using UnityEngine;

namespace BooleanRTLib
{
	public enum BooleanType { Union, Subtract, Intersect }
}

public class BooleanRT : MonoBehaviour
{
	public Transform obj1;
	public Transform obj2;
	public BooleanRTLib.BooleanType type = BooleanRTLib.BooleanType.Union;

	public void ExecuteNow()
	{
		if (obj1 == null || obj2 == null)
		{
			return;
		}
		MeshBoolean.Op op = type == BooleanRTLib.BooleanType.Subtract ? MeshBoolean.Op.Subtract
			: type == BooleanRTLib.BooleanType.Intersect ? MeshBoolean.Op.Intersect : MeshBoolean.Op.Union;
		MeshBoolean.Apply(obj1.gameObject, new[] { obj2.gameObject }, op);
	}
}
