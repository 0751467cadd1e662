using System;
using ProtoBuf;
using System.Collections.Generic;

namespace DataModel
{
	/// <summary>
	/// Top-level saved design. Fields are matched by tag, not by declaration order, so
	/// authorPictureUrl at 37 can sit among the early tags.
	/// </summary>
	[ProtoContract]
	public class DataModelDesign
	{

/*
 * CAUTION: This next piece needs to be manually updated every time you change a ProtoMember address - never reuse an existing address or you'll regret it! Adding a new member is cool though
 * The highest on this list so far is: 42 (string bgColor)
 */
		[ProtoMember(1)]
		public string      globalUID;
		
		/// <summary>
		/// May be null on a new design; only the list inside DataModelShapeBaseList is initialised.
		/// </summary>
		[ProtoMember(2)]
		public DataModelShapeBaseList data;
		
		[ProtoMember(3)]
		public string      title;
		
		[ProtoMember(4)]
		public string      description;

		[ProtoMember(5)]
		public string      fileName;
		
		[ProtoMember(6)]
		public int         authorID;
		
		[ProtoMember(7)]
		public string      authorName;

        [ProtoMember(37)]
        public string authorPictureUrl;
        
        [ProtoMember(8)]
        public DateTime creationDate;
		
		[ProtoMember(9)]
        public DateTime modificationDate;
		
		[ProtoMember(10)]
		public string[]    tags;
		
		[ProtoMember(11)]
		public byte[]      snapshotTexture;
		
		[ProtoMember(12)]
		public bool        isDeleted = false;

		[ProtoMember(19)]
		public SerializableColor	colorWheels;
		
		[ProtoMember(20)]
		public SerializableColor	colorBearings;

		[ProtoMember(21)]
		public SerializableColor	colorTrucks;
		
		[ProtoMember(22)]
		public SerializableColor	colorBushings;
		
		[ProtoMember(23)]
		public SerializableColor	colorBase;

		[ProtoMember(24)]
		public int		            designType;
		
		[ProtoMember(25)]
		public bool					isShared = false;
		
		[ProtoMember(26, IsRequired = true)]
		public bool					isCustomisable = true;
		
		[ProtoMember(27)]
		public string				otherData;
		
		[ProtoMember(28)]
		public DataModelDoodle 		doodleData;
		
		/// <summary>
		/// Keep tag 29 so data written with it still reads.
		/// </summary>
		[ProtoMember(29)]
		public DataModelCamera 		oldCameraData;	// Deprecated

		[ProtoMember(30)]
		public SerializableVector3	location;
		
		[ProtoMember(31)]
		public string				parentUID;
		
		[ProtoMember(32)]
		public string appVersion;

		[ProtoMember(33)]
		public DataModelCharacter characterData;
	
		[ProtoMember(34)]
		public string				languageCode;

		/// <summary>
		/// Set by the initialiser, and protobuf-net constructs before reading, so this is non-null
		/// after loading even when empty.
		/// </summary>
		[ProtoMember(35)]
		public List<DataModelTag>	tagDatas = new List<DataModelTag>();
		
		[ProtoMember(36)]
		public DataModelCamera 		cameraData;

		[ProtoMember(38)]
		public bool isSyncedWithServer;

		[ProtoMember(39)]
		public DateTime hotScore = DateTime.MinValue;

		[ProtoMember(40)]
		public int cost;

		[ProtoMember(41)]
		public DataModelHero heroData;

		[ProtoMember(42)]
		public string bgColor;
		
/*
 * CAUTION: See comment at top of list
 */
	}
}
