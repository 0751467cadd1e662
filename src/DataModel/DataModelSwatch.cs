/*
 * A reusable style: primary, secondary, gradient, texture-gradient and outline colors, along with
 * outline width, gradient values, texture scale and offset, and a texture UID.
 */
using ProtoBuf;

namespace DataModel
{
	[ProtoContract]
	public class DataModelSwatch
	{	
		[ProtoMember(1)]
		public int uniqueID;
		
		[ProtoMember(3)]
		public bool isVideo;

		[ProtoMember(4)]
		public SerializableColor color;
		
		[ProtoMember(5)]
		public SerializableColor color2;
		
		[ProtoMember(6)]
		public SerializableColor gradient;
		
		[ProtoMember(7)]
		public SerializableColor texGradient;
		
		[ProtoMember(8)]
		public SerializableColor outlineColor;

		[ProtoMember(9)]
		public float outline;

		[ProtoMember(10)]
		public float bound;

		[ProtoMember(11)]
		public float textureBound;

		[ProtoMember(12)]
		public float gradientStyle;
		
		[ProtoMember(13)]
		public float textureGradientStyle;

		[ProtoMember(14)]
		public SerializableVector2 textureScale;
		
		[ProtoMember(15)]
		public SerializableVector2 textureOffset;		

		[ProtoMember(16)]
		public float gradientOrientation;
		
		[ProtoMember(17)]
		public float textureGradientOrientation;
		
		/// <summary>
		/// This member is declared last but carries tag 2. protobuf-net matches fields by tag, not
		/// by the order they are declared in.
		/// </summary>
		[ProtoMember(2)]
		public string textureUID = "";
	}
}
