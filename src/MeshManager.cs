/*
 * Keeps a registry of mesh records keyed by unique ID. The registry is seeded from the
 * inspector-assigned default and gear lists, and grows through AddMeshData, LoadLocalMeshes, and
 * GetMeshData when it reads metadata files from disk. A lookup falls through a chain: the pending
 * local list, the registry, the importer's current mesh, a ".mshmeta" file, then the defaults.
 * GenerateMeshData drives the shared RageSpline component to turn a 2D spline into vertex, UV and
 * triangle arrays, and GetMesh and GenerateMesh turn those arrays into Unity meshes with tangents.
 * Once local loading has finished and a server hash is known, the sorted list of owned IDs is
 * hashed and compared to that hash to decide whether to request a sync.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class MeshManager : MonoBehaviour {
  /// <summary>
  /// Set in Awake, so the last instance to wake is the one other code reaches.
  /// </summary>
  public static MeshManager Instance;

  public RageSpline rageSpline;
  public List<DataModelMesh> defaultMeshes = new List<DataModelMesh>();
  public List<DataModelMesh> defaultGearMeshes = new List<DataModelMesh>();
  
  /// <summary>
  /// Main registry keyed by uniqueID; RemoveNonDefaultMeshes resets it to the default and gear
  /// lists.
  /// </summary>
  private Dictionary<string, DataModelMesh> meshes = new Dictionary<string, DataModelMesh>();
  public Dictionary<string, DataModelMesh> Meshes => meshes;

  /// <summary>
  /// Passed to RageSpline as the extrusion depth; whether it is above zero is also passed as a flag
  /// to UVGeneratingAndMeshShrink.
  /// </summary>
  public float extrudeDepth = 0.02f;

  // When we get the meshes from the server, this is the list that holds them
  [HideInInspector]
  public List<DataModelMesh> localMeshList = new List<DataModelMesh>();

  /// <summary>
  /// The "not-retrieved" sentinel means no server hash is known yet, and CheckMeshSyncRequired
  /// skips its comparison while it holds.
  /// </summary>
  public string serverOwnedMeshesHash = "not-retrieved";

	void Awake() {
		Instance = this;
	}
  /// <summary>
  /// Resets the server hash first so no sync check runs against stale data, clears category state
  /// held by other singletons, then rebuilds the registry from the defaults.
  /// </summary>
  public void ClearMeshes()
  {
    serverOwnedMeshesHash  = "not-retrieved";

    if (PopulateAssets.Instance != null)
    {
      PopulateAssets.Instance.ClearShapes(false, false);
    }
    if (ShapeExplorer.Instance != null)
    {
      ShapeExplorer.Instance.Reset();
    }
    HandleSocialEvents.Instance.meshInCategoriesIds.Clear();
    HandleSocialEvents.Instance.meshInVoxelCategoriesIds.Clear();
    UserSettings.Instance.userCategories.Clear();
    UserSettings.Instance.newShapesInCategory.Clear();
    UserSettings.Instance.newBlocksInCategory.Clear();
    UserSettings.Instance.userCategoriesVoxel.Clear();
    UserSettings.Instance.currentCategory = string.Empty;
    UserSettings.Instance.currentCategoryVoxel = string.Empty;
    if (PopulateAssets.Instance != null)
    {
      PopulateAssets.Instance.ResetCurrentCategories();
    }

    RemoveNonDefaultMeshes();
  }

  /// <summary>
  /// Default meshes go in with Add, so a null or repeated uniqueID among them throws. Gear meshes
  /// with a null ID, or an ID that is already present, are skipped, so a default wins over a gear
  /// mesh with the same ID.
  /// </summary>
  public void RemoveNonDefaultMeshes()
  {
    meshes.Clear();
    foreach(DataModelMesh mesh in defaultMeshes)
    {
      meshes.Add(mesh.uniqueID, mesh);        
    }

    foreach(DataModelMesh gearMesh in defaultGearMeshes)
    {
      if (gearMesh.uniqueID != null && !meshes.ContainsKey(gearMesh.uniqueID))
      {
        meshes.Add(gearMesh.uniqueID, gearMesh);        
      }
    }

  }

  /// <summary>
  /// A null ID is ignored. An existing entry is replaced only while its base data is unloaded, so
  /// loaded geometry is kept. In image-maker mode a new mesh with ownerID -1 is also appended to
  /// defaultMeshes, checked by reference rather than by ID.
  /// </summary>
  public void AddMeshData (DataModelMesh meshData)
  {
    if (meshData.uniqueID == null)
      return;

    if (meshes.ContainsKey(meshData.uniqueID))
    {
      if (!meshes[meshData.uniqueID].isBaseDataLoaded) // Don't override loaded data
        meshes[meshData.uniqueID] = meshData;
    } else {
      meshes.Add(meshData.uniqueID, meshData);

      if (SocialManager.Instance.isImageMaker)
      {
        if (meshData.ownerID == -1)
        {
         if(!defaultMeshes.Exists(m => (object)m == (object)meshData))
         {
           defaultMeshes.Add(meshData);
         }
        } 
      }
    }
  }

  /// <summary>
  /// A registered ID is available at once. Otherwise a ".mshmeta" file also requires the ".msh"
  /// geometry file, and the defaults are searched only when there is no metadata file; for example,
  /// an unregistered default ID with a ".mshmeta" but no ".msh" returns false.
  /// </summary>
  public bool IsMeshAvailable (string idKey)
  {
    if (idKey == null)
      return false;

	if (meshes.ContainsKey(idKey))
      return true;

    FileInfo metaFile = new FileInfo(MakerAssets.PATH_MESHES + idKey + ".mshmeta");
      
    if (metaFile.Exists)
    {
      FileInfo file = new FileInfo(MakerAssets.PATH_MESHES + idKey + ".msh");
      if (file.Exists)
        return true;
    } else {
      foreach (DataModelMesh d in defaultMeshes)
      {
        if (d.uniqueID == idKey)
          return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Checks only for the geometry file on disk, ignoring the registry and the defaults.
  /// </summary>
  public bool IsMeshFileAvailable (string idKey)
  {
    if (idKey == null)
      return false;

    FileInfo file = new FileInfo(MakerAssets.PATH_MESHES + idKey + ".msh");
    if (file.Exists)
      return true;

    return false;
  }

  // When doing the syncing between local/server
  // I don't want to write the meshes to the files until
  // after I've gotten them all
  private DataModelMesh GetMeshFromLocalList(string meshId)
  {
    // Linear scan returning the first entry with a matching ID, or null; LoadLocalMeshes empties
    // this list both before and after it processes it.
    foreach (DataModelMesh dm in localMeshList)
    {
      if (dm.uniqueID == meshId)
      {
        return dm;
      }
    }
    return null;
  }

  /// <summary>
  /// Returns the first hit in this order: local list, registry, importer's current mesh, metadata
  /// file, default list; null when none matches.
  /// </summary>
  public DataModelMesh GetMeshData (string idKey)
  {
    if (idKey == null)
      return null;

  
    // Checked first so that meshes from a load in progress take priority over registry entries.
    DataModelMesh localMesh = GetMeshFromLocalList(idKey);
    if (localMesh != null)
    {
      return localMesh;
    }
    


	if (meshes.ContainsKey(idKey))
      return meshes[idKey];

    // If we just imported this mesh in the editor, we want to use that
    if (MeshImporter.Instance != null && MeshImporter.Instance.CurrentMesh != null && MeshImporter.Instance.CurrentMesh.uniqueID == idKey)
      return MeshImporter.Instance.CurrentMesh;

    FileInfo metaFile = new FileInfo(MakerAssets.PATH_MESHES + idKey + ".mshmeta");
    if (metaFile.Exists) 
    {
      // Reads the whole metadata file into memory; only the metadata is deserialized, and the
      // geometry stays unloaded until GetBaseData is called.
      FileStream fs = metaFile.OpenRead();
      DataModelMesh mesh = new DataModelMesh();
      byte[] buffData = new byte[metaFile.Length];
      fs.Read(buffData, 0, buffData.Length);
      fs.Close();
      mesh.DoDeserializeMetadata(buffData);
      
      // Keyed by the ID stored in the file, not by idKey, so later lookups hit the registry; if
      // that ID differs from idKey and is already registered, Add throws.
      meshes.Add(mesh.uniqueID, mesh);
      return mesh;
    }

    foreach (DataModelMesh defaultMesh in defaultMeshes)
    {
      if (defaultMesh.uniqueID == idKey)
        return defaultMesh;
    }

    return null;
  }
  public void RemoveMesh (string idKey)
  {
    if (idKey == null)
      return;

    if (meshes.ContainsKey(idKey))
      meshes.Remove(idKey);
  }

  /// <summary>
  /// Removes only the first default with this ID, then the registry entry; the break matters
  /// because the list is modified inside its own foreach, which would throw on the next iteration.
  /// </summary>
  public void RemoveDefaultMesh (string idKey)
  {
    foreach (DataModelMesh d in defaultMeshes)
    {
      if (d.uniqueID == idKey)
      {
        defaultMeshes.Remove(d);
        break;
      }
    }
    RemoveMesh(idKey);
  }

  /// <summary>
  /// Returns the first mesh with ownerID -1 and this name; dictionary enumeration order is
  /// unspecified, so with duplicate names either one may come back.
  /// </summary>
  public DataModelMesh GetDefaultMeshDataByName (string name)
  {
    foreach (KeyValuePair<string, DataModelMesh> m in meshes)
    {
      if (m.Value.meshName == name && m.Value.ownerID == -1)
      {
        return m.Value;
      }
    }
    return null;
  }

  public string GetMeshName (string idKey)
  {
    // Throws KeyNotFoundException when the ID is not registered.
    return meshes[idKey].meshName;
  }

  public int GetNumOfMeshes ()
  {
    return meshes.Count;
  }

  public List<string> GetMeshIdsByType (DataModel.MeshType meshType)
  {
    List<string> ids = new List<string>();

    foreach (KeyValuePair<string, DataModelMesh> m in meshes)
    {
      if (m.Value.meshType == meshType)
      {
        ids.Add(m.Key);
      }
    }

    return ids;
  }

  /// <summary>
  /// Frees geometry only for 3D wall meshes whose base data is loaded; every other type, and all
  /// metadata, is left alone.
  /// </summary>
  public void ClearMeshData ()
  {
    foreach (DataModelMesh m in meshes.Values)
    {
      if (m.meshType == DataModel.MeshType.T_3D_WALL && m.isBaseDataLoaded)
      {
        // Need to clear 3D Wall mesh data without wiping out mesh info since it
        // is all loaded at startup and isn't because store isn't loaded in the game at startup
        m.ClearBaseData();
      }
    }
  }

  /// <summary>
  /// Loads base data on demand and builds a new Mesh on each call. Normals must be recalculated
  /// before calculateMeshTangents because that method reads mesh.normals. The name joins name and
  /// ID with no separator.
  /// </summary>
  public Mesh GetMesh (DataModelMesh meshData)
  {
    Mesh mesh = new Mesh();
    if (!meshData.isBaseDataLoaded)
      meshData.GetBaseData(true);
      
    mesh.vertices = meshData.vertices;
    mesh.uv = meshData.uv;
    mesh.triangles = meshData.triangles;
    mesh.RecalculateBounds();
    mesh.RecalculateNormals();
    calculateMeshTangents (mesh);
    mesh.name = meshData.meshName+meshData.uniqueID;
    return mesh;
  }

  public Mesh GenerateMesh (GameObject go, DataModelMesh meshDataOriginal, bool isLayer)
  {
    // Works on a clone, so loading base data fills the clone rather than the registry record. The
    // name is then reset to use a space separator, and an existing MeshFilter is reused rather
    // than a second one added.
    DataModelMesh meshData = meshDataOriginal.Clone();
    Mesh mesh = GetMesh(meshData);
    mesh.name = meshDataOriginal.meshName +" "+ meshDataOriginal.uniqueID;

    MeshFilter mf = go.GetComponent<MeshFilter>();
    if( mf == null )
    {
      go.AddComponent<MeshFilter>().sharedMesh = mesh;
    }
    else
    {
      mf.sharedMesh = mesh;
    }


    go.tag = isLayer ? "Layer" : "Untagged";
    return mesh;
  }

  public void GenerateMeshData (RageCurve spline, DataModelMesh meshData)
  {
    if (meshData.meshType == DataModel.MeshType.T_2D_SHAPE)
    {
      rageSpline.spline = spline;
      // When every control handle is zero the spline has straight edges, so one vertex per point
      // is enough; for example, a square of 4 such points gets a vertex count of 4 instead of
      // meshData.vertexCount.
      bool allZero = true;
      foreach (RageSplinePoint rp in rageSpline.spline.points)
      {							
        if (rp.inCtrl != Vector3.zero || rp.outCtrl != Vector3.zero)
        {
          allZero = false;
        }
      }
      if (allZero)
        rageSpline.SetVertexCount(rageSpline.spline.points.Length);
      else
        rageSpline.SetVertexCount(meshData.vertexCount);
      // Filled shapes get a fill and outlines on all loops; unfilled shapes get no fill and an
      // indexed outline.
      if (meshData.isFilled)
      {
        rageSpline.SetFill(RageSpline.Fill.SELF_INTERSECTING_LOOPS);
        rageSpline.SetOutline(RageSpline.Outline.ALL_LOOPS);
      }
      else
      {
        rageSpline.SetFill(RageSpline.Fill.NONE);
        rageSpline.SetOutline(RageSpline.Outline.INDEX);
      }

			rageSpline.SetExtrustionDepth(extrudeDepth);
      rageSpline.RefreshMesh();

      // Marked loaded here so that GetMesh will not call GetBaseData on this record again.
      meshData.isBaseDataLoaded = true;

      meshData.vertices = new Vector3[rageSpline.rageMeshVerts.Length];
      meshData.uv = new Vector2[rageSpline.rageMeshVerts.Length];
      meshData.triangles = rageSpline.rageMeshTris;

      for (int i = 0; i < rageSpline.rageMeshVerts.Length; i++)
      {
        // Spline vertices are converted with this manager's transform into world space before the
        // UV fix and shrink.
        meshData.vertices [i] = transform.TransformPoint (rageSpline.rageMeshVerts [i]);
        meshData.uv[i] = rageSpline.rageMeshUVs[i];
      }

      // Fix UVs & shrink mesh
			Bounds bounds = RuntimeEditor.UVGeneratingAndMeshShrink (ref meshData.vertices, ref meshData.uv, extrudeDepth > 0, false);
			// A NaN centre or a zero-size bounds yields empty arrays, so later GetMesh calls build
			// an empty mesh instead of an invalid one.
			if (float.IsNaN(bounds.center.x) || float.IsNaN(bounds.center.y) || (bounds.size.sqrMagnitude == 0))
			{
        // Detected successfully shrunk mesh with invalid bounds, which can happen sometimes
				Debug.Log("Invalid shape bounds " + bounds + " on mesh " + meshData.uniqueID + " - proceeding with empty mesh");
				meshData.vertices = new Vector3[0];
				meshData.uv = new Vector2[0];
				meshData.triangles = new int[0];
			}

      // Generated physics children and the mesh are destroyed after copying, because the same
      // RageSpline is reused for the next shape.
      rageSpline.DestroyPhysicsChildren();
      rageSpline.DestroyMesh();
    }
    else {
      Debug.LogError("Called GenerateMeshData for mesh that isn't Spline type - " + meshData.meshName);
    }
  }

  /// <summary>
  /// Coroutine that waits for MakerAssets to fill localMeshList, merges the accepted entries into
  /// the registry, then runs the sync check.
  /// </summary>
  public IEnumerator LoadLocalMeshes ()
  {
    localMeshList.Clear();

    yield return StartCoroutine(MakerAssets.Instance.LoadLocalMeshes());

    // GetString returns an empty string when the key is missing, so a user with no recorded update
    // gets unlock and drawer data cleared.
    bool clearUnlocked = PlayerPrefs.GetString("LastMeshInfoUpdateForCurrentUser") == string.Empty;

    foreach (DataModelMesh m in localMeshList)
    {
      Debug.Log("local mesh " + m.uniqueID + " type " + m.meshType + " name " + m.meshName + " owner " + m.ownerID);

      // for backwards compat on mesh data
      if (m.uniqueID != null)
      {
        // Accepted when public, owned by the current user, or owned by 0, the default user ID, or
        // -1.
        if (m.isPublic  || m.ownerID == SocialManager.Instance.m_nUserID || m.ownerID == 0 || m.ownerID == SocialManager.Instance.m_nDefaultUserID || m.ownerID == -1)
        {
          // New meshes owned by someone else start locked. An existing entry is replaced only when
          // the local copy is as new or newer, keeping the registry's unlocked flag for meshes
          // owned by others. The steps below still run on m even when it was not stored.
          if (!meshes.ContainsKey(m.uniqueID))
          {
            // Use data from user shape list
            if (m.ownerID != SocialManager.Instance.m_nUserID)
            {
              m.unlocked = false;
            }
            meshes.Add(m.uniqueID, m);
          } else {
            if (m.modificationDate >= meshes[m.uniqueID].modificationDate)
            {
              // Here we ensure user lock data is followed correctly if this shape is owned by another user
              if (m.ownerID != SocialManager.Instance.m_nUserID)
              {
                 m.unlocked = meshes[m.uniqueID].unlocked;
              }
              meshes[m.uniqueID] = m;
            }
          }

          // Clear diamond data for case of offline logins
          if (clearUnlocked)
          {
            m.unlocked = false;
            m.isInDrawer = false;
            m.isInVoxelDrawer = false;
            m.drawerID = 0;
          }

          // If the current user owns this shape, there is a potential case where the server doesn't know about it.
          // We are sure at this point that the shape will override the server data - if we had gotten bad data from
          // the server, we wouldn't be in the meshes list.

          if (m.ownerID == 0 || m.ownerID == SocialManager.Instance.m_nDefaultUserID)
          {
            m.ownerID = SocialManager.Instance.m_nUserID;
            m.SaveMetadata(false);
            m.unlocked = true;
            Debug.Log("Set mesh " + m.uniqueID +  " owner to current user id " + SocialManager.Instance.m_nUserID);
          }
        }
      }
    } // end foreach



    // Loading is marked done before the check, so that CheckMeshSyncRequired can compare;
    // fromServer is false, so the stored hash is passed through unchanged.
    localMeshList.Clear();
    MakerAssets.Instance.isLoadingLocalMeshes = false;

    CheckMeshSyncRequired(serverOwnedMeshesHash, false);
  }

  /// <summary>
  /// Whichever finishes last, the server hash arriving or local loading, performs the comparison,
  /// because each path stores its state and then calls here. A mismatch sends the current owned-ID
  /// list to the server.
  /// </summary>
  public void CheckMeshSyncRequired(string ownedMeshesHash, bool fromServer = true)
  {
    if (fromServer)
    {
      serverOwnedMeshesHash = ownedMeshesHash;
    }

    if (!MakerAssets.Instance.isLoadingLocalMeshes && serverOwnedMeshesHash != "not-retrieved")
    {
      // Do quality check after meshes are fully loaded
      string myOwnedMeshIds = Instance.GetOwnedMeshIDs();

      if (ownedMeshesHash != SocialManager.Instance.GetMd5Hash(myOwnedMeshIds))
      {
        Debug.Log("Hash doesn't match. Syncing meshes");
        SocialManager.Instance.GetMeshesToSync(myOwnedMeshIds);
      }
      else
      {
        Debug.Log("Hash matches - " + ownedMeshesHash + " - " + myOwnedMeshIds);
      }
    }
  }

	/// <summary>
	/// For each triangle, works out how position changes as U and V increase and adds those
	/// directions to its three vertices. Each vertex tangent is then made orthonormal to its
	/// normal. A triangle whose UVs are degenerate (div 0) contributes zero. Expects normals to be
	/// present already.
	/// </summary>
	public static void calculateMeshTangents(Mesh mesh)
	{
		//speed up math by copying the mesh arrays
		int[] triangles = mesh.triangles;
		Vector3[] vertices = mesh.vertices;
		Vector2[] uv = mesh.uv;
		
		Vector3[] normals = mesh.normals;
		
		//variable definitions
		int triangleCount = triangles.Length;
		int vertexCount = vertices.Length;
		
		Vector3[] tan1 = new Vector3[vertexCount];
		Vector3[] tan2 = new Vector3[vertexCount];
		
		Vector4[] tangents = new Vector4[vertexCount];
		
		for (long a = 0; a < triangleCount; a += 3)
		{
			long i1 = triangles[a+0];
			long i2 = triangles[a+1];
			long i3= triangles[a+2];
			
			Vector3 v1 = vertices[i1];
			Vector3 v2 = vertices[i2];
			Vector3 v3 = vertices[i3];
			
			Vector2 w1 = uv[i1];
			Vector2 w2 = uv[i2];
			Vector2 w3 = uv[i3];
			
			float x1 = v2.x - v1.x;
			float x2 = v3.x - v1.x;
			float y1 = v2.y - v1.y;
			float y2 = v3.y - v1.y;
			float z1 = v2.z - v1.z;
			float z2 = v3.z - v1.z;
			
			float s1 = w2.x - w1.x;
			float s2 = w3.x - w1.x;
			float t1 = w2.y - w1.y;
			float t2 = w3.y - w1.y;
			
			float div = s1 * t2 - s2 * t1;
			float r = div == 0.0f ? 0.0f : 1.0f / div;
			
			Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
			Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);
			
			tan1[i1] += sdir;
			tan1[i2] += sdir;
			tan1[i3] += sdir;
			
			tan2[i1] += tdir;
			tan2[i2] += tdir;
			tan2[i3] += tdir;
		}
		
		for (long a = 0; a < vertexCount; ++a)
		{
			Vector3 n = normals[a];
			Vector3 t = tan1[a];
			
			Vector3.OrthoNormalize(ref n, ref t);
			tangents[a].x = t.x;
			tangents[a].y = t.y;
			tangents[a].z = t.z;
			
			// w is -1 when the cross product of normal and tangent points against the accumulated
			// V direction, as with mirrored UVs, and +1 otherwise.
			tangents[a].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[a]) < 0.0f) ? -1.0f : 1.0f;
		}
		
		mesh.tangents = tangents;
	}

  // This could leave out local meshes that are hidden from user's shapes list?
  public int GetNumMeshesNotOnServer()
  {
    int count = 0;
    foreach(KeyValuePair<string, DataModelMesh> m in meshes)
    {
      if ((!m.Value.isOnServer) && m.Value.meshType != DataModel.MeshType.T_3D_VOXEL)
      {
        count++;
      }
    }
    return count;
  }

  public string GetOwnedMeshIDs()
  {
    List<string> keys = new List<string>();
    foreach(KeyValuePair<string, DataModelMesh> m in meshes)
    {
      if (m.Value.ownerID == SocialManager.Instance.m_nUserID)
      {
        keys.Add(m.Value.uniqueID);
      }
    }
    // Sorted so the hash does not depend on dictionary order; for example, IDs "b" and "a" always
    // give "a,b".
    keys.Sort();

    return string.Join(",",keys.ToArray());
  }
}
