/*
 * Holds the values of one shape at one moment (time), as an entry in DataModelShapeBase.keyframes:
 * transform, five colors, texture and gradient settings, outline width, snap values, material
 * values and a list of modifier parameters, each stored by its protobuf-net field tag. The default
 * constructor allocates every color and the list, so a new keyframe has none of them null. The
 * copy constructor builds an independent deep copy of another keyframe.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace DataModel
{
	[ProtoContract]
	public class DataKeyframe
	{
		
		[ProtoMember(1)]
		public float time;
		
		[ProtoMember(2)]
		public float positionX;		
		
		[ProtoMember(3)]
		public float positionY;
		
		[ProtoMember(4)]
		public float rotation;
		
		[ProtoMember(5)]
		public float scaleX;
		
		[ProtoMember(6)]
		public float scaleY;
		
		[ProtoMember(7)]
		public float shearX;
		
		[ProtoMember(8)]
		public float shearY;
		
		[ProtoMember(9)]
		public SerializableColor colorPrimary;
		
		[ProtoMember(10)]
		public SerializableColor colorSecondary;
		
		[ProtoMember(11)]
		public SerializableColor colorOutline;
		
		[ProtoMember(12)]
		public SerializableColor colorGradient;
		
		[ProtoMember(13)]
		public SerializableColor colorTexGradient;
		
		[ProtoMember(14)]
		public float texScaleX;
		
		[ProtoMember(15)]
		public float texScaleY;
		
		[ProtoMember(16)]
		public float gradRamp;
		
		[ProtoMember(17)]
		public float gradTexRamp;		
		
		[ProtoMember(18)]
		public float outlineWidth;

		[ProtoMember(19)]
		public float texOffsetX;
		
		[ProtoMember(20)]
		public float texOffsetY;

		[ProtoMember(21)]
		public float positionZ;

		[ProtoMember(22)]
		public float scaleZ;

		[ProtoMember(23)]
		public List<float> modifierParams;

		[ProtoMember(24)]
		public float snapRotationX;

		[ProtoMember(25)]
		public float snapRotationY;

		[ProtoMember(26)]
		public float snapRotationZ;

		[ProtoMember(27)]
		public float snapOffsetZ;

	    [ProtoMember(28)]
	    public float metallic;

	    [ProtoMember(29)]
	    public float smoothness;

	    [ProtoMember(30)]
	    public float normalStrength;

		/// <summary>
		/// Only the reference members are set here, and the float members stay 0. Each color starts
		/// with all four channels at 0 through SerializableColor's parameterless constructor.
		/// </summary>
		public DataKeyframe()
		{
			colorPrimary = new SerializableColor();
			colorSecondary = new SerializableColor();
			colorOutline = new SerializableColor();
			colorGradient = new SerializableColor();
			colorTexGradient = new SerializableColor();
			modifierParams = new List<float>();
		}

		/// <summary>
		/// Copies all 30 serialized members, so a member added to the class but not copied here
		/// would sit at its default in every copy. other, its five colors and its modifierParams
		/// must be non-null, because each one is read directly.
		/// </summary>
		public DataKeyframe(DataKeyframe other)
		{
			time = other.time;
			positionX = other.positionX;
			positionY = other.positionY;
			rotation = other.rotation;
			scaleX = other.scaleX;
			scaleY = other.scaleY;
			shearX = other.shearX;
			shearY = other.shearY;
			// Each color is a new SerializableColor, so changing a channel on the copy leaves the
			// original's color as it was.
			colorPrimary = new SerializableColor(other.colorPrimary);
			colorSecondary = new SerializableColor(other.colorSecondary);
			colorOutline = new SerializableColor(other.colorOutline);
			colorGradient = new SerializableColor(other.colorGradient);
			colorTexGradient = new SerializableColor(other.colorTexGradient);
			texScaleX = other.texScaleX;
			texScaleY = other.texScaleY;
			texOffsetX = other.texOffsetX;
			texOffsetY = other.texOffsetY;
			gradRamp = other.gradRamp;
			gradTexRamp = other.gradTexRamp;
			outlineWidth = other.outlineWidth;
			positionZ = other.positionZ;
			scaleZ = other.scaleZ;
			// The copy gets a new list filled element by element, so adding or removing parameters
			// on the copy does not touch the original's list.
			modifierParams = new List<float>();
			foreach(float f in other.modifierParams)
			{
				float newF = f;
				modifierParams.Add(newF);
			}
			snapRotationX = other.snapRotationX;
			snapRotationY = other.snapRotationY;
			snapRotationZ = other.snapRotationZ;
			snapOffsetZ = other.snapOffsetZ;
		    metallic = other.metallic;
		    smoothness = other.smoothness;
		    normalStrength = other.normalStrength;
        }
	}
}
