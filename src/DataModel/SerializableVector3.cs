/*
 * Three float components as protobuf-net fields 1 to 3. The parameterless constructor sets all
 * three to 0.
 */
using ProtoBuf;

namespace DataModel
{
	[ProtoContract]
	public class SerializableVector3
	{
		[ProtoMember(1)]
		public float x;

		[ProtoMember(2)]
		public float y;

		[ProtoMember(3)]
		public float z;

		public SerializableVector3(float ix, float iy, float iz)
		{
			x = ix;
			y = iy;
			z = iz;
		}

		public SerializableVector3()
		{
			x = 0;
			y = 0;
			z = 0;
		}
	}
}
