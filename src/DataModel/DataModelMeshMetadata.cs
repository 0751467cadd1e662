/*
 * Describes one mesh by name, ID, owner, drawer and visibility flags, type, picture links, tags,
 * cost and server-sync flags. The constructor sets both sync flags to true and allocates tagDatas,
 * which ContainsTag searches.
 */
using System;
using ProtoBuf;
using System.Collections.Generic;

namespace DataModel
{
	[ProtoContract]
	public class DataModelMeshMetadata
	{
		public DataModelMeshMetadata()
		{
			isPublic = false;
			isInDrawer = false;
			isTemplate = false;
			isInToyDesignerDrawer = false;
			isInVoxelDrawer = false;
			unlocked = false;
			drawerID = 0;
			isOnServer = true;
			isModifiedLocally = true;

			tagDatas = new List<DataModelTag>();
		}
		
		[ProtoMember(1)]
		public string      meshName;
		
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
		public bool        isTemplate;
		
		[ProtoMember(8)]
		public System.DateTime modificationDate;
		
		[ProtoMember(9)]
		public string[]	   tags;	
		
		[ProtoMember(10)]
		public MeshType    meshType;

		[ProtoMember(11)]
		public string      pictureUrl;
		
		[ProtoMember(12)]
		public bool		   isInToyDesignerDrawer;

		[ProtoMember(13)]
		public string      largePictureUrl;
		
		[ProtoMember(14)]
		public string		languageCode;
		
		[ProtoMember(15)]
		public List<DataModelTag> tagDatas;

		[ProtoMember(16)]
		public string		source_link;

		[ProtoMember(17)]
	 	public bool      	unlocked;

		[ProtoMember(18)]
		public string		localisedDescription;

		/// <summary>
		/// IsRequired makes a cost of 0 get written, so it is not read back as the initializer's 1.
		/// </summary>
		[ProtoMember(19, IsRequired = true)]
		public int			cost = 1; // Cost to unlock (in diamonds)

		[ProtoMember(20)]
		public string ownerName;
		
		/// <summary>
		/// IsRequired writes this flag even when it is false, because a skipped false would
		/// otherwise read back as the constructor's true.
		/// </summary>
		[ProtoMember(21, IsRequired = true)]
		public bool         isOnServer;

		[ProtoMember(22, IsRequired = true)]
		public bool         isModifiedLocally;

		[ProtoMember(23)]
		public bool		   isInVoxelDrawer;

		[ProtoMember(24)]
		public string      category;

		[ProtoMember(25)]
		public string      localisedName;

		[ProtoMember(26)]
		public int assetVersion;
		
		[ProtoMember(27)]
		public int drawerID;
		

		/// <summary>
		/// Lowercases keyword and each tag's text with the current culture and returns true at the
		/// first match, so "Robot" matches "ROBOT". Returns false when tagDatas is empty, and a
		/// null keyword or tag text throws.
		/// </summary>
		public bool ContainsTag(string keyword)
		{
			string checkedTag;
			
			checkedTag = keyword.ToLower();
			foreach(var checker in this.tagDatas)
			{
				if(checker.text.ToLower() == checkedTag)
				{
					// we found the tag!
					return true;
				}
			}
			
			return false;
		}
	}
	
}
