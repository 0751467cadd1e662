/*
 * Loads textures for designs, meshes, user pictures and comments over the network and hands them
 * to UI objects. It also builds form posts for social actions on designs, comments and meshes.
 * Most texture coroutines yield on LoadTexturePerformQuery, which retries and then stores the
 * result (or null) in m_dRequestedTextures under the caller's sLocation; the caller then reads and
 * removes that entry, so the query must finish before the read. A separate HttpWebRequest callback
 * writes JPEG responses to temporary files or keeps their bytes, and queues them in tempImages.
 * The social methods fill a WWWForm with credentials and fields and start PerformQuery against
 * m_sServiceUrl, tagged with the call's name.
 */
using static DataModelSerializer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using UnityEngine;

// -------------------------------------------------------
// CLASS : SocialManager
// -------------------------------------------------------
public partial class SocialManager : MonoBehaviour
{
	/** Attempt to load a web image with a retry mechanism in case of network failure.
	 */
	public IEnumerator LoadTexturePerformQuery(string sLocation, string filePath = "", int retries=2, bool useOnlyLocation = false, string cachePath = "")
	{
		// Stays null if every attempt fails, and that null is what gets stored for callers to
		// test.
		Texture2D tex = null;

		int connectionAttempts = 0;
		bool connected = false;
		bool aborted = false;

		while (!connected && !aborted)
		{
			// Trace with the default retries=2: failures on attempts 1 to 3 wait a frame and
			// retry, and a failure on attempt 4 exceeds retries+1=3 and aborts, so at most
			// retries+2 requests are made.
			connectionAttempts++;
			// useOnlyLocation takes sLocation as a full URL; otherwise an empty filePath means
			// sLocation is relative to m_sApplicationServerAddress, and a non-empty filePath reads
			// that local file and ignores sLocation for the request.
			string location = useOnlyLocation ? sLocation : //If true, we just directly use the given url 
                (filePath == string.Empty ? m_sApplicationServerAddress + sLocation : "file://" + filePath);

			if (connectionAttempts > 1)
			{
				Debug.Log(DateTime.Now.ToString("HH:mm:ss") + " - Retry " + (connectionAttempts - 1) +
				          " - LoadTexturePerformQuery " + location);
			}
			WWW www = new WWW(location);
			yield return www;

            if (www.error == null)
            {
				// The format is chosen from sLocation, not the resolved location: a ".pvr" path is
				// read as raw PVRTC data, and any other path as an encoded image.
				if (sLocation.Contains(".pvr"))
				{
					// The size comes from the name: a path containing "thumb" gives 256x256,
					// otherwise 512x512, and the raw data must match that size and format.
					int dim = sLocation.Contains("thumb") ? 256 : 512;
					tex = new Texture2D(dim, dim, TextureFormat.PVRTC_RGB4, false, true);
					int offset = 67; //This strips off the whole header

					// Copies everything after the first 67 bytes, so the response must be at least
					// that long.
					byte[] bytes = new byte[www.size - offset];
					Buffer.BlockCopy(www.bytes, offset, bytes, 0, www.size - offset);
					tex.LoadRawTextureData(bytes);
					tex.Apply();

					// The cache file receives the stripped bytes, not the downloaded file with its
					// header.
					if (cachePath != string.Empty)
					{
						System.IO.File.WriteAllBytes(cachePath, bytes);
						Debug.Log("Wrote cache " + cachePath);
					}
				}
				else
				{
					// The 4x4 size is a placeholder; LoadImageIntoTexture resizes the texture to
					// the decoded image.
					tex = new Texture2D(4, 4);
					www.LoadImageIntoTexture(tex);
					
				} 

				connected = true;
			}
            else if (connectionAttempts > retries + 1)
			{
				aborted = true;
			}
			else
			{
				// Waits one frame before the next attempt.
				yield return null;
			}
		}

		//Now store in the dictionary that can be retrieved
		if (m_dRequestedTextures.ContainsKey(sLocation))
		{
			// The key is sLocation as passed in, not the resolved URL or file path, so callers
			// must read back with the same string; a second request for the same key overwrites
			// the first entry.
			m_dRequestedTextures[sLocation] = tex;
		}
		else
		{
			m_dRequestedTextures.Add(sLocation, tex);
		}
	}
	
