/*
 * Describes one texture by name, ID, owner, public and drawer flags, use count, modification date
 * and tags.
 */
using System;
using ProtoBuf;

namespace DataModel
{
	[ProtoContract]
	public class DataModelTextureMetadata
	{
		[ProtoMember(1)]
		public string      textureName;
		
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
		
		/// <summary>
		/// DateTime.MinValue is also DateTime's default, so this initializer leaves the starting
		/// value the same.
		/// </summary>
		[ProtoMember(7)]
		public System.DateTime modificationDate = System.DateTime.MinValue;
		
		[ProtoMember(8)]
		public string[]	   tags;
	}
}
