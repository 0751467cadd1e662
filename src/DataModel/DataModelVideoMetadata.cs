/*
 * Describes one video by name, unique ID, owner, public and drawer flags, use count, video and
 * thumbnail URLs and tags, stored as protobuf-net fields 1 to 9.
 */
using ProtoBuf;

namespace DataModel
{
	[ProtoContract]
	public class DataModelVideoMetadata
	{
		[ProtoMember(1)]
		public string      videoName;
		
		[ProtoMember(2)]
		public string      uniqueID;
		
		[ProtoMember(3)]
		public int         ownerID;

		[ProtoMember(4)]
		public bool        isPublic;
		
		[ProtoMember(5)]
		public bool        isInDrawer;
		
		[ProtoMember(6)]
		public int         useCount;

		[ProtoMember(7)]
		public string      videoUrl;

		[ProtoMember(8)]
		public string      thumbnailUrl;
		
		[ProtoMember(9)]
		public string[]	   tags;
	}
}
