using ProtoBuf;

namespace DataModel
{
	/// <summary>
	/// Stored by number, so never change an existing value. Hero part types start at 100.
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
		HeroSkin            = 113,

		// Names the code uses for the types above, and the types it adds.
		BezierClosed		= Spline,
		T_2D_SHAPE			= Spline,
		PolyClosed			= Polygon,
		METASHAPE_GEAR		= Gear,
		Gears				= Gear,
		GearCustom			= Gear,
		T_3D_VOXEL			= Voxel,
		VoxelMesh			= Voxel,
		Capture				= Voxel,
		HeroHand			= HeroRightHand,
		HeroBackground		= HeroCostume,
		Cube				= Spline,
		Shape				= Cube,
		Model				= Polygon,
		ThreeDimensional	= Model,
		T_3D_WALL			= Model,
		STL					= Model,
		Custom				= Model,
		[ProtoEnum]
		TwoDimensional		= 6,
		Plane				= TwoDimensional,
		[ProtoEnum]
		SVG					= 7,
		[ProtoEnum]
		Doodle				= 8,
		[ProtoEnum]
		Tone				= 9,
		[ProtoEnum]
		Text				= 10,
		[ProtoEnum]
		Hero				= 99
	}
	
}
