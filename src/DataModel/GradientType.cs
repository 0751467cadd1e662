/*
 * Gradient kinds stored by number. The GT_ names are aliases that share the values 0, 1 and 2.
 */
using ProtoBuf;

namespace DataModel
{
	[ProtoContract]
	public enum GradientType
	{
		[ProtoEnum]
		None				=	0,
		[ProtoEnum]
		Linear			    =	1,
		[ProtoEnum]
		Radial			    =	2,
		GT_NO_COLOR			=	None,
		GT_2_COLOR_GRADIENT	=	Linear,
		GT_RADIAL			=	Radial
	}	
}