	/// <summary>
	/// Lets callers that are not coroutines start LoadTextureWWW on this behaviour.
	/// </summary>
	public void ResumeLoadTextureWWW(string sLocation, string sTextureId, string sDesignId, bool bIsLoadPanelTexture, bool bIsThumbnailTexture, bool bIsPhoto, GameObject pReceiver, string filePath)
	{
		StartCoroutine(LoadTextureWWW(sLocation, sTextureId, sDesignId, bIsLoadPanelTexture, bIsThumbnailTexture, bIsPhoto, pReceiver, filePath)); 
	}
	
	public	IEnumerator LoadTextureWWW(string sLocation, string sTextureId, string sDesignId, bool bIsLoadPanelTexture, bool bIsThumbnailTexture, bool bIsPhoto, GameObject pReceiver = null, string filePath = "")
	{
		// Waits for the query to finish: two retries, server-relative addressing unless filePath
		// names a local file.
		yield return StartCoroutine(LoadTexturePerformQuery (sLocation, filePath, 2, false));

		//We just need to retrieve the texture now
		Texture2D tex = m_dRequestedTextures[sLocation];
		// Removing the entry right after reading keeps the shared dictionary from holding textures
		// that no caller owns.
		m_dRequestedTextures.Remove(sLocation);

		if(tex != null)
		{
			tex.name = "LoadTextureWWW designid: " + sDesignId + (bIsPhoto ? " photoId: " : " textureId: ") + sTextureId + " - " + sLocation + " size: " + tex.width +  "x" + tex.height;
			if(bIsPhoto)
			{
				DesignInfo info = DesignManager.Instance.selectedDesign;
				if(info != null && info.globalUID == sDesignId)
				{	
					// The gallery item is refreshed only while this design is still the selected
					// one, and sTextureId must then be an integer string or int.Parse throws.
					info.RefreshGalleryItem(int.Parse (sTextureId), tex, bIsThumbnailTexture);	
				}
			}
			// The local source file is removed only after a successful load and only when _useWWW
			// is false.
			if(!_useWWW && filePath != string.Empty)
			{
				System.IO.File.Delete(filePath);
			}
		}

		yield return null;
	}



	/** Fetch a mesh's texture using an URL.
	 *  @param shapeExplorer: if true, we will not set the texture to the UITexture if the mesh it is deprecated (i.e. if the user clicked on 
	 *  another button while the mesh is loading).
	 */
	public	IEnumerator LoadMeshTextureWWW(string sLocation, string sMeshUID, UITexture uiTexture, bool shapeExplorer=false)
	{
		// Uses the defaults: server-relative sLocation and two retries.
		yield return StartCoroutine(LoadTexturePerformQuery (sLocation));

		//We just need to retrieve the texture now
		Texture2D tex = m_dRequestedTextures[sLocation];
		m_dRequestedTextures.Remove(sLocation);

		if(tex != null)
		{
			tex.name = sMeshUID;
			DataModelMesh meshData = MeshManager.Instance.GetMeshData(sMeshUID);

     		if (uiTexture)
			{
				// With shapeExplorer set, a known mesh that is no longer the explorer's selection
				// leaves the UITexture unchanged; the mesh data below still receives the texture.
				if ((meshData != null) && shapeExplorer && sMeshUID != ShapeExplorer.Instance.SelectedMeshId)
				{
					//We ignore incoming texture as the request has become deprecated
				}
				else
				{
					uiTexture.mainTexture = tex;
				}
			}

			if(meshData != null)
    		{
				// The second argument is true only when this URL is the mesh's main picture, as
				// opposed to another image of the same mesh.
				meshData.SetTexture(tex, sLocation == meshData.pictureUrl);
   			}
			
			if (meshData != null && sLocation == meshData.pictureUrl)
			{
				// The running flag is cleared only for main-picture requests that returned a
				// texture.
				meshData.isTextureRequestRunning = false;
			}
		}
	}

