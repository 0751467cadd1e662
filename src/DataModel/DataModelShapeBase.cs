/*
 * Stores one shape as protobuf-net data: its DataKeyframe list, its mesh and texture UIDs, text
 * settings, gradient and modifier choices, group and parent IDs, and gear values. Shapes are
 * collected in DataModelShapeBaseList, and each tag number is the field's identity in stored data.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace DataModel
{
	[ProtoContract]
	public class DataModelShapeBase
	{
		
		/// <summary>
		/// This list has no initializer, and neither do modifiers or visibilityFlags, so on a new
		/// instance all three are null until assigned.
		/// </summary>
		[ProtoMember(1)]
		public List<DataKeyframe> keyframes;

		[ProtoMember(2)]
		public string meshUID = "";
		
		[ProtoMember(3)]
		public string textureUID = "";

		[ProtoMember(4)]
		public bool isText = false;

		[ProtoMember(5)]
		public string text = "";
		
		[ProtoMember(6)]
		public string fontName = "";

		[ProtoMember(7)]
		public GradientType baseGradient = GradientType.None;
		
		[ProtoMember(8)]
		public GradientType textureGradient = GradientType.None;
		
		[ProtoMember(9)]
		public bool isVideo = false;
		
		[ProtoMember(10)]
		public string groupUID = "";

		[ProtoMember(11)]
		public int groupCreatorID = -1;

		[ProtoMember(12)]
		public GradientOrientation baseGradientOrientation = GradientOrientation.Vertical;
		
		[ProtoMember(13)]
		public GradientOrientation textureGradientOrientation = GradientOrientation.Vertical;
		
		[ProtoMember(14)]
		public List<ModifierType> modifiers;
		
		[ProtoMember(15)]
		public bool isSnapping = false;

		[ProtoMember(16)]
		public bool isIgnoringBoolean = false;

		/// <summary>
		/// IsRequired makes an ID of 0 get written. Without it, protobuf-net skips zero, and the
		/// value would read back as the initializer's -1. parentShapeID works the same way.
		/// </summary>
		[ProtoMember(17, IsRequired = true)]
		public int shapeID = -1;
		
		[ProtoMember(18, IsRequired = true)]
		public int parentShapeID = -1;

		[ProtoMember(19)]
		public List<string> visibilityFlags;

		[ProtoMember(20)]
		public bool isFlipped; // flipped horizontally or not
		
		[ProtoMember(21)]
		public float gearRadius;
		[ProtoMember(22)]
		public float gearThickness;
		[ProtoMember(23)]
		public int toothCount;
		[ProtoMember(24)]
		public float toothLength;
		[ProtoMember(25)]
		public float toothWidth;
		[ProtoMember(26)]
		public float toothAngleOffset;
		[ProtoMember(27)]
		public float toothValleySize;
		[ProtoMember(28)]
		public float toothValleyAngleOffset;
        [ProtoMember(29)]
        public float toothSkew;
        [ProtoMember(30)]
        public float twistAngle;

        [ProtoMember(31)]
	    public bool hasPower;
	    [ProtoMember(32)]
	    public bool isJoined;
	    [ProtoMember(33)]
	    public int joinedGearID;
	    [ProtoMember(34)]
	    public int joinedPinIndex;
    }
}
