using ProtoBuf;

namespace DataModel
{
	[ProtoContract]
	public enum ModifierType
	{
		[ProtoEnum]
		None = 0,
		[ProtoEnum]
		Intersect = 1,
		/// <summary>
		/// Keep value 2 so stored shapes that use it still map to a name.
		/// </summary>
		[ProtoEnum]
		Subtract = 2,  // Only kept for backwards compatibility
		[ProtoEnum]
		Bend = 3,
		[ProtoEnum]
		Stretch = 4,
		[ProtoEnum]
		Twist = 5,
		[ProtoEnum]
		Spherify = 6,
		[ProtoEnum]
		Melt = 7,
		[ProtoEnum]
		SubtractOthers = 8,

		// Names the code uses for the boolean (CSG) modifiers above.
		MT_NONE = None,
		Additive = None,
		MT_RING = Intersect,
		CSGIntersect = Intersect,
		MT_SPHERIFY = Subtract,
		CSGSubtract = Subtract,
		Subtractive = Subtract
	}
	
}
