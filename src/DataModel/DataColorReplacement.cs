/*
 * Pairs a color to be replaced with the color that replaces it.
 */
using ProtoBuf;

namespace DataModel
{
	[ProtoContract]
	public class DataColorReplacement
	{
		
		[ProtoMember(1)]
		public SerializableColor colorToReplace;
		[ProtoMember(2)]
		public SerializableColor targetColor;
	}
}
