/*
 * Two float components as protobuf-net fields. The parameterless constructor starts both at 0.
 */
using ProtoBuf;

namespace DataModel
{
	[ProtoContract]
	public class SerializableVector2
	{
		[ProtoMember(1)]
		public float x;

		[ProtoMember(2)]
		public float y;

		public SerializableVector2(float ix, float iy)
		{
			x = ix;
			y = iy;
		}

		public SerializableVector2()
		{
			x = 0;
			y = 0;
		}
	}
}
