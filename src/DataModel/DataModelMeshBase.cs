using ProtoBuf;

namespace DataModel
{
	/// <summary>
	/// Geometry for one mesh. Every array starts null and an empty one reads back null, so check
	/// each before indexing.
	/// </summary>
	[ProtoContract]
	public class DataModelMeshBase
	{
// CAUTION: This next piece needs to be manually updated every time you change a ProtoMember address - never reuse an existing address
// The highest on this list so far is: 30

		[ProtoMember(1)]
		public SerializableVector3[] vertices;

		[ProtoMember(2)]
		public SerializableVector2[] uv;	

		[ProtoMember(3)]
		public int[]	triangles;

		[ProtoMember(4)]
		public SerializableVector3[] points;
		
		[ProtoMember(5)]
		public SerializableVector3[] inControls;
		
		[ProtoMember(6)]
		public SerializableVector3[] outControls;
		
		[ProtoMember(7)]
		public bool[] natural;
		
		[ProtoMember(8)]
		public int		   vertexCount;

		[ProtoMember(9)]
		public bool		   isFilled;
		
		[ProtoMember(10)]
		public float initialScale;
		
		[ProtoMember(20)]
		public SerializableVector3[]	   attachmentPoints;
		
		[ProtoMember(21)]
		public SerializableVector3[]	   attachmentRotations;

	    // voxelised mesh data
		[ProtoMember(30)]
		public byte[]      voxelData;
	}
}
