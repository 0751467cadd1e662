/*
 * Bone positions and rotations as vector arrays, stored under tags 18 and 19.
 */
using ProtoBuf;

namespace DataModel
{
	[ProtoContract]
	public class DataModelCharacter
	{
		[ProtoMember(18)]
		public SerializableVector3[] bonePositions;
	
		[ProtoMember(19)]
		public SerializableVector3[] boneRotations;

	}
}