	public void GetTextureHttpWebRequestResponse(IAsyncResult result)
	{
		// The async state must be a RequestWithImage; the cast throws for anything else.
		RequestWithImage ri = (RequestWithImage)result.AsyncState;
		HttpWebRequest request = ri.request;
			
		HttpWebResponse response;
		try
		{
			response = request.EndGetResponse(result) as HttpWebResponse;
		}
		catch (WebException e)
		{
			if (e.Response != null)
			{
				// Closing the error response releases its connection before the method gives up.
				e.Response.Close();
			}
			Debug.LogWarning("GetTextureHttpWebRequestResponse failed: " + e.Message);
			return;
		}
		//We check that the mime type of the response is an image (sometimes we get back this weird text/html something
		if(response.ContentType == "image/jpeg")
		{
			Stream stream = response.GetResponseStream();
			
			byte[] data;

			using (BinaryReader reader = new BinaryReader(stream))
            {
                // Reads up to 500000 bytes; anything after that is not read.
                data = reader.ReadBytes(500000);
                reader.Close();
            }
				
			stream.Close();
			response.Close();

			if (ri.purpose == "GetCoverPicture" || ri.purpose == "LoadTextureWWW" || ri.purpose == "GetUserPicture")
			{
				// Example: purpose "GetCoverPicture" with globalUID "abc" gives
				// MakerAssets.PATH_TEMP_IMAGES + "abc_cp.jpg"; "GetUserPicture" uses "_up" and
				// "LoadTextureWWW" uses "_lt".
				string PATH_TEMP_IMAGES = MakerAssets.PATH_TEMP_IMAGES + ri.canvasInfo.globalUID + 
                    (ri.purpose == "GetCoverPicture" ? "_cp" : (ri.purpose == "GetUserPicture" ? "_up" : "_lt"))+ ".jpg";
                ri.completePath = PATH_TEMP_IMAGES;
				
				// FileMode.Create overwrites an earlier file for the same design and purpose.
				FileStream fs = new FileStream(PATH_TEMP_IMAGES, FileMode.Create);
				BinaryWriter bw = new BinaryWriter(fs);
				
				try
				{
					bw.Write(data);
				}
				finally
				{
					fs.Close();
					bw.Close();
				}
				
				// Queued with completePath set, so whatever consumes tempImages can find the file.
				tempImages.Add (ri);
			}
			else if (ri.purpose == "GetGridIcon")
			{
				// Grid icons keep the bytes in memory instead of writing a file.
				ri.data = data;
				tempImages.Add (ri);
			}
		}
		else
		{
			response.Close();
		}
	}

