using ProtoBuf;

namespace DataModel
{
	/// <summary>
	/// Stored by number, so never change an existing value. Hero part types start at 100; 4–99 are
	/// unused here.
	/// </summary>
	[ProtoContract]
	public enum MeshType
	{
		[ProtoEnum]
		Spline			    = 0,
		[ProtoEnum]
		Polygon			    = 1,
		[ProtoEnum]
		Gear			    = 2,
		[ProtoEnum]
		Voxel			    = 3,
		[ProtoEnum]
		HeroHair	        = 100,
		[ProtoEnum]
		HeroEye	  			= 101,
		[ProtoEnum]
		HeroNose			= 102,
		[ProtoEnum]
		HeroMouth		    = 103,
		[ProtoEnum]
		HeroEar			    = 104,
		[ProtoEnum]
		HeroBeard			= 105,
		[ProtoEnum]
		HeroHead			= 106,
		[ProtoEnum]
		HeroCostume			= 107,
		[ProtoEnum]
		HeroBack			= 108,
		[ProtoEnum]
		HeroRightHand		= 109,
		[ProtoEnum]
		HeroBase			= 110,
		[ProtoEnum]
		HeroAura			= 111,
		[ProtoEnum]
		HeroPose			= 112,
		[ProtoEnum]
		HeroSkin            = 113
	}
	
}
