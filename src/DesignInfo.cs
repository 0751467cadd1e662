using UnityEngine;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using DataModel;
using Shapes;
using static Comment;
using System.Linq;
using System;
using Character;
using Language;

/// <summary>
/// A mutable record of one design. Its fields are read and written directly by callers, and the
/// methods below are the only code here that converts or persists them.
/// </summary>
[System.Serializable] public class DesignInfo
{
	// data
	public delegate void DesignChangeHandler();
	/// <summary>
	/// Subscribers are notified only through OnDesignChanged and OnCommentListChanged, which check
	/// for null first.
	/// </summary>
	public delegate void CommentListChangeHandler();
	public event DesignChangeHandler onDesignChangedE;
	public event CommentListChangeHandler onCommentListChangedE;
	
	/// <summary>
	/// These presets are static and not readonly, so assigning to one changes the starting values
	/// of instances created afterwards. cameraPosition copies defaultCameraPosition when an
	/// instance is created.
	/// </summary>
	public static	Vector3		defaultCameraPosition 			= new Vector3( 4, -29580, -34566 );
	public static	Vector3		defaultBlockerCameraPosition	= new Vector3( -18744, -26755, -31715 );
	public static	Vector3		defaultBlockerCameraRotation	= new Vector3( -34, 31, -46 );
	public static	float		defaultBlockerCameraFOV			= 27;
	public static	Vector3		defaultHeroCameraPosition		= new Vector3( -14416, -42972, -10366 );
	public static	Vector3		defaultHeroCameraRotation		= new Vector3( -72, 81, -81 );
	public static	float		defaultHeroCameraFOV			= 60;
	public static	Vector3		heroPictureCameraPosition		= new Vector3( 10311, -42801, -16839 );
	public static	Vector3		heroPictureCameraRotation		= new Vector3( -72, -86, 86 );
	public static	float		heroPictureCameraFOV			= 34;
	
	public int authorID; 
	public int parentAuthorID; 
	public int buyerID; 
	public DateTime creationDate; 
	public DateTime modificationDate;
	public long lastChange;
	public DateTime hotScore;
	public int cost;
	public Texture2D snapshotTexture; 
	public Texture2D snapshotThumbnail;
	public bool isDeleted;
	public bool isSynced;
	public bool isFavorited; 
	public bool isLikedByMe;
	public bool following;
	
	public int likes; 
	public int views;
	public int followers;
	public int comments;
	
	public EnuDesignType designType; 
	
	/// <summary>
	/// globalUID forms every local file name (globalUID + ".psv", "_thumb.jpg" and so on) and is
	/// the only key ListContains compares.
	/// </summary>
	public string globalUID = string.Empty;
	public string parentUID = string.Empty;
	public List<DataModelShape> shapeList = new List<DataModelShape>();
	public string title = string.Empty;
	public string parentTitle = string.Empty;
	public string parentLanguageCode = string.Empty;
	public string description = string.Empty;
	public string fileName = string.Empty;
	public string authorName = string.Empty;
	public string parentAuthorName = string.Empty;
	public string authorPictureUrl = string.Empty;
	public string languageCode = string.Empty;
	public List<DataModelTag> tagDatas = new List<DataModelTag>();
	/// <summary>
	/// Starts at positive infinity on both axes. Neither Deserialize nor ToDataModelDesign reads or
	/// writes it.
	/// </summary>
	public Vector2 location = new Vector2( float.PositiveInfinity, float.PositiveInfinity );
	public DataModelDoodle doodleData;
	public DataModelCharacter characterBoneData;
	public DataModelHero heroData;
	/// <summary>
	/// Both flags start true. Save sets isDataLoaded back to true after writing.
	/// </summary>
	public bool isDataLoaded = true;
	public bool isAllDataLoaded = true;
	public bool neverSaved;
	public bool isFavoritedRequestRunning;
	public bool isLikedRequestRunning;
	public bool isSharedRequestRunning;
	public bool isShared = true;
	public bool isCustomisable = true;
	/// <summary>
	/// Stored and round-tripped as a plain hex string. Deserialize replaces it with whatever the
	/// stored design holds.
	/// </summary>
	public string bgColor = "81c7c5";
	/// <summary>
	/// Color32 converts implicitly to Color, so each channel becomes value/255. For example, 128
	/// becomes about 0.502 and 29 becomes about 0.114.
	/// </summary>
	public Color colorWheels = new Color32( 128, 128, 128, 255 );
	public Color colorBearings = new Color32( 29, 29, 29, 255 );
		
	public Color colorTrucks = new Color32( 150, 150, 150, 255 );
	public Color colorBushings = new Color32( 95, 95, 95, 255 );
	public Color colorBase = new Color32( 10, 10, 10, 255 );	
	/// <summary>
	/// commentList is not part of ToDataModelDesign, so comments live only in memory on this
	/// object.
	/// </summary>
	public List<CommentData> commentList = new List<CommentData>();
	/// <summary>
	/// These URL and status strings are not copied by Deserialize or ToDataModelDesign.
	/// </summary>
	public string snapshotUrl = string.Empty;
	public string thumbnailUrl = string.Empty;
	public string otherData = string.Empty;
	public string competitionStatus = string.Empty;
	public string appVersion;
	public Texture2D currentPhotoTexture;
	/// <summary>
	/// Vector3 is a struct, so each instance gets its own copy of the static default.
	/// </summary>
	public Vector3		cameraPosition 					= defaultCameraPosition;
	public Vector3		cameraRotation 					= new Vector3( 320, 0, 0 );
	/// <summary>
	/// 60 is also the fallback SetCameraData and GetCameraData use when the FOV is NaN.
	/// </summary>
	public float		cameraFOV						= 60;
	
	public List<PhotoInfo>	photoList 					= new List<PhotoInfo>();	// A list of images that are rendered over the video captured
	
	public DesignInfo()
	{
	}
	
	/// <summary>
	/// Merges a serialized DataModelDesign into this object. shapeList and tagDatas are appended to
	/// rather than cleared, so deserializing into a non-empty instance adds to its existing shapes
	/// and tags. There is no catch here, so serializer exceptions reach the caller.
	/// </summary>
	public void Deserialize( byte[] data )
	{
		// With null input the method logs and returns, and every field keeps its current value.
		if( data == null )
		{
			Debug.Log( "Data is null in DesignInfo.Deserialize" );
			return;
		}
		
		DataModelSerializer serializer = new DataModelSerializer();
		MemoryStream stream = new MemoryStream( data, 0, data.Length );
		DataModelDesign dataModelDesign = new DataModelDesign();
		serializer.Deserialize( stream, dataModelDesign, typeof( DataModelDesign ) );
		stream.Close();
		
		if( dataModelDesign == null )
		{
			Debug.Log( "Deserialized dataModelDesign is null in DesignInfo.Deserialize" );
			return;
		}
		
		globalUID =  dataModelDesign.globalUID;
		parentUID  =  dataModelDesign.parentUID;
		// Only parentUID is normalised to empty. globalUID is taken exactly as stored.
		if( parentUID == null )
		{
			parentUID = string.Empty;
		}
		
		if( dataModelDesign.data != null && dataModelDesign.data.serializedShapes != null )
		{
			foreach( DataModelShapeBase s in dataModelDesign.data.serializedShapes )
			{
				DataModelShape shape = new DataModelShape( s );
				if( SocialManager.Instance.application == EnuApplication.Maker3D )
				{
					// Same Maker3D keyframe rewrite as ShapesFromByteArray, but with no snap
					// offset merge and no position filter; a shape without keyframes is kept.
					if( shape.modelBase != null && shape.modelBase.keyframes != null && shape.modelBase.keyframes.Count > 0 && shape.modelBase.keyframes[0] != null )
					{
						// A stored scaleZ of zero takes the outline width instead. For example,
						// scaleZ 0 with outlineWidth 2.5 becomes scaleZ 2.5 with outlineWidth 1. A
						// non-zero scaleZ is kept, but outlineWidth is still reset to 1.
						if( shape.modelBase.keyframes[0].scaleZ == 0 )
						{
							shape.modelBase.keyframes[0].scaleZ = shape.modelBase.keyframes[0].outlineWidth;
						}
						
						shape.modelBase.keyframes[0].outlineWidth = 1;
					}
				}
				// Every shape is kept here whatever the application, including text shapes with
				// empty text and shapes far from the origin.
				shapeList.Add( shape );
			}
		}
		
		title = dataModelDesign.title;
		description = dataModelDesign.description;
		authorID = dataModelDesign.authorID;
		authorName = dataModelDesign.authorName;
		authorPictureUrl = dataModelDesign.authorPictureUrl;
		// The stored date is formatted with TIMESTAMP_FORMAT and parsed back, so the result keeps
		// only the precision that format prints. Parse uses the current culture. SpecifyKind then
		// labels the value as UTC without shifting its clock time.
		creationDate = DateTime.Parse( dataModelDesign.creationDate.ToString( SocialManager.TIMESTAMP_FORMAT ) );
		creationDate = DateTime.SpecifyKind( creationDate, DateTimeKind.Utc );
		modificationDate = DateTime.Parse( dataModelDesign.modificationDate.ToString( SocialManager.TIMESTAMP_FORMAT ) );
		modificationDate = DateTime.SpecifyKind( modificationDate, DateTimeKind.Utc );
			// Tags are appended to whatever tagDatas already contains.
			foreach( DataModelTag tag in dataModelDesign.tagDatas )
			{
				tagDatas.Add( tag );
			}
		isShared = dataModelDesign.isShared;
		isCustomisable = dataModelDesign.isCustomisable;
		isDeleted = dataModelDesign.isDeleted;
		// The stored int is cast without a range check, so unknown numbers survive as raw enum
		// values.
		designType = (EnuDesignType)dataModelDesign.designType;
		otherData = dataModelDesign.otherData;
		
		// doodleData holds the same object the deserialized design holds, not a copy.
		doodleData = dataModelDesign.doodleData;
		hotScore = dataModelDesign.hotScore;
		bgColor = dataModelDesign.bgColor;
		// An empty array replaces null curves so later code can iterate them without a null check.
		// DoodleFromByteArray repeats this step.
		if( doodleData != null && doodleData.curves == null )
		{
			doodleData.curves = new DataModelCurve3[ 0 ];
		}
		
		characterBoneData = dataModelDesign.characterData;
		heroData = dataModelDesign.heroData;
		
		// A missing position or rotation leaves the current value in place. The FOV is taken as
		// stored, without the NaN fallback that SetCameraData applies.
		if( dataModelDesign.cameraData != null )
		{
			if( dataModelDesign.cameraData.position != null )
			{
				cameraPosition = new Vector3( dataModelDesign.cameraData.position.x, dataModelDesign.cameraData.position.y, dataModelDesign.cameraData.position.z );
			}
			if( dataModelDesign.cameraData.rotation != null )
			{
				cameraRotation = new Vector3( dataModelDesign.cameraData.rotation.x, dataModelDesign.cameraData.rotation.y, dataModelDesign.cameraData.rotation.z );
			}
			
			cameraFOV = dataModelDesign.cameraData.fov;
		}
		
		// All five part colours are read only when colorWheels is present. ToDataModelDesign
		// writes all five, so designs saved here always pass this check.
		if( dataModelDesign.colorWheels != null )
		{
			colorWheels = DataModelShape.SerializableColorToColor32( dataModelDesign.colorWheels );
			colorBearings = DataModelShape.SerializableColorToColor32( dataModelDesign.colorBearings );
			colorTrucks = DataModelShape.SerializableColorToColor32( dataModelDesign.colorTrucks );
			colorBushings = DataModelShape.SerializableColorToColor32( dataModelDesign.colorBushings );
			colorBase = DataModelShape.SerializableColorToColor32( dataModelDesign.colorBase );
		}
		
		if( dataModelDesign.snapshotTexture != null )
		{
			// The 0x0 texture is resized by LoadImage to the encoded image's dimensions. The name
			// includes those dimensions for identification.
			snapshotTexture = new Texture2D( 0, 0 );
			snapshotTexture.LoadImage( dataModelDesign.snapshotTexture );
			snapshotTexture.name = "DesignInfo " + title + ":" + globalUID + " size: " + snapshotTexture.width + "x" + snapshotTexture.height;
		}

		languageCode	= dataModelDesign.languageCode;
		// A missing appVersion becomes empty so that string comparisons elsewhere never meet null.
		appVersion		= ( dataModelDesign.appVersion == null ? string.Empty : dataModelDesign.appVersion );

		isSynced = dataModelDesign.isSyncedWithServer;
	}
		
	/// <summary>
	/// Builds the serializable form of this object. Shapes contribute their existing modelBase
	/// objects, and doodle, character and hero data are shared by reference. commentList, location,
	/// the URLs and the parent title fields are not written.
	/// </summary>
	DataModelDesign ToDataModelDesign()
	{
		DataModelDesign dataModelDesign = new DataModelDesign();
		dataModelDesign.data = new DataModel.DataModelShapeBaseList();
		dataModelDesign.globalUID = globalUID;
		dataModelDesign.parentUID = parentUID;
		foreach( DataModelShape s in shapeList )
		{
			dataModelDesign.data.serializedShapes.Add( s.modelBase );
		}
		dataModelDesign.title = title;
		dataModelDesign.description = description;
		dataModelDesign.fileName = fileName;
		dataModelDesign.authorID = authorID;
		dataModelDesign.authorName = authorName;
		dataModelDesign.authorPictureUrl = authorPictureUrl;
		// Dates go out as they are. Deserialize re-normalises them to format precision and UTC on
		// the way back in.
		dataModelDesign.creationDate = creationDate;
		dataModelDesign.modificationDate = modificationDate;
		foreach( DataModelTag tag in tagDatas )
		{
			dataModelDesign.tagDatas.Add( tag );
		}
		dataModelDesign.isShared = isShared;
		dataModelDesign.isCustomisable = isCustomisable;
		dataModelDesign.isDeleted = isDeleted;
		dataModelDesign.designType = (int)designType;
		dataModelDesign.otherData = otherData;
		
		// Colours are always written, even when they are still the defaults from the field
		// initialisers.
		dataModelDesign.colorWheels = DataModelShape.Color32ToSerializableColor( colorWheels );
		dataModelDesign.colorBearings = DataModelShape.Color32ToSerializableColor( colorBearings );
		dataModelDesign.colorTrucks = DataModelShape.Color32ToSerializableColor( colorTrucks );
		dataModelDesign.colorBushings = DataModelShape.Color32ToSerializableColor( colorBushings );
		dataModelDesign.colorBase = DataModelShape.Color32ToSerializableColor( colorBase );
		dataModelDesign.doodleData = doodleData;
		dataModelDesign.characterData = characterBoneData;
		dataModelDesign.heroData = heroData;
		
		// A camera block is always written, so a deserialized design replaces its camera with
		// these values. A NaN FOV is stored unchanged.
		dataModelDesign.cameraData = new DataModelCamera();
		dataModelDesign.cameraData.position = new SerializableVector3( cameraPosition.x, cameraPosition.y, cameraPosition.z );
		dataModelDesign.cameraData.rotation = new SerializableVector3( cameraRotation.x, cameraRotation.y, cameraRotation.z );
		dataModelDesign.cameraData.fov = cameraFOV;
		dataModelDesign.hotScore = hotScore;
		dataModelDesign.bgColor = bgColor;
		// SaveMetadata refreshes appVersion just before calling Serialize, so saved files carry
		// the running app's version when a version label exists.
		dataModelDesign.appVersion = appVersion;
		dataModelDesign.isSyncedWithServer = isSynced;
		return dataModelDesign;
	}
	
	/// <summary>
	/// ToArray returns the whole buffer regardless of stream position, so no rewind is needed.
	/// </summary>
	public byte[] Serialize()
	{
		DataModelSerializer serializer = new DataModelSerializer();
		MemoryStream stream = new MemoryStream();
		serializer.Serialize( stream, ToDataModelDesign() );
		byte[] data = stream.ToArray();
		stream.Close();
		return data;
	}
	
	// static methods
	public static void ShapesFromByteArray( byte[] data, List<DataModelShape> destinationList )
	{
		// Replaces destinationList with the filtered shapes decoded from a bare
		// DataModelShapeBaseList. A decode failure is only logged, and the list is then rebuilt
		// from whatever the serializer filled in before it failed, which may be nothing. data must
		// not be null.
		DataModelSerializer serializer = new DataModelSerializer();
		MemoryStream stream = new MemoryStream( data, 0, data.Length );
		DataModelShapeBaseList dataModelDesign = new DataModelShapeBaseList();
		try
		{
			serializer.Deserialize( stream, dataModelDesign, typeof( DataModelShapeBaseList ) );
			
		}
		catch( Exception e )
		{
			Debug.LogWarning( "Failed to deserialise ShapesFromByteArray - exception " + e );
		}
		stream.Close();
		// The list is cleared only after parsing, so the caller may pass the list that produced
		// the data.
		destinationList.Clear();
		foreach( DataModelShapeBase s in dataModelDesign.serializedShapes )
		{
			DataModelShape shape = new DataModelShape( s );
			
			// Text shapes pass only when both text and fontName are non-empty. Non-text shapes
			// always pass this check.
			if( !shape.modelBase.isText || ( shape.modelBase.text != string.Empty && shape.modelBase.fontName != string.Empty ) )
			{
				// Unlike Deserialize, this path drops shapes that have no keyframes.
				if( shape.modelBase.keyframes != null && shape.modelBase.keyframes.Count > 0 )
				{
					if( SocialManager.Instance.application == EnuApplication.Maker3D )
					{
						if( shape.modelBase.keyframes[0].scaleZ == 0 )
						{
							shape.modelBase.keyframes[0].scaleZ = shape.modelBase.keyframes[0].outlineWidth;
						}
						
						shape.modelBase.keyframes[0].outlineWidth = 1;
						
						// The snap offset is folded into the position of every keyframe. For
						// example, positionZ 1.0 with snapOffsetZ 0.25 becomes positionZ 1.25 with
						// snapOffsetZ 0.
						for( int i = 0; i < shape.modelBase.keyframes.Count; i++ )
						{
							if( shape.modelBase.keyframes[i].snapOffsetZ != 0 )
							{
								shape.modelBase.keyframes[i].positionZ += shape.modelBase.keyframes[i].snapOffsetZ;
								shape.modelBase.keyframes[i].snapOffsetZ = 0;
							}
						}
					}
					
					// Always ensure the position of the modelBase is sane - an unsafe value renders the whole app spookily unresponsive.
					if( shape.GetPosition( 0 ).magnitude < 100 )
					{
						// Only the position at keyframe 0 is tested. A shape at (60, 80, 0) has
						// magnitude exactly 100 and is dropped, while one at (60, 79, 0) is kept.
						destinationList.Add( shape );
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The inverse of ShapesFromByteArray. It writes every shape's modelBase with no filtering and
	/// no Maker3D rewrite.
	/// </summary>
	public static byte[] ShapesToByteArray( List<DataModelShape> sourceList )
	{
		DataModelSerializer serializer = new DataModelSerializer();
		MemoryStream stream = new MemoryStream();
		DataModelShapeBaseList dataModelDesign = new DataModelShapeBaseList();
		foreach( DataModelShape s in sourceList )
		{
			dataModelDesign.serializedShapes.Add( s.modelBase );
		}
		serializer.Serialize( stream, dataModelDesign );
		byte[] data = stream.ToArray();
		stream.Close();
		return data;
	}
	
	/// <summary>
	/// Replaces doodleData with a newly decoded object and then applies the same empty-curves step
	/// as Deserialize.
	/// </summary>
	public void DoodleFromByteArray( byte[] data )
	{
		DataModelSerializer serializer 			= new DataModelSerializer();
		MemoryStream stream 					= new MemoryStream( data, 0, data.Length );
		doodleData 								= new DataModelDoodle();
		serializer.Deserialize( stream, doodleData, typeof( DataModelDoodle ) );
		stream.Close();
		
		if( doodleData != null && doodleData.curves == null )
		{
			doodleData.curves = new DataModelCurve3[ 0 ];
		}
	}
	
	/// <summary>
	/// Returns an empty array rather than null when there is no doodle, so callers can always take
	/// the length.
	/// </summary>
	public byte[] DoodleToByteArray()
	{
		if( doodleData == null )
		{
			return new byte[ 0 ];
		}
		
		DataModelSerializer serializer 				= new DataModelSerializer();
		MemoryStream stream 						= new MemoryStream();
		serializer.Serialize( stream, doodleData );
		byte[] data 								= stream.ToArray();
		stream.Close();
		return data;
	}
	
	/// <summary>
	/// Replaces characterBoneData with a newly decoded object. No normalisation follows.
	/// </summary>
	public void BoneInfoFromByteArray( byte[] data )
	{
		DataModelSerializer serializer 				= new DataModelSerializer();
		MemoryStream stream 						= new MemoryStream( data, 0, data.Length );
		characterBoneData 							= new DataModelCharacter();
		serializer.Deserialize( stream, characterBoneData, typeof( DataModelCharacter ) );
		stream.Close();
	}
	
	/// <summary>
	/// Like DoodleToByteArray, this yields an empty array when there is no character data.
	/// </summary>
	public byte[] BoneInfoToByteArray()
	{
		if( characterBoneData == null )
		{
			return new byte[ 0 ];
		}
		
		DataModelSerializer serializer 				= new DataModelSerializer();
		MemoryStream stream 						= new MemoryStream();
		serializer.Serialize( stream, characterBoneData );
		byte[] data 								= stream.ToArray();
		stream.Close();
		return data;
	}
	
	/// <summary>
	/// Replaces heroData with a newly decoded object.
	/// </summary>
	public void HeroDataFromByteArray( byte[] data )
	{
		DataModelSerializer serializer 				= new DataModelSerializer();
		MemoryStream stream 						= new MemoryStream( data, 0, data.Length );
		heroData 									= new DataModelHero();
		serializer.Deserialize( stream, heroData, typeof( DataModelHero ) );
		stream.Close();
	}
	
	/// <summary>
	/// Yields an empty array when heroData is null.
	/// </summary>
	public byte[] HeroDataToByteArray()
	{
		if( heroData == null )
		{
			return new byte[ 0 ];
		}
		
		DataModelSerializer serializer 				= new DataModelSerializer();
		MemoryStream stream 						= new MemoryStream();
		serializer.Serialize( stream, heroData );
		byte[] data 								= stream.ToArray();
		stream.Close();
		return data;
	}
	
	/// <summary>
	/// Produces a 220×220 snapshotThumbnail from snapshotTexture. Passing transparent selects
	/// ARGB32, which SaveImages later writes as PNG instead of JPG.
	/// </summary>
	public void CreateThumbnailSnapshot( bool transparent = false )
	{
		CreateThumbnail( ref snapshotTexture, ref snapshotThumbnail, 220, transparent );
	}
	
	/// <summary>
	/// Copies the bottom-left square of src, because GetPixels counts from the bottom-left corner,
	/// with a side of min(width, height, 512). TextureScale.Bilinear then receives dst and the
	/// target size. For example, a 1024×768 source gives a 512×512 crop resampled to size×size. A
	/// null src leaves dst untouched. If the pixel copy throws, dst keeps the freshly created
	/// texture with nothing copied into it.
	/// </summary>
	public void CreateThumbnail( ref Texture2D src, ref Texture2D dst, int size, bool transparent = false )
	{
		if( src != null )
		{
			int s 		= Mathf.Min( src.width, src.height );
			s			= Mathf.Min( s, 512 );
			
			if( transparent )
			{
				dst = new Texture2D( s, s, TextureFormat.ARGB32, false );
			}
			else
			{
				dst = new Texture2D( s, s, TextureFormat.RGB24, false );
			}
			try
			{
				Color[] pixels = src.GetPixels( 0,0, s, s );
				dst.SetPixels( pixels );
				TextureScale.Bilinear( dst, size, size );
			}
			catch( Exception e )
			{
				Debug.LogWarning( "Failed to CreateThumbnail - exception " + e );
			}
		}
	}
	
	/// <summary>
	/// Returns the longest shape animation, or 0 when there are no shapes. For example, lengths
	/// 1.5, 3 and 2 give 3. Because the running maximum starts at 0, negative lengths never win.
	/// </summary>
	public float GetAnimationLength()
	{
		float l = 0f;
		foreach( DataModelShape s in shapeList )
		{
			float animLength = s.GetShapeAnimationLength();
			if( animLength > l )
			{
				l = animLength;
			}
		}
		return l;
	}

	/// <summary>
	/// Returns the cached thumbnail or fills the cache. The lookup tries a local _thumb file, then
	/// Resources for default designs, and finally builds one from the full-res snapshot. A
	/// generated thumbnail is saved back to disk for the user's own, default-user or unowned
	/// designs.
	/// </summary>
	public Texture2D GetThumbnailSnapshot()
	{
		// Use cached version, or local version first
		if( snapshotThumbnail == null )
		{
			bool resampleRequired = false;
			FileInfo fileInfo = null;
			bool bCompressed = false;
			// The .jpg file is tried before the .png file.
			if( fileInfo == null || fileInfo.Exists == false )
			{
				fileInfo = new FileInfo( MakerAssets.PATH_DESIGNS + globalUID + "_thumb.jpg" );
			}
			if( fileInfo.Exists == false )
			{
				fileInfo = new FileInfo( MakerAssets.PATH_DESIGNS + globalUID + "_thumb.png" );
			}

			if( fileInfo.Exists )
			{
				FileStream fileStream = fileInfo.OpenRead();
				byte[] bytes = new byte[ fileInfo.Length ];
				fileStream.Read( bytes, 0, (int)fileInfo.Length );
				fileStream.Close();
				
				if( bCompressed == true )
				{
					// The expected size is 256×256 pixels at 4 bits each, which is 32768 bytes.
					if( bytes.Length == 256 * 256 * 4 / 8 )
					{
						snapshotThumbnail = new Texture2D( 256, 256, TextureFormat.PVRTC_RGB4, false, true );
						snapshotThumbnail.LoadRawTextureData( bytes );
						snapshotThumbnail.Apply();
					}
					else
					{
						Debug.Log( "Incorrect size of pvr data" );
					}
				}
				else
				{
					// A 4×4 placeholder; LoadImage resizes it to the file's dimensions.
					snapshotThumbnail = new Texture2D( 4, 4 );
				}
				// A thumbnail is rejected when decoding fails or either side is 8 pixels or fewer.
				// A failed load leaves the 4×4 placeholder, which the size test also catches. For
				// example, a 9×9 image is kept and an 8×8 one is dropped.
				if( (bCompressed == false && snapshotThumbnail.LoadImage( bytes ) == false) || snapshotThumbnail.width <= 8 || snapshotThumbnail.height <= 8 )
				{
					// Delete bad thumbnail
					UnityEngine.Object.Destroy( snapshotThumbnail );
					snapshotThumbnail = null;
				}
				else
				{
					snapshotThumbnail.name = "Local thumb: " + globalUID + " " + snapshotThumbnail.width + "x" + snapshotThumbnail.height;
				}
			}
			else if( DesignInfo.ListContains( MakerAssets.Instance.defaultDesigns, this ) == true )
			{
				// Resources paths take no file extension.
				Texture2D loadedTexture = (Texture2D)Resources.Load( "DefaultAssets/Designs/" + globalUID + "_thumb" );
				if( loadedTexture )
				{
					snapshotThumbnail = loadedTexture;
				}
			}
			
			// Nope, no thumb image saved - create a quick thumb from the snapshot, or generate one from scratch
			if( snapshotThumbnail == null && snapshotTexture == null )
			{
				// Called for its side effect of filling snapshotTexture. The returned value is not
				// used.
				GetFullResSnapshot();
				
				resampleRequired = true;
			}
			if( snapshotThumbnail == null )
			{
				// Hero designs get an ARGB32 thumbnail so that transparency survives, and it is
				// saved as PNG. Other design types get RGB24, saved as JPG.
				CreateThumbnailSnapshot( designType == EnuDesignType.Hero );
			}
			// Only a full-res texture loaded inside this call is released. A snapshot that was
			// already cached beforehand stays in memory.
			if( resampleRequired == true && snapshotTexture != null )
			{
				UnityEngine.Object.Destroy( snapshotTexture );
				snapshotTexture = null;
			}
			if( snapshotThumbnail != null )
			{
				// Save as a secondary source image on the filesystem for next time
				if( authorID == SocialManager.Instance.m_nUserID || authorID == 0 || authorID == SocialManager.Instance.m_nDefaultUserID || authorID == -1 )
				{
					Texture2D tex = snapshotTexture;
					
					// Don't save higher res file no this one - it goes into thumbnail file
					snapshotTexture = null;
					// snapshotThumbnail is non-null here, so SaveImages does not call back into
					// GetThumbnailSnapshot. It still returns early for default designs and in the
					// image maker.
					SaveImages();
					snapshotTexture = tex;
				}
			}
		}
		return snapshotThumbnail;
	}
	
	/// <summary>
	/// Returns the cached full-res snapshot or loads it from a local .jpg/.png file or, for default
	/// designs, from Resources. It never generates an image. transparent chooses only the
	/// placeholder format used before LoadImage runs.
	/// </summary>
	public Texture2D GetFullResSnapshot( bool transparent = false )
	{
		// Use cached version, or local version first
		if( snapshotTexture == null )
		{
			FileInfo fileInfo = null;
			bool bCompressed = false;
			if( fileInfo == null || fileInfo.Exists == false )
			{
				fileInfo = new FileInfo( MakerAssets.PATH_DESIGNS + globalUID + ".jpg" );
			}
			
			if( fileInfo.Exists == false )
			{
				fileInfo = new FileInfo( MakerAssets.PATH_DESIGNS + globalUID + ".png" );
			}

			if( fileInfo.Exists )
			{
				FileStream fileStream = fileInfo.OpenRead();
				byte[] bytes = new byte[ fileInfo.Length ];
				fileStream.Read( bytes, 0, (int)fileInfo.Length );
				fileStream.Close();

				if( bCompressed == true )
				{
					// The expected size is 512×512 pixels at 4 bits each, which is 131072 bytes.
					if( bytes.Length == 512 * 512 * 4 / 8 )
					{
						snapshotTexture = new Texture2D( 512, 512, TextureFormat.PVRTC_RGB4, false, true );
						snapshotTexture.LoadRawTextureData( bytes );
						snapshotTexture.Apply();
					}
					else
					{
						Debug.Log( "Incorrect size of pvr data" );
					}
				}
				else
				{
					snapshotTexture = new Texture2D( 4, 4, transparent ? TextureFormat.ARGB32 : TextureFormat.RGB24, false );
				}
				// The same rejection rule as the thumbnail applies: a failed decode or either side
				// of 8 pixels or fewer.
				if( (bCompressed == false && snapshotTexture.LoadImage( bytes ) == false) || snapshotTexture.width <= 8 || snapshotTexture.height <= 8 )
				{
					// Drop bad image
					snapshotTexture = null;
				}
				else
				{
					snapshotTexture.name = "Full res: " + globalUID + " " + snapshotTexture.width + "x" + snapshotTexture.height;
				}
			}
			else if( DesignInfo.ListContains( MakerAssets.Instance.defaultDesigns, this ) == true )
			{
				// The path has no extension because Resources paths take none.
				Texture2D loadedTexture = (Texture2D)Resources.Load( "DefaultAssets/Designs/" + globalUID );
				if( loadedTexture )
				{
					snapshotTexture = loadedTexture;
				}
			}
		}
		return snapshotTexture;
	}
	
	// Event callbacks
	public void RemoveComment( int comment_id )
	{
		// The break is required because removing an item during a foreach would throw on the next
		// iteration. Only the first comment with a matching id is removed. SaveMetadata runs even
		// when nothing matched.
		foreach( CommentData c in commentList )
		{
			if( c.id == comment_id )
			{
				commentList.Remove( c );
				break;
			}
		}
		SaveMetadata();
	}

	/// <summary>
	/// The null check avoids a NullReferenceException when nobody has subscribed.
	/// </summary>
	public void OnDesignChanged()
	{
		if( onDesignChangedE != null )
		{
			onDesignChangedE();
		}
	}
	
	public void OnCommentListChanged()
	{
		if( onCommentListChangedE != null )
		{
			onCommentListChangedE();
		}
	}

	/// <summary>
	/// Writes the thumbnail and full-res snapshot next to the .psv file. The file names match those
	/// GetFullResSnapshot and GetThumbnailSnapshot read back.
	/// </summary>
	public void SaveImages()
	{
		// Don't save designs in imagemaker
		if( SocialManager.Instance.isImageMaker )
		{
			return;
		}
		
		// Don't save default designs
		if( DesignInfo.ListContains( MakerAssets.Instance.defaultDesigns, this ) == true )
		{
			return;
		}
		
		if( snapshotThumbnail == null )
		{
			// This can load or generate the thumbnail, and that in turn can call SaveImages once
			// more with a thumbnail already present.
			GetThumbnailSnapshot();
		}
		// Only uncompressed textures are written. RGB24 is written as .jpg and any other format as
		// .png.
		if( snapshotThumbnail != null && snapshotThumbnail.format != TextureFormat.PVRTC_RGB4 )
		{
			FileStream snapshotFileStream = null;
				// OpenOrCreate does not truncate an existing file, so SetLength(0) clears it
				// before writing. Without that step, a shorter image would leave stale bytes from
				// the old file at the end.
				snapshotFileStream = new FileStream( MakerAssets.PATH_DESIGNS + globalUID + "_thumb" + ( snapshotThumbnail.format == TextureFormat.RGB24 ? ".jpg" : ".png" ), FileMode.OpenOrCreate, FileAccess.Write, FileShare.None, 512 );
			byte[] bytes = ( snapshotThumbnail.format == TextureFormat.RGB24 ? snapshotThumbnail.EncodeToJPG() : snapshotThumbnail.EncodeToPNG() );
			snapshotFileStream.SetLength( 0 );
			snapshotFileStream.Flush();
			snapshotFileStream.Write( bytes, 0, bytes.Length );
			snapshotFileStream.Close();
		}
			
		// The full-res image follows the same rules without the "_thumb" suffix.
		// GetThumbnailSnapshot sets this field to null first when it wants only the thumbnail
		// written.
		if( snapshotTexture != null && snapshotTexture.format != TextureFormat.PVRTC_RGB4 )
		{
			FileStream snapshotFileStream = null;
				snapshotFileStream = new FileStream( MakerAssets.PATH_DESIGNS + globalUID + ( snapshotTexture.format == TextureFormat.RGB24 ? ".jpg" : ".png" ), FileMode.OpenOrCreate, FileAccess.Write, FileShare.None, 512 );
			byte[] bytes = ( snapshotTexture.format == TextureFormat.RGB24 ? snapshotTexture.EncodeToJPG() : snapshotTexture.EncodeToPNG() );
			snapshotFileStream.SetLength( 0 );
			snapshotFileStream.Flush();
			snapshotFileStream.Write( bytes, 0, bytes.Length );
			snapshotFileStream.Close();
		}
	}
	
	/// <summary>
	/// Serializes the whole design to fileName, which defaults to PATH_DESIGNS + globalUID +
	/// ".psv". OpenWrite keeps any existing content, so the length is reset to zero first.
	/// </summary>
	public void SaveMetadata()
	{
		// Don't save designs in imagemaker
		if( SocialManager.Instance.isImageMaker )
		{
			return;
		}
		
		if( SocialManager.Instance.versionLabel != null )
		{
			appVersion = SocialManager.Instance.appVersion;
		}
		
				if( fileName == null || fileName == string.Empty )
				{
					fileName = MakerAssets.PATH_DESIGNS + globalUID + ".psv";
				}

				byte[] bytes = Serialize();

				FileInfo fileInfo = new FileInfo( fileName );
				FileStream fileStream = fileInfo.OpenWrite();
				fileStream.SetLength( 0 );
				fileStream.Flush();
				fileStream.Write( bytes, 0, bytes.Length );
				fileStream.Close();
	}	

	/// <summary>
	/// Skips default designs, writes the metadata and then the images, and marks the design as
	/// saved locally but not synced. isSynced is cleared after SaveMetadata has run, so the written
	/// file holds the value from before this call.
	/// </summary>
	public void Save()
	{
		// Don't save default designs
		if( DesignInfo.ListContains( MakerAssets.Instance.defaultDesigns, this ) == true )
		{
			return;
		}
		
		SaveMetadata();
		SaveImages();
		neverSaved = false;
		isDataLoaded = true;
		isSynced = false;
	}
	
	/// <summary>
	/// Position, rotation and FOV are applied together, and only when both vectors are present.
	/// Otherwise the current camera is kept. data must not be null.
	/// </summary>
	public void SetCameraData( byte[] data )
	{
		DataModelSerializer serializer 				= new DataModelSerializer();
		MemoryStream stream 						= new MemoryStream( data, 0, data.Length );
		DataModelCamera cameraData					= new DataModelCamera();
		serializer.Deserialize( stream, cameraData, typeof( DataModelCamera ) );
		stream.Close();
		
		if( cameraData != null )
		{
			if( cameraData.position != null && cameraData.rotation != null )
			{
				cameraPosition = new Vector3( cameraData.position.x, cameraData.position.y, cameraData.position.z );
				cameraRotation = new Vector3( cameraData.rotation.x, cameraData.rotation.y, cameraData.rotation.z );
				cameraFOV = cameraData.fov;
				
				// If the user had a previous version and the camera had not been set, then revert to the default
				if( float.IsNaN( cameraFOV ) )
				{
					cameraFOV = 60f;
				}
			}
		}
	}

	/// <summary>
	/// A NaN FOV is written as 60, while the cameraFOV field itself is left unchanged.
	/// </summary>
	public byte[] GetCameraData()
	{
		DataModelCamera cameraData					= new DataModelCamera();
		cameraData.position = new SerializableVector3( cameraPosition.x, cameraPosition.y, cameraPosition.z );
		cameraData.rotation = new SerializableVector3( cameraRotation.x, cameraRotation.y, cameraRotation.z );
		cameraData.fov = cameraFOV;
		if( float.IsNaN( cameraData.fov ) )
		{
			cameraData.fov = 60f;
		}
		
		DataModelSerializer serializer 				= new DataModelSerializer();
		MemoryStream stream 						= new MemoryStream();
		serializer.Serialize( stream, cameraData );
		byte[] data 								= stream.ToArray();
		stream.Close();
		return data;
	}
	
	/// <summary>
	/// Updates only the first photo whose photoUID matches. No match leaves every photo unchanged.
	/// </summary>
	public void RefreshGalleryItem( int photoID, Texture2D tex, bool isThumbnail )
	{
		for( int i = 0; i < photoList.Count; i++ )
		{
			if( photoList[i].photoUID == photoID )
			{
				photoList[i].SetPhoto( tex, isThumbnail );
				break;
			}
		}
	}
	
	/// <summary>
	/// Orders by views ascending. On a tie, the comparison is reversed on creationDate, so if this
	/// design was created later than other it returns a negative value and sorts first.
	/// </summary>
	public int CompareViews( DesignInfo other )
	{
		if( other.views == views )
		{
			return other.creationDate.CompareTo( creationDate );
		}
		return views.CompareTo( other.views );
	}
	
	/// <summary>
	/// User designs have their textures destroyed. Default designs have theirs unloaded as
	/// Resources assets instead. Passing keepThumbnail preserves the thumbnail reference, and on
	/// the destroy path it also keeps the thumbnail object alive.
	/// </summary>
	public void DestroyTextures( bool keepThumbnail = false )
	{
		if( DesignInfo.ListContains( MakerAssets.Instance.defaultDesigns, this ) == false )
		{
			if( snapshotThumbnail != null && keepThumbnail == false )
			{
				UnityEngine.Object.Destroy( snapshotThumbnail );
			}
			if( snapshotTexture != null )
			{
				UnityEngine.Object.Destroy( snapshotTexture );
			}
		}
		else
		{
			Resources.UnloadAsset( snapshotThumbnail );
			Resources.UnloadAsset( snapshotTexture );
		}
			
		if( keepThumbnail == false )
		{
			snapshotThumbnail = null;
		}
		snapshotTexture = null;
	}
	
    /// <summary>
    /// Matches by globalUID and skips null entries, so two different objects with the same UID
    /// count as the same design. Two designs with empty UIDs also match each other.
    /// </summary>
    public static bool ListContains(List<DesignInfo> myList, DesignInfo design)
    {
        return myList.Any(x => x != null && design != null && x.globalUID == design.globalUID);
    }
}