	public IEnumerator GetCoverPicture(DesignInfo canvasInfo, bool bIsThumbnail, bool bSaveDesign, GameObject pReceiver, string filePath = "", int indexInGallery = -1)
	{
		// The chosen URL is also the key read back from m_dRequestedTextures below.
		string sLocation = bIsThumbnail ? canvasInfo.thumbnailUrl : canvasInfo.snapshotUrl;

		string cachePath = string.Empty;
		bool usingPVR = false;
					
		if (!usingPVR)
		{
			// An empty cachePath means no cache file is written.
			yield return StartCoroutine(LoadTexturePerformQuery (sLocation, filePath, 2, false, cachePath));
		}

		//We just need to retrieve the texture now
		Texture2D tex = m_dRequestedTextures[sLocation];
		m_dRequestedTextures.Remove(sLocation);
		
		if(tex != null)
		{
			if(bIsThumbnail)
			{	
				if(canvasInfo.snapshotThumbnail != null)
				{
					// The previous thumbnail is destroyed before being replaced so the old texture
					// is not left allocated.
					UnityEngine.Object.Destroy(canvasInfo.snapshotThumbnail);
				}
				
				canvasInfo.snapshotThumbnail = tex;
				canvasInfo.snapshotThumbnail.name = (usingPVR ? "pvr" : "jpg") + " thumb - www " + canvasInfo.thumbnailUrl + " size: " + tex.width +  "x" + tex.height;
			}
			else
			{
				if(canvasInfo.snapshotTexture != null)
				{	
					// Same replacement rule for the full snapshot.
					UnityEngine.Object.Destroy(canvasInfo.snapshotTexture);
				}
				
				canvasInfo.snapshotTexture = tex;	
				canvasInfo.snapshotTexture.name = (usingPVR ? "pvr" : "jpg") + " full - www " + canvasInfo.snapshotUrl + " size: " + tex.width +  "x" + tex.height;
			}
			
			// Persists the images only when the caller asked for it.
			if(bSaveDesign)
				canvasInfo.SaveImages();

			// If the gallery item is showing this design, it redraws with the new image.
			if (SelectedGalleryItem.Instance.gameObject.activeSelf && 
			    DesignManager.Instance.selectedDesign.globalUID == canvasInfo.globalUID)
			{
				SelectedGalleryItem.Instance.RefreshDesignImage(true);
			}
			else if(pReceiver && !pReceiver.name.Contains("Uniflow"))
			{
				// Otherwise a receiver other than a Uniflow object means the full snapshot will
				// not be shown, so it is destroyed after hiding the indicator.
				SelectedGalleryItem.Instance.HideLoadingIndicator();
				//If request is outdated, destroy snapshot so it doesn't hog memory.
				if (!bIsThumbnail && canvasInfo.snapshotTexture != null) {
					UnityEngine.Object.Destroy(canvasInfo.snapshotTexture);
					canvasInfo.snapshotTexture = null;
				}
			}
		}

		//Now check if we have to give back the texture to somebody
		bool imageStillRequired = false;
		// imageStillRequired stays false unless an active receiver still wants this design's
		// image; when false in a low-memory state, the design's textures are released at the end.
		if(pReceiver && pReceiver.activeInHierarchy)
		{
			// When the receiver is the active gallery item, only a matching selected design
			// counts, and it is refreshed with whichever image exists.
			if (pReceiver == SelectedGalleryItem.Instance.gameObject && 
			    SelectedGalleryItem.Instance.gameObject.activeSelf)
			{
				if(DesignManager.Instance.selectedDesign != null &&
				   DesignManager.Instance.selectedDesign.globalUID == canvasInfo.globalUID)
				{
					Texture2D thumb2 = canvasInfo.GetThumbnailSnapshot();

					SelectedGalleryItem.Instance.RefreshDesignImage(canvasInfo.snapshotTexture != null || thumb2 != null);

					imageStillRequired = true;
				}
			}
			else
			{
				// -1 means no gallery slot to check, so any active receiver still wants the image.
				if(indexInGallery == -1)
				{
					imageStillRequired = true;
				}
				else
				{
					// A browser item now showing another index is treated as stale and gets no
					// message.
					BrowserItemClick browserItem = pReceiver.GetComponent<BrowserItemClick>();
					if(browserItem != null && browserItem.galleryIndex == indexInGallery)
					{
						imageStillRequired = true;
					}
				}
				
				if(imageStillRequired)
				{					
					// DontRequireReceiver keeps receivers without an OnImageReceived handler from
					// raising an error.
					pReceiver.SendMessage("OnImageReceived", SendMessageOptions.DontRequireReceiver);	
				}
			}
		}

		// Free up some memory after determining whether or not the texture is still required
		if (!imageStillRequired && PerfManager.Instance != null && PerfManager.Instance.IsInLowMemoryState(15 * 1024 * 1024)) {
			// We only need the thumbnail to show browser items or bookmarks
			canvasInfo.DestroyTextures(false);
		}
	}
	
