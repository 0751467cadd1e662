/*
 * Two gradient directions. GO_HORIZONTAL is another name for Horizontal, with value 1.
 */
using ProtoBuf;

namespace DataModel
{
	[ProtoContract]
	public enum GradientOrientation
	{
		[ProtoEnum]
		Vertical	=	0,
		[ProtoEnum]
		Horizontal	=	1,
		GO_HORIZONTAL	=	Horizontal
	}
	
}
