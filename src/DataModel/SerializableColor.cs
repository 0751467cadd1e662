/*
 * A color as four byte channels, each 0 to 255, stored as protobuf-net fields 1 to 4.
 */
using System;
using ProtoBuf;

namespace DataModel
{
	[ProtoContract]
	public class SerializableColor
	{
		[ProtoMember(1)]
		public Byte r;

		[ProtoMember(2)]
		public Byte g;

		[ProtoMember(3)]
		public Byte b;

		[ProtoMember(4)]
		public Byte a;

		public SerializableColor(Byte red, Byte green, Byte blue, Byte alpha)
		{
			r = red;
			g = green;
			b = blue;
			a = alpha;
		}

		/// <summary>
		/// Copies the four channels, and other must not be null because its fields are read
		/// directly.
		/// </summary>
		public SerializableColor(SerializableColor other)
		{
			r = other.r;
			g = other.g;
			b = other.b;
			a = other.a;
		}

		public SerializableColor()
		{
		}

	}
}