	public IEnumerator GetUserPicture(string sPictureUrl, Material targetMat, UITexture targetTex = null, bool isComment = false, GameObject loadingIndicator = null)
	{
		if(isComment)
		{
			// For comment pictures, a URL already being fetched is skipped, so several comments by
			// one author cause one download.
			if(_fetchingPictureUrls.Contains(sPictureUrl))
			{
				yield break;
			}		
			else
			{
				_fetchingPictureUrls.Add(sPictureUrl);
			}
		}
		
		WWW www = new WWW(sPictureUrl);
		
		yield return www;
			
		// On failure, only the settings hero picture is changed, and only if it was the target, to
		// the bundled default image.
		if(www.error != null)
		{	
			//We are still displaying the failed texture?
			if(targetMat == UserSettings.Instance.heroPictureRenderer.GetComponent<Renderer>().sharedMaterial)
			{
				UserSettings.Instance.heroPictureRenderer.GetComponent<MakeGrayscale>().SetTexture(Resources.Load("default_hero_pics/thumb") as Texture2D);
			}
		}
		else
		{
			// The 4x4 size is a placeholder that LoadImageIntoTexture replaces.
			Texture2D tex = new Texture2D(4, 4);
			www.LoadImageIntoTexture(tex);
			tex.name = "GetUserPicture (www) " + sPictureUrl + " size: " + tex.width +  "x" + tex.height;
				
			if(loadingIndicator)
			{
				loadingIndicator.SetActive(false);
			}

			if(targetMat != null && tex)
			{
				// The author picture is applied only if the gallery item is still open and the URL
				// still contains the selected design's author picture URL.
				if(targetMat == SelectedGalleryItem.Instance.authorPicRenderer.sharedMaterial)
				{
					if(SelectedGalleryItem.Instance.gameObject.activeSelf && 
					   sPictureUrl != null &&
					   sPictureUrl.Contains(DesignManager.Instance.selectedDesign.authorPictureUrl))
					{
						SelectedGalleryItem.Instance.authorPictureLoadingIndicator.SetActive(false);
						targetMat.mainTexture = tex;
						targetMat.SetTexture("_EmissionMap", tex);
					}
				}
				else
				{
					// Uploads without mipmaps and marks the texture no longer readable, freeing
					// its CPU-side copy; the author picture branch above skips this.
					tex.Apply(false, true);

					targetMat.mainTexture = tex;

					//Hero pic in settings panel...!
					if(targetMat == UserSettings.Instance.heroPictureRenderer.sharedMaterial)
					{
						//Make sure it's grayscale
						UserSettings.Instance.heroPictureRenderer.gameObject.GetComponent<MakeGrayscale>().SetTexture(tex);
					}


				}
			} 
			//Maybe we are waiting for it somewhere?
			else if(targetTex != null
			        && tex != null)
			{
				if(isComment)
				{
					if(SelectedGalleryItem.Instance != null)
					{	
						if(SelectedGalleryItem.Instance.commentList != null)
						{	
							// Matches top-level comments whose userPictureUrl is a substring of
							// the fetched URL.
							List<Comment> comments = SelectedGalleryItem.Instance.commentList.commentList.Where(s => sPictureUrl != null && s.commentData != null && s.commentData.userPictureUrl != null && sPictureUrl.Contains(s.commentData.userPictureUrl)).ToList();
							
							//Also include the replies
							List<GameObject> gos = SelectedGalleryItem.Instance.commentList.commentList.Select(s => s.replySection).ToList();
							
							if(gos != null)
							{
								foreach(GameObject go in gos)	
								{
									// Reply comments live under each comment's replySection, so
									// they are searched separately with the same match.
									List<Comment> subComments = go.GetComponentsInChildren<Comment>().Where(s => sPictureUrl != null && s.commentData != null && s.commentData.userPictureUrl != null && sPictureUrl.Contains(s.commentData.userPictureUrl)).ToList();
									
									if(subComments != null && subComments.Count > 0)
									{	
										comments.AddRange(subComments);
									}
								}								
							}
							
							if(comments != null)
							{
								foreach(var comment in comments)
								{	
									comment.heroPicLoadingIndicator.SetActive(false);
									
									comment.userPicture.mainTexture = tex;
								}	
							}
						}
					}
					
					// Cleared after the comments are updated so a later request for this URL can
					// fetch again.
					_fetchingPictureUrls.Remove(sPictureUrl);
				}	
				else
				{
					targetTex.mainTexture = tex;
				}
			}
		}
	}
	
