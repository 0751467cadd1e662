/*
 * Runs an unattended production loop: it takes work items, loads each design into the scene, and
 * turns it into an output. The outputs are PNG snapshots and covers, exported STL or zipped data,
 * Babylon mesh or scene files, or imported meshes run through an external script.
 * SocialManager.productCreatorType picks the mode. Start replays requests saved in PlayerPrefs or
 * asks the server, and HandleReplies fills productsToCreate or _meshesToImport. CreateNextProduct
 * is the hub: it takes the head of a queue, asks for the design preview and arms CheckForTimeout.
 * LoadDesign and FinishLoadingDesign then receive the design, FinishLoading dispatches to a
 * per-mode coroutine, and each path ends in Clear plus CreateNextProduct or in SkipCurrentDesign.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ActionMan;
using UnityStandardAssets.ImageEffects;
using Vectrosity;
using System.Diagnostics;

public class ProductCreator : MonoBehaviour
{
	/// <summary>
	/// Empty means no design is in flight. CreateNextProduct only dequeues new work in non-import
	/// modes while this is empty, and Clear resets it.
	/// </summary>
	private string currentDesignID = string.Empty;
	public Camera playbackCamera;
	/// <summary>
	/// Copied from the dequeued product's frame in CreateNextProduct; Clear sets it back to zero.
	/// </summary>
	private int frame;	
	private float totalTime;
	public DesignInfo currentDesign;
	/// <summary>
	/// Seconds to wait before polling again when there is nothing to do. CheckForTimeout also
	/// subtracts it from TIMEOUT_DELAY.
	/// </summary>
	private int LOOKUP_DELAY = 5;
	/// <summary>
	/// Seconds between CheckForTimeout runs: 480 seconds is eight minutes of game time per check.
	/// </summary>
	private int TIMEOUT_DELAY = 480;
	/// <summary>
	/// Assigned in Awake; if several instances exist, the last one to wake is the one reachable
	/// here.
	/// </summary>
	public static ProductCreator Instance;
	/// <summary>
	/// First-in-first-out queue of pending requests. CreateNextProduct removes index 0, and
	/// UpdateStoredRequests mirrors whatever remains into PlayerPrefs.
	/// </summary>
	private List<ProductObject> productsToCreate = new List<ProductObject>();
	/// <summary>
	/// Meshes listed by a GetMeshesToImport reply, consumed one at a time by CreateNextProduct in
	/// ImportedMesh mode.
	/// </summary>
	private List<MeshToImport> _meshesToImport = new List<MeshToImport>();
	/// <summary>
	/// Only read by the hourly comparison in CreateNextProduct; it is also refreshed whenever a
	/// work item is taken.
	/// </summary>
	private float lastDebugTime;
	/// <summary>
	/// Time of the most recent CreateNextProduct call; CheckForTimeout measures inactivity from it.
	/// </summary>
	private float lastRequestTime;
	/// <summary>
	/// True while GetSnapshot is capturing, so CheckForTimeout keeps rescheduling itself instead of
	/// restarting the loop mid-capture.
	/// </summary>
	private bool snapshotInProgress;
	/// <summary>
	/// The request being worked on. Its requestID is used for uploads and refresh calls, and Clear
	/// does not reset it.
	/// </summary>
	private ProductObject currentProduct;
	public List<string> meshesGenerated = new List<string>();
	/// <summary>
	/// Receives the GUID given to the voxel material in CreateBabylonSceneData.
	/// </summary>
	public string babylonMaterialId = string.Empty;

	/// <summary>
	/// Id passed to GetTestMeshId in test modes. CreateNextProduct increments it after each
	/// request, and the R key in GetSnapshot decrements it so the same mesh is requested again.
	/// </summary>
	public static int testCount = 40890;	
	/// <summary>
	/// Shared by GetStlFile, ProcessMeshInBlender, SkipCurrentDesign and GetSnapshot. GetStlFile
	/// sets it when a download starts, and CreateNextProduct sets it when an import is dequeued.
	/// </summary>
	private MeshToImport _currentMeshToImport;
	public MeshToImport CurrentMeshToImport
	{
		get { return _currentMeshToImport; }	
	}

	/// <summary>
	/// When true, cover captures are also converted by GeneratePVR and the .pvr bytes are uploaded
	/// with the PNGs.
	/// </summary>
	public static bool generatePVR = false;

	// Use this for initialization
	private void Awake()
	{
		// Set in Awake so other components can reach this instance before any Start runs.
		Instance = this;
	}

	/// <summary>
	/// Test flags: meshTester routes loaded designs to CreateSTLData, and meshRendering routes them
	/// to GetSnapshot. Both make CreateNextProduct request test mesh ids instead of queued designs.
	/// </summary>
	public static bool meshTester = false;
	public static bool meshRendering = false;
		
	/// <summary>
	/// When set with meshRendering, GetSnapshot pauses for the G, R or S key before capturing.
	/// </summary>
	public static bool waitForGKey = false;
	/// <summary>
	/// Selects the framing branch in GetSnapshot (1 fits bounds, 3 is voxel). Values below 100 also
	/// add and tune the Blur effect.
	/// </summary>
	public static int meshTypeForTest = 0;
	public static bool saveDefaultMeshData = false;
	/// <summary>
	/// When true, CreateSTLData leaves exported files in the design's export folder instead of
	/// deleting them.
	/// </summary>
	public static bool keepFiles = false;
	public static bool attemptFailures = false;
	
	private void Start()
	{	
		// Nothing runs unless this instance is configured as an image maker.
		if (SocialManager.Instance.isImageMaker)
		{	
			// Test modes force NoProduct, so none of the server-request branches below match and
			// the loop starts through CreateNextProduct.
			if (meshTester || meshRendering)
			{
				SocialManager.Instance.productCreatorType = EnuProductType.NoProduct;			
			}
			
			// Mesh snapshot modes blur the editor shapes camera and draw a white frame showing the
			// 256-pixel capture square. The blur is only added when meshTypeForTest is below 100,
			// and later code that sets blurSpread relies on that component.
			if (meshRendering || SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
			{
				if (meshTypeForTest < 100)
				{
					ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.AddComponent<Blur>();		
					ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.GetComponent<Blur>().blurShader = Shader.Find("Hidden/BlurEffectConeTap");
				}
				
				ReferenceManagerSplash.Instance.designBoundsCamera.clearFlags = CameraClearFlags.Depth;
				VectorLine.SetCamera(ReferenceManagerSplash.Instance.editorShapesCamera);
				List<Vector2> linePoints = new List<Vector2>();
				// The five points outline a 256-pixel centred square 2 pixels outside its edge and
				// close the loop. On a 1920x1080 screen, integer division gives (1920-256)/2 = 832
				// and (1080-256)/2 = 412, so the corners run from (830, 410) to (1090, 670).
				linePoints.Add(new Vector2((Screen.width - 256) / 2 - 2, (Screen.height - 256) / 2 - 2));
				linePoints.Add(new Vector2((Screen.width - 256) / 2 + 256 + 2, (Screen.height - 256) / 2 - 2));
				linePoints.Add(new Vector2((Screen.width - 256) / 2 + 256 + 2, (Screen.height - 256) / 2 + 256 + 2));
				linePoints.Add(new Vector2((Screen.width - 256) / 2 - 2, (Screen.height - 256) / 2 + 256 + 2));
				linePoints.Add(new Vector2((Screen.width - 256) / 2 - 2, (Screen.height - 256) / 2 - 2));
				VectorLine.SetLine(Color.white, linePoints.ToArray());
			}
						
			// Avatar mode uses the SnapshotRequests key and every other mode uses
			// STLExportRequests. This matches the key UpdateStoredRequests writes, so a restart
			// resumes the same queue.
			string sStoredRequests = (SocialManager.Instance.productCreatorType == EnuProductType.Avatar) ? 
				PlayerPrefs.GetString("SnapshotRequests", "") : 				
				PlayerPrefs.GetString("STLExportRequests", "");
				
			// Requests saved before a restart take priority over asking the server for new ones.
			if (sStoredRequests != string.Empty)
			{
				ExtractStoredRequests(sStoredRequests);
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.Avatar)
			{
				SocialManager.Instance.GetDesignsToRender(gameObject);
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.STLFile)
			{
				SocialManager.Instance.GetDesignsToExport(gameObject);
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
			{
				SocialManager.Instance.GetMeshesToImport(gameObject);
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.BabylonScene)
			{
				SocialManager.Instance.GetDesignsToBabylonify(gameObject);
			}
			else
			{
				// GeneratorManager, NoProduct and the Babylon mesh modes have no server list to
				// fetch here, so the loop starts directly.
				CreateNextProduct();
			}			
		}
	}
	
	/// <summary>
	/// Every entry must have at least four '&amp;'-separated parts with a valid integer frame and a
	/// "True"/"False" flag, or indexing or parsing throws. RemoveEmptyEntries drops the empty piece
	/// after a trailing "@@@", so strings written with or without it parse the same.
	/// </summary>
	private void ExtractStoredRequests(string sStoredRequests)
	{		
		// Format = ({ req UID}&{design UID}&frame&iscover@@@)*
		// e.g. 4321&6155368&45&False@@@4321&6155368&1&False@@@4321&6155368&90&False@@@4321&6155368&135&False@@@4321&6155368&180&False@@@4321&6155368&225&False@@@4321&6155368&270&False@@@4321&6155368&315&False@@@		
		
		string[] sSnapshots = sStoredRequests.Split(new string[]{"@@@"}, StringSplitOptions.RemoveEmptyEntries);		
		foreach (string roSnapshot in sSnapshots)
		{
			string[] roParts = roSnapshot.Split(new char[]{'&'});			
			ProductObject product = new ProductObject();
			product.requestID = roParts[0];
			product.designID = roParts[1];
			product.frame = int.Parse(roParts[2]);
			product.isCover = bool.Parse(roParts[3]);
			productsToCreate.Add(product);					
		}
		
		// Starts processing right away; the head of the queue is taken next.
		CreateNextProduct();
	}
	
	/// <summary>
	/// Rewrites the whole remaining queue, not just the removed item. An empty queue stores an
	/// empty string, which Start treats as nothing stored.
	/// </summary>
	private void UpdateStoredRequests()
	{
		string sStoredRequests = string.Empty;
		if (productsToCreate.Count > 0)
		{
			string[] sRequests = new string[productsToCreate.Count];
			
			int index = 0;
			foreach (ProductObject product in productsToCreate)
			{
				// bool.ToString produces "True"/"False", which bool.Parse in ExtractStoredRequests
				// reads back. Joining without a trailing separator is also accepted there.
				sRequests[index] = product.requestID + "&" + product.designID + "&" + product.frame + "&" + product.isCover;
				index++;
			}
		
			sStoredRequests = string.Join("@@@", sRequests);
		}
		
		PlayerPrefs.SetString((SocialManager.Instance.productCreatorType == EnuProductType.Avatar) ? "SnapshotRequests" : "STLExportRequests", sStoredRequests);
		// Save flushes to disk immediately, so a crash mid-design loses at most the item already
		// dequeued.
		PlayerPrefs.Save();		
	}		
	
	/// <summary>
	/// Server reply callback. request_type picks the handler, and "result" holds the number of rows
	/// returned. Casts throw if a key is missing or has another type.
	/// </summary>
	private void HandleReplies(Dictionary<string, object> aData)
	{		
		string requestType = (string)aData["request_type"];
		if (requestType == "GetDesignsToRender" ||
			requestType == "GetDesignsToExport" ||
			requestType == "GetDesignsToBabylonify")
		{		
			// Zero rows means the server has nothing queued, so the loop polls again after
			// LOOKUP_DELAY seconds.
			int rows = (int)aData["result"];
			if (rows != 0)
			{
				Dictionary<string, object>[] rosDesigns = (Dictionary<string, object>[])aData["designs"];			
				foreach (Dictionary<string, object> roDesign in rosDesigns)
				{
					ProductObject productObject = new ProductObject();
					
					// Babylonify replies name their keys id and design_id; render and export
					// replies use RequestUID and DesignUID.
					if (requestType == "GetDesignsToBabylonify")
					{	
						productObject.requestID = (string)roDesign["id"];
						productObject.designID = (string)roDesign["design_id"];
					}
					else
					{
						productObject.requestID = (string)roDesign["RequestUID"];
						productObject.designID = (string)roDesign["DesignUID"];	
					}
					
					// Only render requests carry a frame and a cover flag. The flag arrives as the
					// string "t" for true; other replies get frame 0 and isCover stays false.
					if (requestType == "GetDesignsToRender")
					{
						productObject.frame = int.Parse((string)roDesign["Frame"]);
						productObject.isCover = (string)roDesign["IsCover"] == "t";
					}
					else
					{
						productObject.frame = 0;	
					}					
					productsToCreate.Add(productObject);					
				}		
				// All returned rows are queued first, then one CreateNextProduct call starts
				// working through them.
				CreateNextProduct();					
			}
			else
			{
				// there are no further products to render so try again later
				Invoke("CreateNextProduct", LOOKUP_DELAY);	
			}	
		}		
		else if (requestType == "GetMeshesToImport")
		{		
			int rows = (int)aData["result"];
			if (rows != 0)
			{
				// A download coroutine starts for every mesh at once, so several may run
				// concurrently. Each successful download later calls CreateNextProduct.
				Dictionary<string, object>[] rosImportMeshes = (Dictionary<string, object>[])aData["import_meshes"];			
				foreach (Dictionary<string, object> roImportMesh in rosImportMeshes)
				{
					MeshToImport mti = new MeshToImport();							
					mti.id = int.Parse((string)roImportMesh["id"]);
					mti.filename = (string)roImportMesh["filename"];					
					mti.userId = int.Parse((string)roImportMesh["user_id"]);
					_meshesToImport.Add(mti);					
					string url = SocialManager.Instance.m_sApplicationServerAddress + "/stl/import/" + mti.id + "/" + mti.filename;
					StartCoroutine(GetStlFile(mti, url));
				}					
			}
			else
			{
				// there are no further products to render so try again later
				Invoke("CreateNextProduct", LOOKUP_DELAY);	
			}	
		}
		
		// Delete duplicated mesh
		else if (requestType == "DeleteMeshIfNotUsed")
		{
			// Releases the DeleteMeshes loop, which yields until this flag drops.
			waiting = false;
		}
		else if (requestType == "GetGeneratorData")
		{			
			// For each listed server whose action is restart or deploy, a batch file is picked by
			// server type. Any type other than image, stl or babylon falls through to the MI
			// variant.
			if ((int)aData["result"] != 0)
			{
				Dictionary<string, object>[] rosGeneratorData = (Dictionary<string, object>[])aData["servers"];
				foreach (Dictionary<string, object> roGeneratorData in rosGeneratorData)
				{
					string sGenType = (string)roGeneratorData["type"];
					string sGeneratorStatus = (string)roGeneratorData["status"];
					string sAction = roGeneratorData.ContainsKey("action") ? (string)roGeneratorData["action"] : string.Empty;
					if (sAction == "restart" || sAction == "deploy")
					{											
						string sBatFile;
						if (sAction == "restart")							
						{
							sBatFile = (sGenType == "image") ? "Restart-ME-IC.bat" :
											(sGenType == "stl") ? "Restart-ME-STL.bat" :
											(sGenType == "babylon") ? "Restart-ME-BJS.bat" : "Restart-ME-MI.bat";
						}
						else
						{
							sBatFile = (sGenType == "image") ? "Deploy-ME-IC.bat" :
											(sGenType == "stl") ? "Deploy-ME-STL.bat" :
											(sGenType == "babylon") ? "Deploy-ME-BJS.bat" : "Deploy-ME-MI.bat";
						}
						System.Diagnostics.Process process = new System.Diagnostics.Process();			            			            
				        process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
						process.StartInfo.UseShellExecute = false;
			            // The batch file lives in the folder named by the GeneratorBuilds
			            // environment variable; the quotes keep paths with spaces intact.
			            process.StartInfo.FileName = "\"" + System.Environment.GetEnvironmentVariable("GeneratorBuilds") + System.IO.Path.DirectorySeparatorChar + sBatFile + "\"";				        
						process.StartInfo.WorkingDirectory = System.Environment.GetEnvironmentVariable("GeneratorFolder");
		                UnityEngine.Debug.Log("Start process: " + process.StartInfo.FileName);				        
						process.EnableRaisingEvents = true;
						process.Start();
						// Blocks the main thread for up to 1000*60*10 ms, ten minutes. On timeout,
						// Close only releases the handle and leaves the process running.
						if (!process.WaitForExit(1000 * 60 * 10))
						{
							process.Close();
						}
					}				
				}
			}
			// Re-polls generator status every 60 seconds whether or not any action was found.
			Invoke("CreateNextProduct", 60.0f);						
		}
	}	
	
	/// <summary>
	/// Downloads one mesh file, saves it under the job's import folder, then advances the loop or
	/// skips the mesh on error.
	/// </summary>
	private IEnumerator GetStlFile(MeshToImport _mti, string url)
	{
		WWW www = new WWW(url);
		_currentMeshToImport = _mti;
        // The timer adds Time.deltaTime each frame, so the 120 limit is in seconds of game time.
        float timer = 0;
        while (!www.isDone)
        {
	        if (timer > 120)
	        { 
				break;
	        }
	        else
	        {
	            timer += Time.deltaTime;
	        }
            yield return null;
        }
		if (www.error == null)
		{
			// The folder is PATH_IMPORT plus the mesh id plus a separator, e.g. id 12 gives
			// ".../12/" whatever the file name.
			string path = MakerAssets.PATH_IMPORT + _currentMeshToImport.id + Path.DirectorySeparatorChar;
			// Rejects file names that would resolve outside the job's folder, for example names
			// containing "../".
			if (!IsInsideFolder(path, _currentMeshToImport.filename))
			{
				UnityEngine.Debug.Log("stl file name " + _currentMeshToImport.filename + " does not resolve inside " + path);
				SkipCurrentDesign("GetStlFile", "invalid stl file name " + _currentMeshToImport.filename);
				yield break;
			}
			DirectoryInfo info = new DirectoryInfo(path);
			if (!info.Exists)
			{
				info.Create();
			}
			// A write failure is only printed to the console. The loop still moves on, and
			// ProcessMeshInBlender then skips the mesh if no file was written.
			try
			{			
				FileStream fs = new FileStream(path + _currentMeshToImport.filename, FileMode.Create, FileAccess.Write);
				fs.Write(www.bytes, 0, www.bytes.Length);
				fs.Close();
			}
			catch(Exception ex)
			{
			    Console.WriteLine("Exception caught in process: " + ex.ToString());
			}
			// Pulls the next queued mesh, which ProcessMeshInBlender handles synchronously.
			CreateNextProduct();					
		}
		else
		{
			UnityEngine.Debug.Log("error getting stl at " + www.url + " with error " + www.error);				
			// The request is refreshed as not completed and the loop continues with the next item.
			SkipCurrentDesign("GetStlFile", "failed to download stl file from " + url);	
		}
	}
	
	/// <summary>
	/// Normalises the folder to a full path ending in exactly one separator, resolves the combined
	/// name, and requires the result to start with that prefix, ignoring case. For folder ".../12/"
	/// and name "../13/a.stl", the result ".../13/a.stl" fails. The trailing separator keeps
	/// ".../12" from matching ".../123". A rooted name makes Path.Combine return it unchanged, so
	/// it also fails. Any exception, such as invalid characters, yields false.
	/// </summary>
	private static bool IsInsideFolder(string folder, string fileName)
	{
		try
		{
			string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(Path.Combine(baseFull, fileName));
			return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
		}
		catch (Exception)
		{
			return false;
		}
	}
	
	/// <summary>
	/// GetSnapshot yields until this is false before reading the mesh data it uploads.
	/// </summary>
	public static bool waitingOnAddMesh = false;
	/// <summary>
	/// Set true by DeleteMeshes before each request and cleared by the DeleteMeshIfNotUsed reply.
	/// </summary>
	public static bool waiting = false;
	/// <summary>
	/// Reads a newline-separated id list from streaming assets and asks the server to delete each
	/// mesh if unused. It sends one request at a time and waits for each reply.
	/// </summary>
	private IEnumerator DeleteMeshes()
	{
		int fileIndex = 0;
		string meshes = File.ReadAllText(Application.streamingAssetsPath + "/non-manifold-mesh.txt");
		
		int eol;
		do
		{
			eol = meshes.IndexOf("\n", fileIndex);
			
			// The length eol - fileIndex - 1 drops the character just before each newline, such as
			// the carriage return of a CRLF line.
			string id = meshes.Substring(fileIndex, eol - fileIndex - 1);
			fileIndex = eol+1 ;
			
			waiting = true;
			SocialManager.Instance.DeleteMeshIfNotUsed(id, gameObject);
			while(waiting)
			{
				yield return null;
			}
		}
		while(eol != -1);
	}
	
	public void CreateNextProduct()
	{		
		// Recorded so CheckForTimeout can tell how long the loop has been idle.
		float requestTime = Time.time;
		this.lastRequestTime = requestTime;
		
		if (requestTime - this.lastDebugTime > 60.0f * 60.0f)
		{			
			this.lastDebugTime = requestTime;			
		}
		
		// Generator status is requested on every call in this mode. Execution continues into the
		// branches below, which also arm a timeout check.
		if (SocialManager.Instance.productCreatorType == EnuProductType.GeneratorManager)
		{
			SocialManager.Instance.GetGeneratorData(gameObject);
		}			
		
		// Non-import modes only take new work while no design is in flight.
		if (SocialManager.Instance.productCreatorType != EnuProductType.ImportedMesh && currentDesignID == string.Empty)
		{
			// Test modes fetch meshes by sequential id instead of from the queue. The id is
			// incremented after the request, so the next call asks for the following mesh.
			if (SocialManager.Instance.productCreatorType == EnuProductType.BabylonMesh || meshTester || meshRendering)
			{
				UnityEngine.Debug.Log("Requesting mesh number " + testCount);
				StartCoroutine(SocialManager.Instance.GetTestMeshId(testCount, meshTypeForTest, HandleSocialEvents.Instance.gameObject));
				testCount++;
			}
			else if (productsToCreate.Count > 0)
			{				
				this.lastDebugTime = requestTime; // reset debug time because we are doing something 
				currentProduct = productsToCreate[0];
				productsToCreate.RemoveAt(0);
				// The remaining queue is persisted after each dequeue, except in
				// BabylonMeshFromDesign mode.
				if (SocialManager.Instance.productCreatorType != EnuProductType.BabylonMeshFromDesign)
				{
					UpdateStoredRequests();
				}
				// Replies go to the HandleSocialEvents object, and the design later arrives
				// through LoadDesign.
				StartCoroutine(SocialManager.Instance.PreviewDesign(currentProduct.designID, false, HandleSocialEvents.Instance.gameObject));
				frame = currentProduct.frame;
				// A non-empty id marks the loop busy, so further calls reach SkipCurrentDesign
				// instead of dequeuing a second design.
				this.currentDesignID = currentProduct.designID;	
				// if we fail to create a snapshot, then we timeout and try again
				CancelInvoke("CheckForTimeout");
				// Cancelling first keeps only one pending check however often this runs.
				Invoke("CheckForTimeout", TIMEOUT_DELAY);				
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.BabylonMeshFromDesign)
			{
				UnityEngine.Debug.Log("TODO");
				
				string sStoredRequests = PlayerPrefs.GetString("STLExportRequests", "");
				if (sStoredRequests == string.Empty)
				{
					// nothing is stored yet, so look again later
					Invoke("CreateNextProduct", LOOKUP_DELAY);
				}
				else
				{
					ExtractStoredRequests(sStoredRequests);
				}
			}
			else
			{				
				// With an empty queue, the list request matching the mode is sent. The reply
				// arrives in HandleReplies, which refills the queue and calls back here.
				if (SocialManager.Instance.productCreatorType == EnuProductType.Avatar)
				{
					SocialManager.Instance.GetDesignsToRender(gameObject);	
				}
				else if (SocialManager.Instance.productCreatorType == EnuProductType.STLFile)
				{
					SocialManager.Instance.GetDesignsToExport(gameObject);
				}
				else if (SocialManager.Instance.productCreatorType == EnuProductType.BabylonScene)
				{
					SocialManager.Instance.GetDesignsToBabylonify(gameObject);						
				}					
				// if we fail to contact the server, then we timeout and try again
				CancelInvoke("CheckForTimeout");
				Invoke("CheckForTimeout", TIMEOUT_DELAY);					
			}		
		}
		else if (SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh && _meshesToImport.Count > 0)
		{							
			this.lastDebugTime = requestTime; // reset debug time because we are doing something 		
			_currentMeshToImport = _meshesToImport[0];	
			_meshesToImport.RemoveAt(0);
			// if we fail to create a snapshot, then we timeout and try again
			CancelInvoke("CheckForTimeout");
			Invoke("CheckForTimeout", TIMEOUT_DELAY);
			ProcessMeshInBlender();						 
		}
		else if (SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh && _meshesToImport.Count == 0)
		{				
			SocialManager.Instance.GetMeshesToImport(gameObject);
			// if we fail to contact the server, then we timeout and try again
			CancelInvoke("CheckForTimeout");
			Invoke("CheckForTimeout", TIMEOUT_DELAY);				
		}
		else
		{
			// Reached only in a non-import mode while a design is still in flight, for example
			// when CheckForTimeout restarts the loop. SkipCurrentDesign returns the request,
			// clears the state and calls back here.
			SkipCurrentDesign("CreateNextProduct", "Timeout expired?");	
		}
	}
	
	/// <summary>
	/// Runs the external mesh_import.py script on a downloaded mesh. It reads the result files the
	/// script leaves in a "modified" subfolder, then converts the output or notifies the user of
	/// failure.
	/// </summary>
	public void ProcessMeshInBlender()
	{
		// This path has no trailing separator; IsInsideFolder adds one before comparing.
		string path = MakerAssets.PATH_IMPORT + _currentMeshToImport.id;
		if (!IsInsideFolder(path, _currentMeshToImport.filename))
		{
			UnityEngine.Debug.Log("stl file name " + _currentMeshToImport.filename + " does not resolve inside " + path);
			SkipCurrentDesign("ProcessMeshInBlender", "Invalid .stl file name");
			return;
		}
		// The file must already have been saved by GetStlFile; otherwise the import is skipped.
		FileInfo info = new FileInfo(path + Path.DirectorySeparatorChar + _currentMeshToImport.filename);
		if (!info.Exists)
		{
			UnityEngine.Debug.Log("stl file " + _currentMeshToImport.filename + " does not exist at " + path);
			SkipCurrentDesign("ProcessMeshInBlender", "Missing .stl file");
			return;
		}
		
		// The script writes its output mesh, an optional scaled.txt and an optional failure.txt
		// into this subfolder.
		DirectoryInfo modInfo = new DirectoryInfo(path + Path.DirectorySeparatorChar + "modified" + Path.DirectorySeparatorChar);
		if (!modInfo.Exists)
		{
			modInfo.Create();
		}		
		string _path_import = "\"" + path + "\"";
		
        try
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();

			process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
			process.StartInfo.UseShellExecute = false;
            process.StartInfo.FileName = System.Environment.GetEnvironmentVariable("BlenderExe");
            // Arguments after "--" go to the script: the quoted folder and the file name with any
            // double quotes stripped, so each stays a single argument.
            process.StartInfo.Arguments = @"--background --python mesh_import.py -- " + _path_import + " \"" + _currentMeshToImport.filename.Replace("\"", string.Empty) + "\"";
			process.StartInfo.WorkingDirectory = System.Environment.GetEnvironmentVariable("BlenderScripts");
            UnityEngine.Debug.Log("Start process: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

            process.EnableRaisingEvents = true;
			
            process.Start();

			// Waiting but with some timeout and kill
			if (!process.WaitForExit(1000 * 60 * 60))
			{
				process.Close();
			}
			int exitCode = process.ExitCode;
			UnityEngine.Debug.Log("Process exit code " + exitCode);

        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(e);
        }		
		
		string fullpath = path + Path.DirectorySeparatorChar + "modified" + Path.DirectorySeparatorChar + _currentMeshToImport.filename;
		FileInfo fileInfo = new FileInfo(fullpath);
		// Success means the script produced a same-named file in "modified"; the exit code is not
		// consulted.
		bool blenderSucceeds = fileInfo.Exists;
		
		if (blenderSucceeds)
		{
			UnityEngine.Debug.Log("file exported to : " + fileInfo.FullName);
			FileStream fileStream = fileInfo.OpenRead();
			byte[] serializedData = new byte[fileStream.Length];
			fileStream.Read(serializedData, 0, serializedData.Length);
			fileStream.Close();
			
			// The script creates scaled.txt when it scaled the model down, and the flag is passed
			// on to StlToMesh.
			bool scaledDown = false;
			FileInfo scaleinfo = new FileInfo(path + Path.DirectorySeparatorChar + "modified" + Path.DirectorySeparatorChar + "scaled.txt");
			if (scaleinfo.Exists)
			{
				scaledDown = true;
			}
			
			// The converted bytes are handed over together with the uploading user's id and the
			// import id.
			MakerAssets.Instance.StlToMesh(fileInfo.FullName, ref serializedData, false, new string[]{"imported", "_imported"}, false, false, _currentMeshToImport.userId, _currentMeshToImport.id, scaledDown);
		}
		else
		{
			// failure.txt supplies the user notification: its first line and, if present, its
			// second become message parameters. An empty file makes message[0] throw.
			fileInfo = new FileInfo(path + Path.DirectorySeparatorChar + "modified" + Path.DirectorySeparatorChar + "failure.txt");
			if (fileInfo.Exists)
			{
				string[] message = File.ReadAllLines(path + Path.DirectorySeparatorChar + "modified" + Path.DirectorySeparatorChar + "failure.txt");
				UnityEngine.Debug.Log("blender failed with the failure message : " + string.Join(" ", message));
				SocialManager.Instance.AddNotificationForUser("message", _currentMeshToImport.userId, "NotificationFailedToImport", _currentMeshToImport.filename, string.Empty, string.Empty, message[0], (message.Length > 1) ? message[1] : string.Empty, true);				
			}
			SkipCurrentDesign("CreateSTLData", string.Empty);
		}		
	}
	
	/// <summary>
	/// Restarts the loop only if no capture is running and CreateNextProduct has not run for more
	/// than TIMEOUT_DELAY - LOOKUP_DELAY = 475 seconds. With the last call at t=100 and this check
	/// at t=580, 100+480-5 = 575 &lt; 580, so it restarts. Otherwise it checks again after another
	/// 480 seconds.
	/// </summary>
	private void CheckForTimeout()
	{		
		if (!snapshotInProgress && lastRequestTime + TIMEOUT_DELAY - LOOKUP_DELAY < Time.time)
		{
			// Cancelling stops a pending poll from making a second CreateNextProduct call
			// alongside this one.
			CancelInvoke("CreateNextProduct");	
			Invoke("CreateNextProduct", LOOKUP_DELAY); // wait a bit so that we want something funnky weirdness. eg. repeatedly requesting the same design
		}
		else
		{
			Invoke("CheckForTimeout", TIMEOUT_DELAY);
		}	
	}
	
	/// <summary>
	/// Returns the current work item through the Refresh call for the mode, resets state and moves
	/// on. Import mode passes false; GetSnapshot passes true after a successful import.
	/// </summary>
	public void SkipCurrentDesign(string sFunction, string sMessage)
	{
		if (SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
		{
			SocialManager.Instance.RefreshImportedMeshRequest(_currentMeshToImport.id, false);		
		}
		else if (this.currentDesignID != string.Empty)
		{		
			if (SocialManager.Instance.productCreatorType == EnuProductType.Avatar)
			{
				SocialManager.Instance.RefreshRenderRequest(currentProduct.requestID, this.currentDesignID);
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.STLFile)
			{
				SocialManager.Instance.RefreshExportRequest(currentProduct.requestID, this.currentDesignID);
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.BabylonScene)
			{
				SocialManager.Instance.RefreshBabylonRequest(currentProduct.requestID, this.currentDesignID);
			}
			Clear();
		}
		
		CreateNextProduct();	
	}
	
	/// <summary>
	/// The canvas is cleared first so shapes from the previous design do not mix into this capture
	/// or export. This object is passed as the callback target for the load.
	/// </summary>
	public void LoadDesign(float fTotalTime, DesignInfo design)
	{		
		ShapeManager.Instance.ClearCanvas(true);		
		currentDesign = design;
		totalTime = fTotalTime;		
		ShapeManager.Instance.LoadDesign(currentDesign, gameObject, gameObject, EnuDesignType.Shaper, false, true);
	}	

	public void FinishLoadingDesign()
	{
		StartCoroutine(FinishLoading(this.gameObject));
	}
	
	/// <summary>
	/// Waits for the canvas fill, a completed login and any hero parts, then starts the per-mode
	/// output step. Only GetSnapshot is awaited; the others run on their own coroutine.
	/// </summary>
	public IEnumerator FinishLoading(GameObject canvasParent)
	{
		yield return StartCoroutine(ShapeManager.Instance.FillCanvas(canvasParent));
		
		while (!LoginRegistationManagerNew.Instance.hasLoggedInThisSession)
		{
			yield return null;
		}
		if (currentDesign.designType == EnuDesignType.Hero)
		{
			while (HeroEditor.Instance.ArePartsLoading())
			{
				yield return null;
			}
			// Heroes are pushed to z = -3 in local space before capture.
			HeroEditor.Instance.editorHero.transform.localPosition = new Vector3(HeroEditor.Instance.editorHero.transform.localPosition.x, HeroEditor.Instance.editorHero.transform.localPosition.y, -3.0f);
		}
		
		if ((SocialManager.Instance.productCreatorType == EnuProductType.Avatar) && (currentDesign.designType == EnuDesignType.Avatar))
		{
			// the avatarcreator will have called this automatically
			if (playbackCamera.transform.position.sqrMagnitude < 1.0f)
			{
				playbackCamera.GetComponent<CameraOrbit>().ResetView();
			}			
		}
		
		if (SocialManager.Instance.productCreatorType == EnuProductType.Avatar || meshRendering || SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
		{
			yield return StartCoroutine(GetSnapshot());
		}
		else if (SocialManager.Instance.productCreatorType == EnuProductType.STLFile || meshTester)
		{			
			StartCoroutine(CreateSTLData());
		}		
		else if (SocialManager.Instance.productCreatorType == EnuProductType.BabylonMesh || SocialManager.Instance.productCreatorType == EnuProductType.BabylonMeshFromDesign)
		{
			StartCoroutine(CreateBabylonMeshData());
		}
		else if (SocialManager.Instance.productCreatorType == EnuProductType.BabylonScene)
		{
			StartCoroutine(CreateBabylonSceneData());
		}		
	}
	
	/// <summary>
	/// Converts one PNG with PVRTexToolCLI from the GeneratorBuilds folder into 4-bit PVRTC RGB,
	/// flipped vertically. The cover code reads the .pvr written next to the input. After one
	/// yielded frame it blocks the main thread for up to an hour.
	/// </summary>
	private IEnumerator GeneratePVR(string path)
	{
		System.Diagnostics.Process myProcess = new System.Diagnostics.Process();            
		myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
		myProcess.StartInfo.UseShellExecute = false;
        myProcess.StartInfo.FileName = "\"" + System.Environment.GetEnvironmentVariable("GeneratorBuilds") + System.IO.Path.DirectorySeparatorChar+ "PVRTexToolCLI.exe" + "\"";
		myProcess.StartInfo.Arguments = "-i \"" + path + "\" -f PVRTC1_4_RGB -flip y";
		myProcess.StartInfo.WorkingDirectory = System.Environment.GetEnvironmentVariable("GeneratorFolder");
		UnityEngine.Debug.Log("Start process: " + myProcess.StartInfo.FileName);				        
        
		myProcess.EnableRaisingEvents = true;
		myProcess.Start();
		yield return null;
		// Waiting but with some timeout and kill
		if (!myProcess.WaitForExit(1000 * 60 * 60))
		{
			myProcess.Close();					
		}		
		int ExitCode = myProcess.ExitCode;
	}	
	
	/// <summary>
	/// Frames the design, captures a centred square from the screen, and uploads or saves the
	/// result according to the mode. It always finishes with Clear and CreateNextProduct.
	/// </summary>
	private IEnumerator GetSnapshot()
	{				
		// Two frames pass so the freshly loaded scene has rendered before cameras are changed.
		yield return null;
		yield return null;

		// Heroes use a 256-pixel square and everything else 512; mesh modes override this to 256
		// below.
		int snapshotWidth = (currentDesign.designType == EnuDesignType.Hero) ? 256 : 512;
		int snapshotHeight = snapshotWidth;

		snapshotInProgress = true;
		float homeCameraFOV = 0.0f;
		GameObject shadowFrameObj = null;
		GameObject outlineFrameObj = null;
		float shapeScale = 20.0f;
		
		// Default camera state for captures; the mesh and hero branches below switch parts of it
		// off.
		ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = true;
		ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags = CameraClearFlags.Depth;
		ReferenceManagerEditor.Instance.platformBaseRenderer.enabled = true;
		ReferenceManagerStart.Instance.homePageCamera.enabled = true;
		ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.normalBottomRight;
		
		// Mesh captures use a full-screen playback camera, hide the backdrop cameras and platform,
		// and use a solid orange background (220, 140, 59). The camera is then orbited 30 degrees
		// from its reset view.
		if (meshRendering || SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
		{
			DataModelMesh meshData = MeshManager.Instance.GetMeshData(currentDesign.globalUID);
			
			snapshotWidth = 256;
			snapshotHeight = snapshotWidth;
			playbackCamera.rect = new Rect(0, 0, 1, 1);
			playbackCamera.GetComponent<UIViewport>().enabled = false;
			ReferenceManagerEditor.Instance.platformBaseRenderer.enabled = false;
			ReferenceManagerStart.Instance.homePageCamera.enabled = false;
			ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = false;
			ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags = CameraClearFlags.SolidColor;			
			ReferenceManagerSplash.Instance.editorShapesCamera.backgroundColor = new Color(220.0f/255.0f,140.0f/255.0f,59.0f/255.0f,1.0f); 
			
			playbackCamera.GetComponent<CameraOrbit>().ResetView();
			playbackCamera.GetComponent<CameraOrbit>().DoOrbit(new Vector2(30, 0));			
			
			// Fits the view to the mesh. The eight corners of the local bounds, with extents
			// scaled about the centre, are moved to world space and their box's largest side is
			// taken. For example, side 2 with Screen.height 1024 and snapshot 256 gives
			// 0.7*2*1024/256 = 5.6. At distance 10 that makes the FOV 2*atan(0.28) ≈ 31.3 degrees.
			if (meshTypeForTest == 1 || SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
			{
				Plane cuttingPlane = new Plane(playbackCamera.transform.forward, Vector3.zero);				
				ViewShape viewShape = ShapeManager.Instance.shapes[0].GetComponent<ViewShape>();
				Bounds b = viewShape.meshForDisplay.bounds;
				// Imported meshes are framed at scale 1; test meshes use their stored initial
				// scale.
				float scale = (SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh) ? 1.0f : meshData.initialScale;
				
				Vector3 cornerPPP = viewShape.transform.localToWorldMatrix.MultiplyPoint(b.center + scale * new Vector3( b.extents.x,  b.extents.y,  b.extents.z));
				Vector3 cornerMPP = viewShape.transform.localToWorldMatrix.MultiplyPoint(b.center + scale * new Vector3(-b.extents.x,  b.extents.y,  b.extents.z));
				Vector3 cornerPMP = viewShape.transform.localToWorldMatrix.MultiplyPoint(b.center + scale * new Vector3( b.extents.x, -b.extents.y,  b.extents.z));
				Vector3 cornerMMP = viewShape.transform.localToWorldMatrix.MultiplyPoint(b.center + scale * new Vector3(-b.extents.x, -b.extents.y,  b.extents.z));
				
				Vector3 cornerPPM = viewShape.transform.localToWorldMatrix.MultiplyPoint(b.center + scale * new Vector3( b.extents.x,  b.extents.y, -b.extents.z));
				Vector3 cornerMPM = viewShape.transform.localToWorldMatrix.MultiplyPoint(b.center + scale * new Vector3(-b.extents.x,  b.extents.y, -b.extents.z));
				Vector3 cornerPMM = viewShape.transform.localToWorldMatrix.MultiplyPoint(b.center + scale * new Vector3( b.extents.x, -b.extents.y, -b.extents.z));
				Vector3 cornerMMM = viewShape.transform.localToWorldMatrix.MultiplyPoint(b.center + scale * new Vector3(-b.extents.x, -b.extents.y, -b.extents.z));

				Vector3 max = Vector3.Max(Vector3.Max(Vector3.Max(cornerPPP, cornerMPP), Vector3.Max(cornerPMM, cornerMMM)), Vector3.Max(Vector3.Max(cornerPMP, cornerMMP), Vector3.Max(cornerPPM, cornerMPM)));
				Vector3 min = Vector3.Min(Vector3.Min(Vector3.Min(cornerPPP, cornerMPP), Vector3.Min(cornerPMM, cornerMMM)), Vector3.Min(Vector3.Min(cornerPMP, cornerMMP), Vector3.Min(cornerPPM, cornerMPM)));

				Vector3 diff = new Vector3(max.x - min.x, max.y - min.y, max.z - min.z);
				float maxSize= Mathf.Max(Mathf.Max(diff.x, diff.y), diff.z);
				maxSize = 0.7f * maxSize * Screen.height / snapshotHeight;
				
				float dist = playbackCamera.transform.position.magnitude;
				currentDesign.cameraFOV = 2.0f * Mathf.Atan(maxSize * 0.5f / dist) * Mathf.Rad2Deg;
				UnityEngine.Debug.Log("Setting cameraFOV to " + currentDesign.cameraFOV);
			}
			else if (meshTypeForTest == 3)
			{
				ReferenceManagerEditor.Instance.directionalLighting.transform.GetChild(0).GetComponent<Light>().intensity = 1.5f;
				Vector3 size = Singleton<World>.Instance.SetDimensionsFromData();
				int x = Singleton<World>.Instance.modifyTerrain.voxelObject.XSize;
				int y = Singleton<World>.Instance.modifyTerrain.voxelObject.YSize;
				int z = Singleton<World>.Instance.modifyTerrain.voxelObject.ZSize;
				int sx = (int)(size.x / Singleton<World>.Instance.modifyTerrain.voxelObject.VoxelSize);
				int sy = (int)(size.y / Singleton<World>.Instance.modifyTerrain.voxelObject.VoxelSize);
				int sz = (int)(size.z / Singleton<World>.Instance.modifyTerrain.voxelObject.VoxelSize);
			

				UnityEngine.Debug.Log("Model size is " + sx + "," + sy + "," + sz);
				float maxSize= Mathf.Max(Mathf.Max(size.x, size.y), size.z);
				maxSize = 0.7f * maxSize * Screen.height / snapshotHeight;
				
				float dist = playbackCamera.transform.position.magnitude;
				currentDesign.cameraFOV = 2.0f * Mathf.Atan(maxSize * 0.5f / dist) * Mathf.Rad2Deg;
				UnityEngine.Debug.Log("Setting cameraFOV to " + currentDesign.cameraFOV);				
				// just copied from iphone code ...
				PicaVoxel.Frame frame = Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame();
				// Outline and shadow copies of every chunk mesh are built at 1.08 scale. The
				// shadow is shifted a further 0.05*sx in x and 0.1*sz in z. Originals, shadows and
				// outlines are put on the ManipulationControls, Shapes and Water layers; both
				// copies are destroyed at the end.
				shadowFrameObj = NGUITools.AddChild(frame.transform.parent.gameObject);
				outlineFrameObj = NGUITools.AddChild(frame.transform.parent.gameObject);
				
				shadowFrameObj.transform.localScale = Vector3.one * 1.08f;
				shadowFrameObj.transform.localPosition = frame.transform.localPosition - new Vector3(0.04f * x + 0.04f, 0.04f * y + 0.04f, 0.08f * (z - sz / 2)) + new Vector3(0.05f * sx, 0, 0.1f * sz);
				outlineFrameObj.transform.localScale = Vector3.one * 1.08f;
				outlineFrameObj.transform.localPosition = frame.transform.localPosition - new Vector3(0.04f * x + 0.04f, 0.04f * y + 0.04f, 0.08f * (z - sz / 2));
				
				if (frame.transform.childCount > 0)
				{					
					Transform holder = frame.transform.GetChild(0);
					for (int i = 0; i < holder.childCount; i++)
					{
						Transform t = holder.GetChild(i);
						GameObject shadowChild = NGUITools.AddChild(shadowFrameObj);
						GameObject outlineChild = NGUITools.AddChild(outlineFrameObj);
						shadowChild.AddComponent<MeshFilter>();
						outlineChild.AddComponent<MeshFilter>();
						shadowChild.transform.localPosition = t.localPosition;
						outlineChild.transform.localPosition = t.localPosition;
						shadowChild.GetComponent<MeshFilter>().mesh = t.GetComponent<MeshFilter>().mesh;
						outlineChild.GetComponent<MeshFilter>().mesh = t.GetComponent<MeshFilter>().mesh;
						shadowChild.AddComponent<MeshRenderer>();
						outlineChild.AddComponent<MeshRenderer>();
						shadowChild.GetComponent<MeshRenderer>().material = ShapeCapture.Instance.materialMeshShadow;
						outlineChild.GetComponent<MeshRenderer>().material = ShapeCapture.Instance.materialMeshOutline;
						t.gameObject.layer = LayerMask.NameToLayer("ManipulationControls");
						shadowChild.layer = LayerMask.NameToLayer("Shapes");
						outlineChild.layer = LayerMask.NameToLayer("Water");
					}
				}
			}
			else
			{
				// Any other test mesh type narrows the stored FOV to 30 percent.
				currentDesign.cameraFOV *= 0.3f;
			}			
		}
		else if (currentDesign.designType == EnuDesignType.Hero)
		{			
			currentDesign.cameraFOV = DesignInfo.heroPictureCameraFOV; 
			ReferenceManagerSplash.Instance.editorShapesCamera.transform.localPosition = DesignInfo.heroPictureCameraPosition;
			ReferenceManagerSplash.Instance.editorShapesCamera.transform.localEulerAngles = DesignInfo.heroPictureCameraRotation;
			ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = DesignInfo.heroPictureCameraFOV;
			ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = false;
			ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags = CameraClearFlags.SolidColor;			
			ReferenceManagerSplash.Instance.editorShapesCamera.backgroundColor = new Color(0, 0, 0, 0); 			
			ReferenceManagerEditor.Instance.platformBaseRenderer.enabled = false;
			ReferenceManagerStart.Instance.homePageCamera.enabled = false;		
		}

		// The backdrop camera's FOV is saved here and restored after capture.
		homeCameraFOV = ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView;		
		// The capture is only snapshotHeight pixels of the full screen. The vertical FOV is
		// widened so the design's FOV spans three quarters of the crop. For cameraFOV 60,
		// Screen.height 768 and snapshot 512: 768*tan(30)/384 ≈ 1.155, so the FOV is 2*atan(1.155)
		// ≈ 98.2 degrees.
		float snapshotFOV = Mathf.Rad2Deg * 2.0f * Mathf.Atan(Screen.height * Mathf.Tan(Mathf.Deg2Rad * currentDesign.cameraFOV * 0.5f) / (0.75f * snapshotHeight));
		float snapshotFOVbg = Mathf.Rad2Deg * 2.0f * Mathf.Atan(Screen.height * Mathf.Tan(Mathf.Deg2Rad * ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView * 0.5f) / (0.75f * snapshotHeight));		
		playbackCamera.fieldOfView = snapshotFOV;
		ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView = snapshotFOVbg;
		// Relies on the Blur component that Start adds when meshTypeForTest is below 100.
		if (meshTypeForTest == 1)
		{
			ViewShape viewShape = ShapeManager.Instance.shapes[2].GetComponent<ViewShape>();
			viewShape.meshForDisplay.RecalculateBounds();
			

			ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.GetComponent<Blur>().blurSpread = 0.6f;
		}		
		
		bool skipUpload = false;
		

		// Interactive review: each frame waits for G (capture), R (capture and request the same id
		// again) or S (capture without upload). Up and Down rescale every shape and its position:
		// above scale 2 by steps of 2, so 10 becomes 12 with factor 1.2; at or below 2 by 1.2 or
		// 0.8, so 1.5 becomes 1.8.
		if (meshRendering && waitForGKey)
		{
			if (meshTypeForTest == 3)
			{
				Singleton<World>.Instance.modifyTerrain.ClearSelection();	        	
			}

			DataModelMesh dm = MeshManager.Instance.GetMeshData(currentDesign.globalUID);
			shapeScale = dm.initialScale;
			
			ReferenceManagerSplash.Instance.editorShapesCamera.backgroundColor = new Color(220.0f/255.0f,140.0f/255.0f,59.0f/255.0f,1.0f);
			// The editor camera's first child, if it has a renderer, shows the mesh's existing
			// large picture for comparison.
			MeshRenderer previewTextureMesh = ReferenceManagerSplash.Instance.editorShapesCamera.transform.GetChild(0).GetComponent<MeshRenderer>();
			if (previewTextureMesh)
			{
				previewTextureMesh.gameObject.SetActive(true);
				yield return StartCoroutine(SocialManager.Instance.LoadMeshTextureWWW(dm.largePictureUrl, currentDesign.globalUID, null, false));
				previewTextureMesh.material.mainTexture = dm.largeTexture;	
			}
			
			while (!Input.GetKeyDown(KeyCode.G) && !Input.GetKeyDown(KeyCode.R) && !Input.GetKeyDown(KeyCode.S))
			{
				if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow))
				{
					float scale = 1.0f;
					if (shapeScale > 2.0f)
					{
						float delta = Input.GetKeyDown(KeyCode.UpArrow) ? 2 : -2;						
						scale = (shapeScale + delta) / shapeScale;
						shapeScale += delta;
					}
					else
					{
						scale = Input.GetKeyDown(KeyCode.UpArrow) ? 1.2f : 0.8f;
						shapeScale *= scale;	
					}
					
					UnityEngine.Debug.Log("Scaling by " + scale + " current scale " + shapeScale);
					foreach (GameObject shape in ShapeManager.Instance.shapes)
					{
						shape.transform.position *= scale;
						shape.transform.localScale *= scale;
					}													
				}
				yield return null;
			}
			
			if (Input.GetKeyDown(KeyCode.S))
			{
				skipUpload = true;				
			}
			else if (Input.GetKeyDown(KeyCode.R))
			{
				testCount--;	
			}
		}
		
		ReferenceManagerSplash.Instance.editorShapesCamera.backgroundColor = new Color(0, 0, 0, 0);
		yield return null;		
		// Centres the crop, e.g. a 1920x1080 screen and a 512 square give offsets (704, 284).
		int offsetX = (int)(((float)Screen.width - (float)snapshotWidth) * 0.5f);
		int offsetY = (int)(((float)Screen.height - (float)snapshotHeight) * 0.5f);
		yield return StartCoroutine(GetSnapShot.Instance.TakeScreenshotSection(offsetX, offsetY, snapshotWidth, snapshotHeight, currentDesign.designType == EnuDesignType.Hero, 0.0f));
		Texture2D snapshotTexture = GetSnapShot.Instance.snapShotTexture;
		
		byte[] bytes = snapshotTexture.EncodeToPNG();
		
		// if is Mesh Tester, do not save thumbs, but send lrg.		
		if (!skipUpload && (meshRendering || SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh))
		{
			if (meshTypeForTest < 100)
			{
				ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.GetComponent<Blur>().blurSpread = 0.15f;
			}
			playbackCamera.rect = new Rect(0.375f, 0.375f, 0.25f, 0.25f);
			yield return null;

			snapshotWidth = 64;
			snapshotHeight = snapshotWidth;

			offsetX = (int)(((float)Screen.width - (float)snapshotWidth) * 0.5f);
			offsetY = (int)(((float)Screen.height - (float)snapshotHeight) * 0.5f);
			yield return StartCoroutine(GetSnapShot.Instance.TakeScreenshotSection(offsetX, offsetY, snapshotWidth, snapshotHeight, false, 0.0f));
			snapshotTexture = GetSnapShot.Instance.snapShotTexture;
			byte[] bytesThumbnail = snapshotTexture.EncodeToPNG();
			
			System.IO.File.WriteAllBytes(MakerAssets.PATH_MESHES + currentDesign.globalUID + ".png", bytesThumbnail);
			System.IO.File.WriteAllBytes(MakerAssets.PATH_MESHES + currentDesign.globalUID + "_lrg.png", bytes);				

			// Waits until the mesh is registered so its data model is available.
			while(waitingOnAddMesh)
			{
				yield return null;	
			}
			DataModelMesh dm = MeshManager.Instance.GetMeshData(currentDesign.globalUID);
			if (shapeScale == dm.initialScale)
			{
				yield return StartCoroutine(SocialManager.Instance.EditMeshIcons(currentDesign.globalUID, bytesThumbnail, bytes, null, HandleSocialEvents.Instance.gameObject));
			}
			else
			{
				dm.initialScale = shapeScale;
				yield return StartCoroutine(SocialManager.Instance.EditMeshIcons(currentDesign.globalUID, bytesThumbnail, bytes, dm.DoSerializeBase(), HandleSocialEvents.Instance.gameObject));
			}
			// A successful import is marked completed with true; SkipCurrentDesign marks failures
			// with false.
			if (SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
			{
				SocialManager.Instance.RefreshImportedMeshRequest(_currentMeshToImport.id, true);		
			}
		}
		else if (currentProduct.isCover)
		{
			snapshotWidth = currentDesign.designType == EnuDesignType.Hero ? 64 : 256;
			snapshotHeight = snapshotWidth;
			offsetX = (int)(((float)Screen.width - (float)snapshotWidth) * 0.5f);
			offsetY = (int)(((float)Screen.height - (float)snapshotHeight) * 0.5f);
			snapshotFOV = Mathf.Rad2Deg * 2.0f * Mathf.Atan(Screen.height * Mathf.Tan(Mathf.Deg2Rad * currentDesign.cameraFOV * 0.5f) / (0.75f * snapshotHeight));
			snapshotFOVbg = Mathf.Rad2Deg * 2.0f * Mathf.Atan(Screen.height * Mathf.Tan(Mathf.Deg2Rad * ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView * 0.5f) / (0.75f * snapshotHeight));
			ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = snapshotFOV;
			ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView = snapshotFOVbg;
		
			yield return StartCoroutine(GetSnapShot.Instance.TakeScreenshotSection(offsetX, offsetY, snapshotWidth, snapshotHeight, currentDesign.designType == EnuDesignType.Hero, 0.0f));
			byte[] bytesThumbnail = GetSnapShot.Instance.snapShotTexture.EncodeToPNG();
			System.IO.File.WriteAllBytes(MakerAssets.PATH_EXPORT + currentDesign.globalUID + ".png", bytes);
			System.IO.File.WriteAllBytes(MakerAssets.PATH_EXPORT + currentDesign.globalUID + "thumb.png", bytesThumbnail);					
			byte[] pvrTexture = null; 
			byte[] pvrThumbnail = null;
			if (generatePVR)
			{
				yield return StartCoroutine(GeneratePVR(MakerAssets.PATH_EXPORT + currentDesign.globalUID + ".png"));
				yield return StartCoroutine(GeneratePVR(MakerAssets.PATH_EXPORT + currentDesign.globalUID + "thumb.png"));
				pvrTexture = System.IO.File.ReadAllBytes(MakerAssets.PATH_EXPORT + currentDesign.globalUID + ".pvr") ;
				pvrThumbnail = System.IO.File.ReadAllBytes(MakerAssets.PATH_EXPORT + currentDesign.globalUID + "thumb.pvr") ; 
			}
			
			SocialManager.Instance.SetDesignCover(currentProduct.requestID, currentDesignID, bytes, bytesThumbnail, pvrTexture, pvrThumbnail);
		}
		
		
		// Restores the saved backdrop FOV, releases per-design state and the temporary texture and
		// voxel helpers, then allows timeouts again before moving on.
		ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView = homeCameraFOV;	
		Clear();	
		
		Destroy(snapshotTexture);
		if (outlineFrameObj)
		{
			Destroy(outlineFrameObj);
		}
		if (shadowFrameObj)
		{
			Destroy(shadowFrameObj);
		}
		
		snapshotInProgress = false;
		
		CreateNextProduct();
	}	
	
	/// <summary>
	/// Exports the loaded design through EventManager.SaveToDisk and uploads the file unless
	/// meshTester is set. It then cleans the export folder and advances or skips.
	/// </summary>
	private IEnumerator CreateSTLData()
	{				
		yield return null;

		// need to wait for loading to complete before huge delay when player's inventory is loading
		if (currentDesign.designType == EnuDesignType.Avatar)
		{	
			while(Controller.Instance.loading)
			{
				yield return null;
			}			
		}
		
		bool success = true;
		string message = string.Empty;
		
		// Gears designs are laid out in final positions and all CSG work must finish before
		// export. Their zip folder is created or emptied so stale parts are not packed.
		if (currentDesign.designType == EnuDesignType.Gears)
		{				
			GearsManager.Instance.LayoutDesignPartsForExport(); // set the transform of all the parts to be at the correct final position including rotation 
			// and wait for it to complete
			while(GearsManager.Instance.positioningParts)
			{
				yield return null;
			}
			while(ShapeManager.Instance.ProcessingCSGs())
			{
				yield return null;
			}
			
			// prepare directory to store each zipped part
			DirectoryInfo zipDirInfo = new DirectoryInfo(MakerAssets.PATH_EXPORT + currentProduct.designID + Path.DirectorySeparatorChar + "zip");
			if (!zipDirInfo.Exists)
			{
				zipDirInfo.Create();
			}
			else
			{
				foreach (FileInfo fileInfo in zipDirInfo.GetFiles())
				{
					fileInfo.Delete();
				}
			}
		}
		
		// An empty returned path means no file was produced, which fails below.
		string path = EventManager.SaveToDisk(this.currentDesign.globalUID, currentProduct.requestID, currentDesign.designType, 0);
		// Gears output is packed by zip_dir.bat from the BlenderScripts folder into design.zip,
		// which replaces path so the same upload code sends it.
		if (currentDesign.designType == EnuDesignType.Gears)
		{
			string folder = path + Path.DirectorySeparatorChar + "zip";
			string file = path + Path.DirectorySeparatorChar + "design.zip";
			
			Process process = new Process();			            			            
			process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
			process.StartInfo.UseShellExecute = false;
            process.StartInfo.FileName = "\"" + System.Environment.GetEnvironmentVariable("BlenderScripts") + @"\zip_dir.bat" + "\"";				        
			process.StartInfo.Arguments = "\"" + folder + "\" \"" + file + "\"";
			process.StartInfo.WorkingDirectory = System.Environment.GetEnvironmentVariable("BlenderScripts");
		    UnityEngine.Debug.Log("Start process: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);				        
			process.EnableRaisingEvents = true;
			process.Start();
			// Process.WaitForExit()  : Blocks the thread until all asynchronous event handling operations, 
			//  if shared, for standard output and error terminate or until the time-out occurs when these 
			// streams are redirected. 
			// Do not call this method while waiting on another Process.WaitFor method on the same object. 
			// All currently associated event handling for the OutputDataReceived and ErrorDataReceived 
			// events must have completed before this method returns
			if (!process.WaitForExit(1000 * 60 * 60))
			{
				process.Close();
			}
			int exitCode = process.ExitCode;
			
			path = file;		// so that it uploads via the usual method
		}
		
		if (!meshTester)
		{
			if (path != string.Empty)
			{							
				FileInfo fileInfo = new FileInfo(path);
				// A missing or zero-length file fails the export with a message naming the path.
				if (fileInfo.Exists && fileInfo.Length > 0)
				{
					FileStream fileStream = fileInfo.OpenRead();
					byte[] serializedData = new byte[fileInfo.Length];
					fileStream.Read(serializedData, 0, serializedData.Length);
					fileStream.Close();
					
					// The upload is yielded on before cleanup, and the Gears flag tells the server
					// the data is a zip.
					yield return SocialManager.Instance.SendExportedDesign(currentProduct.requestID, serializedData, currentDesign.designType == EnuDesignType.Gears, null);
					message = string.Empty;
				}
				else
				{
					message = "STL file " + path + " does not exist or is empty.";
					success = false;
				}
			}	
			else
			{
				message = "STL file was not created.";
				success = false;
			}	
		}
		// Deletes only files directly in the design's export folder; subfolders such as zip are
		// not entered.
		DirectoryInfo dirInfo = new DirectoryInfo(MakerAssets.PATH_EXPORT + currentProduct.designID);
		if (!keepFiles && (dirInfo.Exists))
		{
			foreach (FileInfo fileInfo in dirInfo.GetFiles())
			{
				fileInfo.Delete();
			}
		}
		if (success)
		{
			Clear();
			CreateNextProduct();
		}
		else
		{
			SkipCurrentDesign("CreateSTLData", message);
		}
	}	

	/// <summary>
	/// Converts the first visible shape's mesh to a Babylon file in a folder named by the first two
	/// characters of its mesh UID. For example, "ab12…" goes to PATH_EXPORT + "ab". A UID shorter
	/// than two characters or no visible shape throws.
	/// </summary>
	private IEnumerator CreateBabylonMeshData()
	{				
		yield return null;
		yield return null;
		
		string meshUID = ShapeManager.Instance.shapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.meshUID;
		string pathExport = MakerAssets.PATH_EXPORT + meshUID.Substring(0, 2);
		DirectoryInfo subDirInfo = new DirectoryInfo(pathExport);
		if (!subDirInfo.Exists)
		{
			subDirInfo.Create();
		}
		
		Unity3D2Babylon.SceneBuilder sceneBuilder = new Unity3D2Babylon.SceneBuilder(pathExport, meshUID, new Unity3D2Babylon.ExportationOptions());
		
		List<MeshFilter> mfl = new List<MeshFilter>();
		foreach (GameObject gameobject in ShapeManager.Instance.shapes)
		{
			ViewShape viewShape = gameobject.GetComponent<ViewShape>();
			if (viewShape.GetComponent<Renderer>().enabled)
			{
				mfl.Add(gameobject.GetComponent<MeshFilter>());
			}
		}
		float progress = 0;
		// Although every visible shape is collected, only mfl[0] is converted.
		sceneBuilder.ConvertUnityMeshToBabylon(mfl[0].sharedMesh, mfl[0].transform, mfl[0].gameObject, progress);
		sceneBuilder.WriteToBabylonFile();
		bool success = true;
		if (success)
		{
			Clear();
			CreateNextProduct();
		}
		else
		{
			SkipCurrentDesign("CreateBabylonMeshData", string.Empty);
		}
	}		
	
	/// <summary>
	/// Builds a Babylon scene named by the design UID in PATH_EXPORT from meshes gathered by design
	/// type, then uploads it through SendBabylonDesign.
	/// </summary>
	private IEnumerator CreateBabylonSceneData()
	{
		yield return null;
		Unity3D2Babylon.SceneBuilder sceneBuilder = new Unity3D2Babylon.SceneBuilder(MakerAssets.PATH_EXPORT, currentDesign.globalUID, new Unity3D2Babylon.ExportationOptions());

		List<MeshFilter> mfl = new List<MeshFilter>();
		if (currentDesign.designType == EnuDesignType.Avatar)
		{	
			// Avatars are baked from the skinned mesh under the Animator that contains "Global"
			// into a static mesh. It is placed on a temporary object at a fixed position, flipped
			// 180 degrees about X.
			while(Controller.Instance.loading)
			{
				yield return null;
			}
			// get skinnedMeshRenderer
			Animator anim = UnityEngine.GameObject.Find("Global").FirstAncestorOfType<Animator>();
			SkinnedMeshRenderer sk = anim.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
			Mesh baked = new Mesh();
			sk.BakeMesh(baked);

			// Fake Unity game object
			GameObject gameObject = new GameObject();
			gameObject.transform.position = new Vector3(1.67f,1.56f,0);
			gameObject.AddComponent<MeshFilter>();
			gameObject.GetComponent<MeshFilter>().mesh = baked;
			gameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			gameObject.transform.localRotation = Quaternion.AngleAxis(180.0f, Vector3.right);
			mfl.Add(gameObject.GetComponent<MeshFilter>());
			// Object.Destroy takes effect at the end of the frame, and the conversion loop below
			// runs in this same frame, so the temporary filter is still usable.
			UnityEngine.Object.Destroy(gameObject);
		}
		else if(currentDesign.designType == EnuDesignType.Voxel)
		{
			// Voxel designs collect every MeshFilter under "Chunks", including on the parent
			// itself.
			GameObject chunkParent = GameObject.Find("Chunks");
			if (chunkParent != null)
	        {
				Transform[] tList = chunkParent.GetComponentsInChildren<Transform>();
				foreach (Transform t in tList)
				{
					if (t.GetComponent<MeshFilter>())
					{
						mfl.Add(t.GetComponent<MeshFilter>());
					}
				}
	        }

			string albedoFilename = currentDesign.globalUID + "_a.png";
			string reflectivityFilename = currentDesign.globalUID + "_r.png";

			string albedoFullPath = MakerAssets.PATH_EXPORT + Path.DirectorySeparatorChar + albedoFilename;
	        string reflectivityFullPath = MakerAssets.PATH_EXPORT + Path.DirectorySeparatorChar + reflectivityFilename;
			
			FileInfo albedoFile = new FileInfo(albedoFullPath);
			FileStream writer = albedoFile.OpenWrite();
					
			byte[] imageData = Singleton<World>.Instance.coloursTexture.EncodeToPNG();
			// OpenWrite does not truncate an existing file, so the length is reset first to avoid
			// leftover bytes from an older, larger PNG.
			writer.SetLength(0);
            writer.Flush();
            writer.Write(imageData, 0, imageData.Length);
            writer.Close();	
			
			FileInfo reflectivityFile = new FileInfo(reflectivityFullPath);
			FileStream writer2 = reflectivityFile.OpenWrite();
					
			byte[] reflectivityData = Singleton<World>.Instance.propertiesTexture.EncodeToPNG();
			writer2.SetLength(0);
            writer2.Flush();
            writer2.Write(reflectivityData, 0, reflectivityData.Length);
            writer2.Close();
			
			yield return null;
			yield return null;
			
			// The PBR material names its textures by file name only; SendBabylonDesign uploads the
			// PNG files separately.
			BabylonExport.Entities.BabylonTexture albedoTexBabylon = new BabylonExport.Entities.BabylonTexture();
			albedoTexBabylon.name = albedoFilename;
			BabylonExport.Entities.BabylonTexture reflectivityTexBabylon = new BabylonExport.Entities.BabylonTexture();
			reflectivityTexBabylon.name = reflectivityFilename;
			
			BabylonExport.Entities.BabylonPBRMaterial voxelMaterial = new BabylonExport.Entities.BabylonPBRMaterial();
			voxelMaterial.name = "blocker";
			voxelMaterial.id = System.Guid.NewGuid().ToString();
			// The fresh GUID is kept in babylonMaterialId.
			babylonMaterialId = voxelMaterial.id;
			voxelMaterial.useEmissiveAsIllumination = true;
			voxelMaterial.useSpecularOverAlpha = true;
			voxelMaterial.useRadianceOverAlpha = true;
			voxelMaterial.environmentIntensity = RenderSettings.ambientIntensity;
			voxelMaterial.albedoTexture = albedoTexBabylon;
			voxelMaterial.reflectivityTexture = reflectivityTexBabylon;
			sceneBuilder.AddMaterial(voxelMaterial);
			sceneBuilder.StoreMaterials();
		}
		else if(currentDesign.designType == EnuDesignType.Doodler)
		{
				// Doodler designs collect filters under both "Curves" and "MainObject".
				GameObject curveObject = GameObject.Find ("Curves");
				if (curveObject != null)
		        {
					Transform[] tList = curveObject.GetComponentsInChildren<Transform>();
					foreach (Transform t in tList)
					{
						if (t.GetComponent<MeshFilter>())
						{
							mfl.Add(t.GetComponent<MeshFilter>());
						}
					}
		        }
				GameObject mainObject = GameObject.Find ("MainObject");
				if (mainObject != null)
		        {
					Transform[] tList = mainObject.GetComponentsInChildren<Transform>();
					foreach (Transform t in tList)
					{
						if (t.GetComponent<MeshFilter>())
						{
							mfl.Add(t.GetComponent<MeshFilter>());
						}
					}
		        }
		}
		else
		{
			foreach (GameObject gameobject in ShapeManager.Instance.shapes)
			{
				ViewShape viewShape = gameobject.GetComponent<ViewShape>();
				if (viewShape.GetComponent<Renderer>().enabled)
				{
					mfl.Add(gameobject.GetComponent<MeshFilter>());
				}
			}
		}
		float progress = 0;
		// Give to builder this Unity Mesh
		for (int i = 0; i < mfl.Count; ++i)
		{
			sceneBuilder.ConvertUnityMeshToBabylon(mfl[i].sharedMesh, mfl[i].transform, mfl[i].gameObject, progress);		
		}
		sceneBuilder.StoreMaterials();
		sceneBuilder.WriteToBabylonFile();
		
		string message;
		// Reads back the files just written from PATH_EXPORT; any failure skips the design with
		// the returned message.
		bool success = SendBabylonDesign(MakerAssets.PATH_EXPORT, out message);
		if (success)
		{
			Clear();
			CreateNextProduct();
		}
		else
		{
			SkipCurrentDesign("CreateBabylonMeshData", message);
		}
	}	
	
	/// <summary>
	/// Reads the .babylon file and, for voxel designs, both texture PNGs, then queues the upload.
	/// Every file must exist and be non-empty, otherwise it returns false with a message. Non-voxel
	/// designs send null textures.
	/// </summary>
	private bool SendBabylonDesign(string path, out string message)
	{
		if (path != string.Empty)
		{							
			FileInfo babylonFileInfo = new FileInfo(path + currentDesign.globalUID + ".babylon");
			FileInfo albedoFileInfo = new FileInfo(path + currentDesign.globalUID + "_a.png");
			FileInfo reflectivityFileInfo = new FileInfo(path + currentDesign.globalUID + "_r.png");
			if (babylonFileInfo.Exists && babylonFileInfo.Length > 0)
			{
				if ((currentDesign.designType != EnuDesignType.Voxel) || (albedoFileInfo.Exists && albedoFileInfo.Length > 0 && reflectivityFileInfo.Exists && reflectivityFileInfo.Length > 0))
				{
					FileStream babylonFileStream = babylonFileInfo.OpenRead();
					byte[] babylonData = new byte[babylonFileInfo.Length];
					babylonFileStream.Read(babylonData, 0, babylonData.Length);
					babylonFileStream.Close();		
					
					// Compressed albedo and properties 
					byte[] albedoData = null;
					byte[] reflectivityData = null;
					if (currentDesign.designType == EnuDesignType.Voxel)
					{
						FileStream albedoFileStream = albedoFileInfo.OpenRead();
						albedoData = new byte[albedoFileInfo.Length];
						albedoFileStream.Read(albedoData, 0, albedoData.Length);
						albedoFileStream.Close();					
						FileStream reflectivityFileStream = reflectivityFileInfo.OpenRead();
						reflectivityData = new byte[reflectivityFileInfo.Length];
						reflectivityFileStream.Read(reflectivityData, 0, reflectivityData.Length);
						reflectivityFileStream.Close();
						// Create compressed stream 1
						using (MemoryStream memoryBytes = new MemoryStream()) 
						{
						    // Disposing the gzip stream writes its trailer before ToArray copies
						    // the compressed bytes; ToArray still works on the closed
						    // MemoryStream.
						    using (ICSharpCode.SharpZipLib.GZip.GZipOutputStream gzStream = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(memoryBytes)) 
							{
					            gzStream.Write(albedoData, 0, albedoData.Length);
						    }
						    albedoData = memoryBytes.ToArray();
						}						
						// Create compressed stream 2
						using (MemoryStream memoryBytes = new MemoryStream()) 
						{
						    using (ICSharpCode.SharpZipLib.GZip.GZipOutputStream gzStream = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(memoryBytes)) 
							{
					            gzStream.Write(reflectivityData, 0, reflectivityData.Length);
						    }
						    reflectivityData = memoryBytes.ToArray();
						}
					}

					// The upload is started without waiting, so true means the files were read and
					// handed over.
					SocialManager.Instance.SendBabylonDesign(currentProduct.requestID, babylonData, albedoData, reflectivityData, null);
					message = string.Empty;
					return true;
				}
			}
			message = "files at " + path + " do not exist or are empty.";
		}	
		else
		{
			message = "Babylon file was not created.";
		}		
		return false;
	}	
	
	/// <summary>
	/// Resets per-design state so CreateNextProduct can take new work. It removes non-default
	/// meshes, unloads UMA assets when a Controller exists and clears the editor hero.
	/// currentProduct is left as it was.
	/// </summary>
	public void Clear()
	{
		totalTime = 0;
		frame = 0;
		this.currentDesign = null;		
		this.currentDesignID = string.Empty;
		MeshManager.Instance.RemoveNonDefaultMeshes();
		
		if (Controller.Instance != null)
		{
			Controller.Instance.UnloadUMAAssets();
		}
		
		HeroEditor.Instance.ClearEditorHero();
	}	
	
	public AssetBundleLoader assetBundleLoader;
}
