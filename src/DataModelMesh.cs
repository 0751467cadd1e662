/*
 * Holds one shape's metadata together with its geometry and moves it between memory, bundled Unity
 * resources and files under MakerAssets.PATH_MESHES. Metadata and base geometry are serialized
 * separately with DataModelSerializer into ".mshmeta" and ".msh" files. GetBaseData loads base
 * bytes on demand, first from resources and then from disk, and DoDeserializeBase rebuilds fields
 * by meshType: Bezier curves regenerate the mesh through MeshManager, polygons copy vertices, and
 * voxels keep raw bytes. Thumbnail and large images are loaded the same way, cached in fields and
 * written back as PNG. Outline fragments are vertex-index lists taken from text outlines or from
 * mesh edges, and three events tell listeners about changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataModel;
using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;

/// <summary>
/// Geometry fields only hold real data while isBaseDataLoaded is true; ClearBaseData empties them
/// and GetBaseData refills them.
/// </summary>
public class DataModelMesh : DataModelMeshMetadata
{
	public delegate void MeshChangeHandler();

	public delegate void OwnerNameChangeHandler();

	public delegate void TextureChangeHandler();

	public Vector3[] vertices;

	public Vector2[] uv;

	public int[] triangles;

	/// <summary>
	/// Paired by index with attachmentRotations; serialization and loading walk both arrays using
	/// the length of attachmentPoints.
	/// </summary>
	public Vector3[] attachmentPoints;

	public Vector3[] attachmentRotations;

	/// <summary>
	/// Each entry is one outline path given as indices into the vertex list.
	/// </summary>
	public List<int[]> outlineFragmentsList = new List<int[]>();

	public Vector3[] points;

	/// <summary>
	/// Holds two entries per point: index 2i is the in-control and 2i+1 the out-control of
	/// points[i], so with 3 points it has length 6.
	/// </summary>
	public Vector3[] controls;

	public bool[] natural;

	public bool isFilled;

	public int vertexCount;

	[HideInInspector]
	public bool isBaseDataLoaded;

	public byte[] voxelData;

	public bool newShape;

	[HideInInspector]
	public bool isText;

	[HideInInspector]
	public bool isTextureRequestRunning;

	public Texture2D texture;

	public Texture2D largeTexture;

	/// <summary>
	/// Also used as the fallback when a stored scale of 0 is read back.
	/// </summary>
	public float initialScale = 20f;

	public string rarity = "Common";

	/// <summary>
	/// Checks only for the metadata file; a missing ".msh" base file does not make this false.
	/// </summary>
	public bool IsStoredLocally
	{
		get
		{
			FileInfo fileInfo = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + ".mshmeta");
			return fileInfo.Exists;
		}
	}

	public event MeshChangeHandler onMeshChangedE;

	public event TextureChangeHandler onTextureChangedE;

	public event OwnerNameChangeHandler onOwnerNameChangedE;

	/// <summary>
	/// Builds a new object from the names, text flag, scale and geometry; uniqueID, ownerID and the
	/// remaining metadata keep their defaults. The clone is marked as loaded, not on the server and
	/// not locally modified. Of the geometry, only vertices, uv, triangles and outline fragments
	/// are copied, each into a new array so the clone does not share arrays with this instance.
	/// </summary>
	public DataModelMesh Clone()
	{
		DataModelMesh dataModelMesh = new DataModelMesh();
		dataModelMesh.meshName = meshName;
		dataModelMesh.localisedName = localisedName;
		dataModelMesh.languageCode = languageCode;
		dataModelMesh.source_link = source_link;
		dataModelMesh.isText = isText;
		dataModelMesh.isBaseDataLoaded = true;
		dataModelMesh.isOnServer = false;
		dataModelMesh.isModifiedLocally = false;
		// The source's base data must be in memory before its arrays are read, otherwise the clone
		// would get null geometry.
		if (!isBaseDataLoaded)
		{
			GetBaseData();
		}
		if (vertices != null)
		{
			dataModelMesh.vertices = new Vector3[vertices.Length];
			for (int i = 0; i < vertices.Length; i++)
			{
				dataModelMesh.vertices[i] = vertices[i];
			}
		}
		if (uv != null)
		{
			dataModelMesh.uv = new Vector2[uv.Length];
			for (int j = 0; j < uv.Length; j++)
			{
				dataModelMesh.uv[j] = uv[j];
			}
		}
		if (triangles != null)
		{
			dataModelMesh.triangles = new int[triangles.Length];
			for (int k = 0; k < triangles.Length; k++)
			{
				dataModelMesh.triangles[k] = triangles[k];
			}
		}
		if (outlineFragmentsList != null)
		{
			foreach (int[] outlineFragments in outlineFragmentsList)
			{
				int[] array = new int[outlineFragments.Length];
				for (int l = 0; l < outlineFragments.Length; l++)
				{
					array[l] = outlineFragments[l];
				}
				dataModelMesh.outlineFragmentsList.Add(array);
			}
		}
		dataModelMesh.initialScale = initialScale;
		return dataModelMesh;
	}

	/// <summary>
	/// Transforms vertices in place: each one is rotated, scaled by 0.05 * newScale, then offset by
	/// newPosition * 5. With newScale 20, no rotation, vertex (1,0,0) and position (1,0,0), the
	/// result is (1,0,0) + (5,0,0) = (6,0,0). Requires vertices to be non-null.
	/// </summary>
	public void ScaleAndRotate(float newScale, Quaternion newRotation, Vector3 newPosition)
	{
		for (int i = 0; i < vertices.Length; i++)
		{
			vertices[i] = 0.05f * newScale * (newRotation * vertices[i]);
			vertices[i] += newPosition * 100f * 0.05f;
		}
	}

	/// <summary>
	/// Copies the metadata fields into a plain DataModelMeshMetadata so that none of the geometry
	/// arrays go into the output. The tag list is a new list, but it refers to the same
	/// DataModelTag objects.
	/// </summary>
	public byte[] DoSerializeMetadata()
	{
		DataModelMeshMetadata dataModelMeshMetadata = new DataModelMeshMetadata();
		dataModelMeshMetadata.uniqueID = uniqueID;
		dataModelMeshMetadata.ownerID = ownerID;
		dataModelMeshMetadata.ownerName = ownerName;
		dataModelMeshMetadata.meshName = meshName;
		dataModelMeshMetadata.localisedName = localisedName;
		dataModelMeshMetadata.isPublic = isPublic;
		dataModelMeshMetadata.isInDrawer = isInDrawer;
		dataModelMeshMetadata.isInToyDesignerDrawer = isInToyDesignerDrawer;
		dataModelMeshMetadata.isInVoxelDrawer = isInVoxelDrawer;
		dataModelMeshMetadata.unlocked = unlocked;
		dataModelMeshMetadata.drawerID = drawerID;
		dataModelMeshMetadata.meshType = meshType;
		dataModelMeshMetadata.pictureUrl = pictureUrl;
		dataModelMeshMetadata.largePictureUrl = largePictureUrl;
		dataModelMeshMetadata.languageCode = languageCode;
		dataModelMeshMetadata.source_link = source_link;
		dataModelMeshMetadata.cost = cost;
		dataModelMeshMetadata.localisedDescription = localisedDescription;
		dataModelMeshMetadata.useCount = useCount;
		dataModelMeshMetadata.modificationDate = modificationDate;
		dataModelMeshMetadata.isOnServer = isOnServer;
		dataModelMeshMetadata.isModifiedLocally = isModifiedLocally;
		dataModelMeshMetadata.category = category;
		dataModelMeshMetadata.tagDatas = new List<DataModelTag>();
		foreach (DataModelTag tagData in tagDatas)
		{
			dataModelMeshMetadata.tagDatas.Add(tagData);
		}
		DataModelSerializer dataModelSerializer = new DataModelSerializer();
		MemoryStream memoryStream = new MemoryStream();
		dataModelSerializer.Serialize(memoryStream, dataModelMeshMetadata);
		byte[] result = memoryStream.ToArray();
		memoryStream.Close();
		return result;
	}

	/// <summary>
	/// Loads base data if needed, then fills a DataModelMeshBase according to meshType; any other
	/// type produces an empty base object. The output is what Save writes to the ".msh" file and
	/// what DoDeserializeBase reads back.
	/// </summary>
	public byte[] DoSerializeBase()
	{
		if (!isBaseDataLoaded)
		{
			GetBaseData();
		}
		DataModelMeshBase dataModelMeshBase = new DataModelMeshBase();
		if (meshType == MeshType.BezierClosed)
		{
			dataModelMeshBase.isFilled = isFilled;
			dataModelMeshBase.vertexCount = vertexCount;
			dataModelMeshBase.points = new SerializableVector3[points.Length];
			dataModelMeshBase.inControls = new SerializableVector3[points.Length];
			dataModelMeshBase.outControls = new SerializableVector3[points.Length];
			dataModelMeshBase.natural = natural;
			// Splits the interleaved controls array into separate in and out arrays, so controls
			// must have at least twice as many entries as points.
			for (int i = 0; i < points.Length; i++)
			{
				Vector3 vector = points[i];
				dataModelMeshBase.points[i] = new SerializableVector3(vector.x, vector.y, vector.z);
				vector = controls[i * 2];
				dataModelMeshBase.inControls[i] = new SerializableVector3(vector.x, vector.y, vector.z);
				vector = controls[i * 2 + 1];
				dataModelMeshBase.outControls[i] = new SerializableVector3(vector.x, vector.y, vector.z);
			}
		}
		else if (meshType == MeshType.PolyClosed)
		{
			// Polygon and voxel shapes store an empty points array instead of leaving it null.
			dataModelMeshBase.points = new SerializableVector3[0];
			dataModelMeshBase.vertices = new SerializableVector3[vertices.Length];
			dataModelMeshBase.uv = new SerializableVector2[uv.Length];
			// uv is indexed by vertex index, so it must be at least as long as vertices.
			for (int j = 0; j < vertices.Length; j++)
			{
				dataModelMeshBase.vertices[j] = new SerializableVector3(vertices[j].x, vertices[j].y, vertices[j].z);
				dataModelMeshBase.uv[j] = new SerializableVector2(uv[j].x, uv[j].y);
			}
			dataModelMeshBase.triangles = triangles;
			dataModelMeshBase.attachmentPoints = new SerializableVector3[attachmentPoints.Length];
			dataModelMeshBase.attachmentRotations = new SerializableVector3[attachmentRotations.Length];
			for (int k = 0; k < attachmentPoints.Length; k++)
			{
				dataModelMeshBase.attachmentPoints[k] = new SerializableVector3(attachmentPoints[k].x, attachmentPoints[k].y, attachmentPoints[k].z);
				dataModelMeshBase.attachmentRotations[k] = new SerializableVector3(attachmentRotations[k].x, attachmentRotations[k].y, attachmentRotations[k].z);
			}
			dataModelMeshBase.initialScale = initialScale;
		}
		else if (meshType == MeshType.Voxel)
		{
			dataModelMeshBase.points = new SerializableVector3[0];
			dataModelMeshBase.voxelData = voxelData;
		}
		DataModelSerializer dataModelSerializer = new DataModelSerializer();
		MemoryStream memoryStream = new MemoryStream();
		dataModelSerializer.Serialize(memoryStream, dataModelMeshBase);
		byte[] result = memoryStream.ToArray();
		memoryStream.Close();
		return result;
	}

	/// <summary>
	/// Overwrites this object's metadata with values decoded from the bytes produced by
	/// DoSerializeMetadata.
	/// </summary>
	public void DoDeserializeMetadata(byte[] data)
	{
		DataModelMeshMetadata dataModelMeshMetadata = new DataModelMeshMetadata();
		DataModelSerializer dataModelSerializer = new DataModelSerializer();
		MemoryStream source = new MemoryStream(data, 0, data.Length);
		dataModelSerializer.Deserialize(source, dataModelMeshMetadata, typeof(DataModelMeshMetadata));
		source.Close();
		uniqueID = dataModelMeshMetadata.uniqueID;
		ownerID = dataModelMeshMetadata.ownerID;
		ownerName = dataModelMeshMetadata.ownerName;
		meshName = dataModelMeshMetadata.meshName;
		localisedName = dataModelMeshMetadata.localisedName;
		isPublic = dataModelMeshMetadata.isPublic;
		isInDrawer = dataModelMeshMetadata.isInDrawer;
		isInToyDesignerDrawer = dataModelMeshMetadata.isInToyDesignerDrawer;
		isInVoxelDrawer = dataModelMeshMetadata.isInVoxelDrawer;
		unlocked = dataModelMeshMetadata.unlocked;
		drawerID = dataModelMeshMetadata.drawerID;
		// An unlocked shape with drawer 0 is moved into drawer 1.
		if (drawerID == 0 && unlocked)
		{
			drawerID = 1;
		}
		meshType = dataModelMeshMetadata.meshType;
		pictureUrl = dataModelMeshMetadata.pictureUrl;
		largePictureUrl = dataModelMeshMetadata.largePictureUrl;
		languageCode = dataModelMeshMetadata.languageCode;
		source_link = dataModelMeshMetadata.source_link;
		cost = dataModelMeshMetadata.cost;
		localisedDescription = dataModelMeshMetadata.localisedDescription;
		useCount = dataModelMeshMetadata.useCount;
		isOnServer = dataModelMeshMetadata.isOnServer;
		isModifiedLocally = dataModelMeshMetadata.isModifiedLocally;
		category = dataModelMeshMetadata.category;
		tagDatas = new List<DataModelTag>();
		// Merges the older plain-string tags array with the structured tagDatas. For each
		// structured tag, the first matching string is blanked, so that only strings without a
		// structured counterpart are added below. For example, with tagDatas {"car"} and tags
		// {"car","red"}, "car" is blanked and only "red" becomes a new tag.
		foreach (DataModelTag tagData in dataModelMeshMetadata.tagDatas)
		{
			tagDatas.Add(tagData);
			if (dataModelMeshMetadata.tags != null)
			{
				int tagIndex = Array.IndexOf(dataModelMeshMetadata.tags, tagData.text);
				if (tagIndex != -1)
				{
					dataModelMeshMetadata.tags[tagIndex] = string.Empty;
				}
			}
		}
		if (dataModelMeshMetadata.tags != null)
		{
			foreach (string text in dataModelMeshMetadata.tags)
			{
				// Blanked and empty strings are skipped; the rest become tags with userID -1 and
				// language "en-GB".
				if (text != string.Empty)
				{
					DataModelTag item = new DataModelTag
					{
						text = text,
						userID = -1,
						languageCode = "en-GB"
					};
					tagDatas.Add(item);
				}
			}
		}
		// The date is formatted with SocialManager.TIMESTAMP_FORMAT, parsed back, and marked Local
		// without converting the clock time.
		DateTime value = DateTime.Parse(dataModelMeshMetadata.modificationDate.ToString(SocialManager.TIMESTAMP_FORMAT));
		modificationDate = DateTime.SpecifyKind(value, DateTimeKind.Local);
	}

	/// <summary>
	/// meshType must already be set, normally by DoDeserializeMetadata, because the bytes are
	/// decoded according to it. Null data is treated as an empty polygon: it forces meshType to
	/// PolyClosed and does not mark the base data as loaded.
	/// </summary>
	public void DoDeserializeBase(byte[] data)
	{
		bool loaded = true;
		DataModelMeshBase dataModelMeshBase = new DataModelMeshBase();
		if (data != null)
		{
			DataModelSerializer dataModelSerializer = new DataModelSerializer();
			MemoryStream source = new MemoryStream(data, 0, data.Length);
			dataModelSerializer.Deserialize(source, dataModelMeshBase, typeof(DataModelMeshBase));
			source.Close();
		}
		else
		{
			meshType = MeshType.PolyClosed;
			dataModelMeshBase.vertices = new SerializableVector3[0];
			dataModelMeshBase.uv = new SerializableVector2[0];
			dataModelMeshBase.triangles = new int[0];
			loaded = false;
		}
		// Rebuilds points and the interleaved controls, then passes the curve and this object to
		// MeshManager to produce the mesh data.
		if (meshType == MeshType.BezierClosed)
		{
			isFilled = dataModelMeshBase.isFilled;
			vertexCount = dataModelMeshBase.vertexCount;
			points = new Vector3[dataModelMeshBase.points.Length];
			controls = new Vector3[dataModelMeshBase.points.Length * 2];
			natural = dataModelMeshBase.natural;
			float[] widths = new float[dataModelMeshBase.points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				SerializableVector3 serializableVector = dataModelMeshBase.points[i];
				points[i] = new Vector3(serializableVector.x, serializableVector.y, serializableVector.z);
				serializableVector = dataModelMeshBase.inControls[i];
				controls[i * 2] = new Vector3(serializableVector.x, serializableVector.y, serializableVector.z);
				serializableVector = dataModelMeshBase.outControls[i];
				controls[i * 2 + 1] = new Vector3(serializableVector.x, serializableVector.y, serializableVector.z);
				// Every point gets a width of 1 for the curve.
				widths[i] = 1f;
			}
			RageCurve curve = new RageCurve(points, controls, natural, widths);
			MeshManager.Instance.GenerateMeshData(curve, this);
		}
		else if (meshType == MeshType.PolyClosed)
		{
			if (dataModelMeshBase.vertices != null)
			{
				vertices = new Vector3[dataModelMeshBase.vertices.Length];
				uv = new Vector2[dataModelMeshBase.uv.Length];
				for (int j = 0; j < dataModelMeshBase.vertices.Length; j++)
				{
					SerializableVector3 serializedVertex = dataModelMeshBase.vertices[j];
					vertices[j] = new Vector3(serializedVertex.x, serializedVertex.y, serializedVertex.z);
					SerializableVector2 serializedUv = dataModelMeshBase.uv[j];
					uv[j] = new Vector2(serializedUv.x, serializedUv.y);
				}
				triangles = dataModelMeshBase.triangles;
				// A shape stored with no attachment points gets one zero point with a zero
				// rotation, so the arrays below always have at least one entry.
				if (dataModelMeshBase.attachmentPoints == null || dataModelMeshBase.attachmentPoints.Length == 0)
				{
					dataModelMeshBase.attachmentPoints = new SerializableVector3[1];
					dataModelMeshBase.attachmentPoints[0] = new SerializableVector3(0f, 0f, 0f);
					dataModelMeshBase.attachmentRotations = new SerializableVector3[1];
					dataModelMeshBase.attachmentRotations[0] = new SerializableVector3(0f, 0f, 0f);
				}
				if (dataModelMeshBase.attachmentPoints != null)
				{
					attachmentPoints = new Vector3[dataModelMeshBase.attachmentPoints.Length];
					attachmentRotations = new Vector3[dataModelMeshBase.attachmentRotations.Length];
					for (int k = 0; k < dataModelMeshBase.attachmentPoints.Length; k++)
					{
						SerializableVector3 serializedAttachment = dataModelMeshBase.attachmentPoints[k];
						attachmentPoints[k] = new Vector3(serializedAttachment.x, serializedAttachment.y, serializedAttachment.z);
						serializedAttachment = dataModelMeshBase.attachmentRotations[k];
						attachmentRotations[k] = new Vector3(serializedAttachment.x, serializedAttachment.y, serializedAttachment.z);
					}
				}
				// A stored scale of 0 is treated as unset and replaced with 20.
				initialScale = ((dataModelMeshBase.initialScale != 0f) ? dataModelMeshBase.initialScale : 20f);
			}
			else
			{
				// Polygon data without vertices leaves the loaded flag as it was.
				loaded = false;
			}
		}
		else if (meshType == MeshType.Voxel)
		{
			voxelData = dataModelMeshBase.voxelData;
		}
		// The flag is only ever set here, never cleared.
		if (loaded)
		{
			isBaseDataLoaded = true;
		}
	}

	/// <summary>
	/// Null becomes an empty string; the event is raised on every call, even when the name has not
	/// changed.
	/// </summary>
	public void SetOwnerName(string name)
	{
		if (name == null)
		{
			ownerName = string.Empty;
		}
		else
		{
			ownerName = name;
		}
		if (this.onOwnerNameChangedE != null)
		{
			this.onOwnerNameChangedE();
		}
	}

	/// <summary>
	/// Frees the geometry by replacing it with empty arrays, except voxelData, which is kept.
	/// Clearing the flag makes the next GetBaseData, Clone or DoSerializeBase reload from storage.
	/// </summary>
	public void ClearBaseData()
	{
		if (meshType == MeshType.BezierClosed)
		{
			vertexCount = 0;
			vertices = new Vector3[0];
			uv = new Vector2[0];
			triangles = new int[0];
			outlineFragmentsList.Clear();
			points = new Vector3[0];
			controls = new Vector3[0];
			natural = new bool[0];
		}
		else if (meshType == MeshType.PolyClosed)
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			triangles = new int[0];
			attachmentPoints = new Vector3[0];
			attachmentRotations = new Vector3[0];
		}
		isBaseDataLoaded = false;
	}

	/// <summary>
	/// Looks first for the bundled resource "DefaultAssets/MeshData/{id}_msh" and then for the file
	/// "{id}.msh". When deserializeNow is false it only checks that one exists, yet still marks the
	/// base data as loaded. It sets the flag whenever a source is found, even if DoDeserializeBase
	/// left it unset. Returns false and changes nothing when neither source exists.
	/// </summary>
	public bool GetBaseData(bool deserializeNow = true)
	{
		TextAsset textAsset = null;
		textAsset = (TextAsset)Resources.Load("DefaultAssets/MeshData/" + uniqueID + "_msh", typeof(TextAsset));
		bool result = false;
		if (textAsset != null)
		{
			if (deserializeNow)
			{
				DoDeserializeBase(textAsset.bytes);
			}
			result = true;
		}
		else
		{
			FileInfo fileInfo = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + ".msh");
			if (fileInfo.Exists)
			{
				if (deserializeNow)
				{
					FileStream fileStream = fileInfo.OpenRead();
					byte[] array = new byte[fileInfo.Length];
					// Reads the whole file with a single Read call into a buffer the size of the
					// file.
					fileStream.Read(array, 0, array.Length);
					fileStream.Close();
					DoDeserializeBase(array);
				}
				result = true;
			}
		}
		if (result)
		{
			isBaseDataLoaded = true;
		}
		return result;
	}

	/// <summary>
	/// Returns the cached image, or tries the bundled resource (from a "compressed/" folder on
	/// low-memory devices) and then "{id}_lrg.png" on disk. Images that fail to decode, or that are
	/// 8 pixels or less on either side, are discarded, so the next call tries again.
	/// </summary>
	public Texture2D GetLargeTexture()
	{
		if (largeTexture == null)
		{
			string text = "DefaultAssets/Meshes/" + ((!PerfManager.Instance.IsLowMemoryDevice()) ? string.Empty : "compressed/") + uniqueID + "_lrg";
			largeTexture = (Texture2D)Resources.Load(text, typeof(Texture2D));
			if (largeTexture == null)
			{
				FileInfo fileInfo = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + "_lrg.png");
				if (fileInfo.Exists)
				{
					FileStream fileStream = fileInfo.OpenRead();
					byte[] array = new byte[fileInfo.Length];
					fileStream.Read(array, 0, (int)fileInfo.Length);
					fileStream.Close();
					// The 4x4 size is only a placeholder; LoadImage replaces it with the decoded
					// image's size.
					largeTexture = new Texture2D(4, 4);
					if (!largeTexture.LoadImage(array) || largeTexture.width <= 8 || largeTexture.height <= 8)
					{
						largeTexture = null;
					}
				}
			}
		}
		return largeTexture;
	}

	/// <summary>
	/// Works like GetLargeTexture for the thumbnail, but uses the very-low-memory check and reads
	/// "{id}.png". Any texture it returns is renamed to uniqueID.
	/// </summary>
	public Texture2D GetTexture()
	{
		if (texture == null)
		{
			string text = "DefaultAssets/Meshes/Thumbnails/" + ((!PerfManager.Instance.IsVeryLowMemoryDevice()) ? string.Empty : "compressed/") + uniqueID;
			texture = (Texture2D)Resources.Load(text, typeof(Texture2D));
			if (texture == null)
			{
				FileInfo fileInfo = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + ".png");
				if (fileInfo.Exists)
				{
					FileStream fileStream = fileInfo.OpenRead();
					byte[] array = new byte[fileInfo.Length];
					fileStream.Read(array, 0, (int)fileInfo.Length);
					fileStream.Close();
					texture = new Texture2D(4, 4);
					if (!texture.LoadImage(array) || texture.width <= 8 || texture.height <= 8)
					{
						texture = null;
					}
				}
			}
		}
		if (texture != null)
		{
			texture.name = uniqueID;
		}
		return texture;
	}

	/// <summary>
	/// A thumbnail is stored, saved to disk and announced through the event, and the event fires
	/// even when the image is null. A large image is saved only when
	/// ProductCreator.saveDefaultMeshData is set. It is kept in memory only while this shape is
	/// selected in ShapeExplorer, or in image-maker mode while ProductCreator.meshRendering is on;
	/// otherwise it is dropped. No event is raised for large images.
	/// </summary>
	public void SetTexture(Texture2D image, bool isThumbnail)
	{
		if (isThumbnail)
		{
			texture = image;
			if (texture != null)
			{
				texture.name = uniqueID;
				SaveTexture(isThumbnail);
			}
			if (this.onTextureChangedE != null)
			{
				this.onTextureChangedE();
			}
		}
		else
		{
			largeTexture = image;
			if (largeTexture != null)
			{
				if (ProductCreator.saveDefaultMeshData)
				{
					SaveTexture(isThumbnail);
				}
				if (ShapeExplorer.Instance.SelectedMeshId != uniqueID && (!SocialManager.Instance.isImageMaker || !ProductCreator.meshRendering))
				{
					largeTexture = null;
				}
				else
				{
					largeTexture.name = uniqueID;
				}
			}
		}
	}

	/// <summary>
	/// With saveDefaultMeshData set, thumbnails go to a "Thumbnails/" subfolder, which is created
	/// if needed; otherwise they go to "{id}.png", the path GetTexture reads. Large images always
	/// go to "{id}_lrg.png".
	/// </summary>
	public void SaveTexture(bool isThumbnail)
	{
		if ((isThumbnail && texture == null) || (!isThumbnail && largeTexture == null))
		{
			return;
		}
		FileInfo fileInfo = null;
		Texture2D texture2D = null;
		if (isThumbnail)
		{
			if (ProductCreator.saveDefaultMeshData)
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(MakerAssets.PATH_MESHES + "Thumbnails/");
				if (!directoryInfo.Exists)
				{
					directoryInfo.Create();
				}
				fileInfo = new FileInfo(MakerAssets.PATH_MESHES + "Thumbnails/" + uniqueID + ".png");
			}
			else
			{
				fileInfo = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + ".png");
			}
			texture2D = texture;
		}
		else
		{
			fileInfo = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + "_lrg.png");
			texture2D = largeTexture;
		}
		FileStream fileStream = fileInfo.OpenWrite();
		try
		{
			byte[] bytes = texture2D.EncodeToPNG();
			// OpenWrite does not truncate, so the length is reset to stop a shorter PNG from
			// leaving the tail of the old file. Any exception from encoding or writing is ignored,
			// and the stream is still closed.
			fileStream.SetLength(0L);
			fileStream.Flush();
			fileStream.Write(bytes, 0, bytes.Length);
		}
		catch (Exception)
		{
		}
		fileStream.Close();
	}

	/// <summary>
	/// Deletes only the two PNGs in the root mesh folder; a copy under "Thumbnails/" and any
	/// textures cached in memory are left as they are.
	/// </summary>
	public void DeleteTexture()
	{
		FileInfo fileInfo = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + ".png");
		if (fileInfo.Exists)
		{
			fileInfo.Delete();
		}
		fileInfo = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + "_lrg.png");
		if (fileInfo.Exists)
		{
			fileInfo.Delete();
		}
	}

	/// <summary>
	/// Turns each boundary of every outline except the last into one fragment of consecutive
	/// indices that keep counting across boundaries. Boundaries of 4 and 3 points give [0,1,2,3]
	/// and [4,5,6]. Boundaries with one point or fewer log a warning but are still added.
	/// </summary>
	public void ExtractOutlineFromText(TTFText ttfText)
	{
		outlineFragmentsList.Clear();
		int nextIndex = 0;
		for (int j = 0; j < ttfText.outlines.Length - 1; j++)
		{
			TTFTextOutline.Boundary[] boundaries = ttfText.outlines[j].boundaries;
			foreach (TTFTextOutline.Boundary boundary in boundaries)
			{
				if (boundary.Count <= 1)
				{
					Debug.LogWarning("Pathlogical boundary");
				}
				int[] fragment = new int[boundary.Count];
				for (int l = 0; l < boundary.Count; l++)
				{
					fragment[l] = nextIndex++;
				}
				outlineFragmentsList.Add(fragment);
			}
		}
	}

	/// <summary>
	/// Rebuilds outlineFragmentsList; for polygon shapes or empty geometry the list is left empty.
	/// </summary>
	public void ExtractOutlinePoints()
	{
		outlineFragmentsList.Clear();
		if (meshType == MeshType.PolyClosed)
		{
			return;
		}
		if (vertices == null || vertices.Length == 0)
		{
			return;
		}
		// In Maker3D the outline is taken as the first eighth of the vertices in order: 80
		// vertices give the single fragment [0..9].
		if (SocialManager.Instance.application == EnuApplication.Maker3D)
		{
			int[] array = new int[vertices.Length / 8];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = i;
			}
			outlineFragmentsList.Add(array);
			return;
		}
		// Copied into a List so that edges can be removed as they are used; the loop ends when
		// every edge belongs to some fragment.
		List<MeshExtrusion.Edge> edges = new List<MeshExtrusion.Edge>(MeshExtrusion.BuildManifoldEdges(vertices.Length, triangles));
		bool found;
		while (edges.Count > 0)
		{
			List<int> outline = new List<int>();
			outline.Add(edges[0].vertexIndex[0]);
			int vertex = edges[0].vertexIndex[0];
			// Walks forward from the start vertex, following the edge that begins at the current
			// vertex. For a closed loop the start index appears again at the end of the fragment.
			// The break is needed because RemoveAt invalidates the foreach enumerator.
			do
			{
				found = false;
				int edgeIndex = 0;
				foreach (MeshExtrusion.Edge edge in edges)
				{
					if (edge.vertexIndex[0] == vertex)
					{
						vertex = edge.vertexIndex[1];
						outline.Add(edge.vertexIndex[1]);
						edges.RemoveAt(edgeIndex);
						found = true;
						break;
					}
					edgeIndex++;
				}
			}
			while (found);
			// Walks backward from the first vertex, prepending edges that end there, so an open
			// chain is completed in both directions.
			vertex = outline[0];
			do
			{
				found = false;
				int edgeIndex = 0;
				foreach (MeshExtrusion.Edge edge in edges)
				{
					if (edge.vertexIndex[1] == vertex)
					{
						vertex = edge.vertexIndex[0];
						outline.Insert(0, edge.vertexIndex[0]);
						edges.RemoveAt(edgeIndex);
						found = true;
						break;
					}
					edgeIndex++;
				}
			}
			while (found);
			outlineFragmentsList.Add(outline.ToArray());
		}
	}

	/// <summary>
	/// Does nothing in image-maker mode. The shape is registered with the server when forced, or
	/// when not localOnly, a user is logged in, and the shape is unowned or owned by the default
	/// user while a different user is logged in. Ownership changes before serialization, so the new
	/// ownerID is written into the metadata file. Each file is truncated and rewritten, and saving
	/// the base may first load it from storage.
	/// </summary>
	public void Save(bool saveBase = true, bool saveMeta = true, bool localOnly = false, bool forceAddToServer = false)
	{
		if (SocialManager.Instance.isImageMaker)
		{
			return;
		}
		if (forceAddToServer || (!localOnly && SocialManager.Instance.m_nUserID != 0 && (ownerID == 0 || (ownerID == SocialManager.Instance.m_nDefaultUserID && SocialManager.Instance.m_nUserID != SocialManager.Instance.m_nDefaultUserID))))
		{
			ownerID = SocialManager.Instance.m_nUserID;
			HandleSocialEvents.Instance.AddMesh(this);
		}
		if (saveMeta)
		{
			byte[] data = DoSerializeMetadata();
			FileInfo fileInfo = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + ".mshmeta");
			FileStream fileStream = fileInfo.OpenWrite();
			fileStream.SetLength(0L);
			fileStream.Flush();
			fileStream.Write(data, 0, data.Length);
			fileStream.Close();
		}
		if (saveBase)
		{
			byte[] data = DoSerializeBase();
			FileInfo fileInfo = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + ".msh");
			FileStream fileStream = fileInfo.OpenWrite();
			fileStream.SetLength(0L);
			fileStream.Flush();
			fileStream.Write(data, 0, data.Length);
			fileStream.Close();
		}
	}

	/// <summary>
	/// Records the local-modification flag, then writes only the metadata; localOnly stays false,
	/// so this can still register the shape with the server.
	/// </summary>
	public void SaveMetadata(bool modifiedLocally = false)
	{
		isModifiedLocally = modifiedLocally;
		Save(false, true);
	}

	/// <summary>
	/// Raises onMeshChangedE for listeners; none of this class's own loading or editing methods
	/// call it.
	/// </summary>
	public void OnMeshChanged()
	{
		if (this.onMeshChangedE != null)
		{
			this.onMeshChangedE();
		}
	}
}
