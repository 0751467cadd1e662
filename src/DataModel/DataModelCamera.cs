using ProtoBuf;

namespace DataModel
{
	// This network message contains information about camera position
	[ProtoContract]
	public class DataModelCamera
	{

		/// <summary>
		/// Both cameraData (36) and oldCameraData (29) in a design use this type.
		/// </summary>
		[ProtoMember(1)]
		public SerializableVector3 position;

		[ProtoMember(2)]
		public SerializableVector3 rotation;

		[ProtoMember(3)]
		public float fov;
	}
	
}
