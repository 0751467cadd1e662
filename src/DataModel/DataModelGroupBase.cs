using System;
using ProtoBuf;

namespace DataModel
{
	/// <summary>
	/// Group of shapes, stored with the same DataModelShapeBaseList as a design. data and tags
	/// start null.
	/// </summary>
	[ProtoContract]
	public class DataModelGroupBase
	{

		// when changing anything here, don't forget to update the function defineInTimeline in MirrorController
		
		[ProtoMember(1)]
		public string uniqueID;
		
		[ProtoMember(2)]
		public DataModelShapeBaseList data;
		
		[ProtoMember(3)]
		public string name;
		
		[ProtoMember(4)]
		public int userID;
		
		[ProtoMember(5)]
		public int creatorID; // who was the original creator?
		
		[ProtoMember(6)]
		public System.DateTime modificationDate;
		
		[ProtoMember(7)]
		public bool isPublic;
		
		[ProtoMember(8)]
		public bool isInDrawer;
		
		[ProtoMember(9)]
		public bool isTemplate;
		
		[ProtoMember(10)]
		public bool         isDeleted;
		
		[ProtoMember(11)]
		public string[]	   tags;
	}	
}
