using ProtoBuf;

namespace DataModel
{
	/// <summary>
	/// Stored as the number, so renaming is fine, but values 0–2 must not change.
	/// </summary>
	[ProtoContract]
	public enum GradientType
	{
		[ProtoEnum]
		None				=	0,
		[ProtoEnum]
		Linear			    =	1,
		[ProtoEnum]
		Radial			    =	2
	}	
}