	public	void DeleteLevel(string sLevelID, GameObject pReceiver)
	{
		string sToken = GetToken (false);

		// These calls send an MD5 hash of the token joined with the session token as the password;
		// the comment, favorite, follow and mesh calls below send the session token itself.
		string sPassword = GetMd5Hash(sToken + m_sSessionToken);

		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		
		// The email field repeats the username for every application except Maker3D.
		if(application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);

		// user_id is included only when logged in.
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}

		form.AddField("password", sPassword);
		form.AddField("token", sToken);
		form.AddField("LevelUID", sLevelID);

		form.AddField("method", "DeleteLevel");
		
		// The tag names the call so PerformQuery and the receiver can tell responses apart.
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "DeleteLevel", pReceiver));
	}		
	
	public	void LikeDesign(string sDesignID, GameObject pReceiver)
	{
		string sToken = GetToken (false);

		string sPassword = GetMd5Hash(sToken + m_sSessionToken);

		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		
		if(application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);

		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}

		form.AddField("password", sPassword);
		form.AddField("token", sToken);
		form.AddField("DesignUID", sDesignID);
		
		form.AddField("method", "LikeDesign");
		
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "LikeDesign", pReceiver));
	}
	
	public	void UnlikeDesign(string sDesignID, GameObject pReceiver)
	{
		string sToken = GetToken (false);
		string sPassword = GetMd5Hash(sToken + m_sSessionToken);

		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		
		if(application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);

		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}

		form.AddField("password", sPassword);
		form.AddField("token", sToken);

		form.AddField("DesignUID", sDesignID);
		
		form.AddField("method", "UnlikeDesign");

		StartCoroutine(PerformQuery(m_sServiceUrl, form, "UnlikeDesign", pReceiver));
	}
	
	
	public	void FavoriteDesign(string sDesignID, GameObject pReceiver)
	{
		string sToken = GetToken (false);
		// Favorite and unfavorite send no user_id field, even when logged in.
		string sPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		
		if(application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);

		form.AddField("password", sPassword);
		form.AddField("token", sToken);
		form.AddField("DesignUID", sDesignID);
		
   		form.AddField("method", "FavoriteDesign");
		
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "FavoriteDesign", pReceiver));
   	}
	
	public	void UnfavoriteDesign(string sDesignID, GameObject pReceiver)
	{
		string sToken = GetToken (false);
		string sPassword = m_sSessionToken;

		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		
		if(application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);

		form.AddField("password", sPassword);
		form.AddField("token", sToken);
		form.AddField("DesignUID", sDesignID);
		
   		form.AddField("method", "UnfavoriteDesign");
		
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "UnfavoriteDesign", pReceiver));
   	}

    public	void ShareDesign(string sLevelID, bool bIsShared, GameObject pReceiver)
	{
		string sToken = GetToken (false);
		string sPassword = GetMd5Hash(sToken + m_sSessionToken);

		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);

		if(application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);

		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}

		form.AddField("password", sPassword);
		form.AddField("token", sToken);
		form.AddField("LevelUID", sLevelID);
		// bool.ToString sends "True" or "False".
		form.AddField("IsShared", bIsShared.ToString());
		
		form.AddField("method", "ShareDesign");
		
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "ShareDesign", pReceiver));
    }
	
	/// <summary>
	/// Sends no credentials and no receiver, so the caller gets no response.
	/// </summary>
	public	void IncrementViewCount(string sLevelID)
	{
		WWWForm form = new WWWForm();
		form.AddField("DesignUID", sLevelID);
		
		form.AddField("method", "IncrementViewCount");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "IncrementViewCount"));
    }
	
	
	public	void AddComment(string sDesignID, string sDate, string sCommentText, int nLatestCommentID, GameObject pReceiver, int parentId = -1)
	{
		string sToken = GetToken (false);
		string sPassword = m_sSessionToken;

		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		
		if(application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);

		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}

		form.AddField("password", sPassword);
		form.AddField("token", sToken);
   		form.AddField("DesignUID", sDesignID);
		form.AddField("Date", sDate);
		form.AddField("Text", sCommentText);
		form.AddField("LatestID", nLatestCommentID);

		// parent_id is sent only for replies; -1 marks a top-level comment.
		if (parentId != -1)
		{
			form.AddField("parent_id", parentId);
		}

		form.AddField("method", "AddComment");
		
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddComment", pReceiver));
	}
	
	public	void UpdateComment(int commentId, string updatedComment, GameObject pReceiver)
	{
		string sToken = GetToken (false);
		string sPassword = m_sSessionToken;

		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		
		if(application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);

		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		
		form.AddField("password", sPassword);
		form.AddField("token", sToken);
		form.AddField("comment_id", commentId.ToString());
		form.AddField("updated_text", updatedComment);
		
		form.AddField("method", "UpdateComment");
		
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "UpdateComment", pReceiver));
	}
	
	public	void DeleteComment(int commentId, string design_uid, GameObject pReceiver)
	{
		string sToken = GetToken (false);
		string sPassword = m_sSessionToken;

		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		
		if(application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);

		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}

		form.AddField("password", sPassword);
		form.AddField("token", sToken);
		form.AddField("comment_id", commentId.ToString());
		form.AddField("design_uid", design_uid);
		
   		form.AddField("method", "DeleteComment");
		
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "DeleteComment", pReceiver));
    }
	
	/// <summary>
	/// Comments can be fetched anonymously; credentials and user_id are added only when logged in.
	/// </summary>
	public 	void GetComments(string sDesignID, int nCommentID, string existingCommentIds, int nLimit, GameObject pReceiver)
	{
		WWWForm form = new WWWForm();
					
		if (m_bIsLoggedIn)
		{
			string sToken = GetToken (false);
			string sPassword = m_sSessionToken;

			form.AddField("username", m_sUsername);

			if(application != EnuApplication.Maker3D)
					form.AddField("email", m_sUsername);

			form.AddField("password", sPassword);
			form.AddField("token", sToken);
			form.AddField("user_id", m_nUserID);
		}

		form.AddField("DesignUID", sDesignID);
		form.AddField("CommentUID", nCommentID);
		// existing_ids is omitted when the string is empty.
		if(existingCommentIds != string.Empty)
		{
			form.AddField("existing_ids", existingCommentIds);
		}
		form.AddField("Limit", nLimit);
		
   		form.AddField("method", "GetComments");
		
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetComments", pReceiver));
    }
	
	public	void RateComment(string sDesignID, int nCommentID, int nRate, GameObject pReceiver)
    {
		string sToken = GetToken (false);
		string sPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);

		if(application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);

		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		
		form.AddField("password", sPassword);
		form.AddField("token", sToken);
   		form.AddField("DesignUID", sDesignID);
		form.AddField("CommentUID", nCommentID);			
		form.AddField("MyRate", nRate);
		
   		form.AddField("method", "RateComment");
		
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "RateComment", pReceiver));
    }
	
	public	void FollowOrUnfollowDesign(bool following, string designId, GameObject pReceiver)
	{
		string sToken = GetToken (false);

		string sPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		
		if(application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
				
		form.AddField("password", sPassword);
		form.AddField("token", sToken);
		form.AddField("design_id", designId);
		// Unlike the other calls, user_id is sent whether or not the user is logged in.
		form.AddField("user_id", m_nUserID);
		form.AddField("follow", following.ToString());
		
   		form.AddField("method", "FollowOrUnfollowDesign");
		
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "FollowOrUnfollowDesign", pReceiver));
    }
	
	/// <summary>
	/// A coroutine, unlike the other calls, so a caller can yield until the upload's query ends; it
	/// passes 300 to PerformQuery.
	/// </summary>
	public IEnumerator EditMeshIcons(string sMeshID, byte[] aImageData, byte[] aLargeImageData, byte[] aMeshData, GameObject pReceiver)
	{
		string sToken = GetToken (false);
		string sPassword = m_sSessionToken;

		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		
		if(application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);

		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}

		form.AddField("password", sPassword);
		form.AddField("token", sToken);
		
   		form.AddField("mesh_id", sMeshID);
		// Each image is attached only when given, using the mesh id as the file name.
		if(aImageData != null)
		{
			form.AddBinaryData("image_data", aImageData, sMeshID, "image/jpg");
		}
		
		if(aLargeImageData != null)
		{
			form.AddBinaryData("large_image_data", aLargeImageData, sMeshID, "image/jpg");
		}
		
		if(aMeshData != null)
		{
			// Mesh data travels as a Base64 text field rather than a binary part.
			form.AddField("mesh_data", Convert.ToBase64String(aMeshData));
		}
		
		form.AddField("method", "EditMeshIcons");
		
		yield return StartCoroutine(PerformQuery(m_sServiceUrl, form, "EditMeshIcons", pReceiver, 300));
    }


	public void UpdateMeshInfo(string meshId, string title, string description, GameObject pReceiver)
	{
		string sToken = GetToken (false);
		string sPassword = m_sSessionToken;

		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);

		if(application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);

		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		
		form.AddField("password", sPassword);
		form.AddField("token", sToken);
		
		form.AddField("meshId", meshId);
		form.AddField("title", title);
		form.AddField("description", description);
		
		form.AddField("method", "UpdateMeshInfo");
		
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "UpdateMeshInfo", pReceiver));
	}

	/**
	 * requester_id: who spend the points , this id is overwitted on server if noyt an admin use 
	 */
	public	void	AddMesh(string sMeshID, string sMeshName, string sDescription, int cost, bool bIsPublic, bool bIsInDrawer, bool bIsInToyDesignerDrawer, bool bIsInVoxelDrawer, DataModel.MeshType meshType, string sTags, byte[] aData, byte[] aImageData, byte[] aLargeImageData, bool bEnsureUniqueName, int userId, bool beenScaled, int meshesToImportId, GameObject pReceiver)
	{
		string sToken = GetToken (false);
		string sPassword = m_sSessionToken;

		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		
		if(application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}

		form.AddField("password", sPassword);
		form.AddField("token", sToken);
		// requester_id is sent only when userId is not -1.
		if (userId != -1)
		{
			form.AddField("requester_id", userId);
		}
		form.AddField("MeshUID", sMeshID);
		form.AddField("DisplayName", sMeshName);
		// A null description is sent as an empty string.
		form.AddField("Description", sDescription != null ? sDescription : string.Empty);
		form.AddField("cost", cost);
		form.AddField("IsPublic", bIsPublic.ToString());
		// Drawer flags are sent as 1 or 0, while IsPublic is sent as "True" or "False".
		form.AddField("IsInDrawer", bIsInDrawer ? 1 : 0);
		form.AddField("IsInToyDesignerDrawer", bIsInToyDesignerDrawer ? 1 : 0);
		form.AddField("IsInVoxelDrawer", bIsInVoxelDrawer ? 1 : 0);
		form.AddField("MeshType", (int)meshType);
		form.AddField("Tags", sTags);
   		// aData must not be null: Convert.ToBase64String throws ArgumentNullException on null.
   		form.AddField("Data", Convert.ToBase64String(aData));

		if(bEnsureUniqueName)
		{
			// The field is added only when true, so its value is always 1.
			form.AddField("EnsureUniqueName", (bEnsureUniqueName) ? 1: 0);
		}
		
		if(aImageData != null)
		{
			form.AddBinaryData("ImageData", aImageData, sMeshID, "image/jpg");
		}
		
		if(aLargeImageData != null)
		{
			form.AddBinaryData("LargeImageData", aLargeImageData, sMeshID, "image/jpg");
		}

		if(beenScaled)
		{
			// has_been_scaled is sent only when set, as 1.
			form.AddField("has_been_scaled", 1);
		}

		if(meshesToImportId != -1)
		{
			// ImportMeshID is sent only when not -1.
			form.AddField("ImportMeshID", meshesToImportId);
		}

		form.AddField("method", "AddMesh");

		// Passes the same 300 to PerformQuery as EditMeshIcons.
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddMesh", pReceiver, 300));
	}
}
