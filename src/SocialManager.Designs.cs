using System;
using System.Collections;
using System.Security.Cryptography;
using DataModel;
using static DataModelSerializer;
using WelriNo;
using SmartLocalization;
using UI;
using UnityEngine;

// \brief A class that handles the connection to the Social Backend
public partial class SocialManager : MonoBehaviour
{
    ///
    /// Set the category of current logged in user
    ///
    /// @param nCategoryID Category to set
    /// @param pReceiver Receiver of this
    public void SetCategory(int nCategoryID, GameObject pReceiver)
    {
        // The token is fetched fresh for each request. The password field carries the session
        // token as is, not a hash.
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        formRequest.AddField("CategoryUID", nCategoryID);
        if (m_bIsLoggedIn)
            formRequest.AddField("user_id", m_nUserID);
        formRequest.AddField("method", "SetCategory");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "SetCategory", pReceiver));
    }

    /// <summary>
    /// Sends a language code to the server. user_id is added only while logged in, like
    /// SetCategory.
    /// </summary>
    public void SetLanguage(string languageCode, GameObject pReceiver)
    {
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        formRequest.AddField("language_code", languageCode);
        if (m_bIsLoggedIn)
            formRequest.AddField("user_id", m_nUserID);
        formRequest.AddField("method", "SetLanguage");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "SetLanguage", pReceiver));
    }


	/// <summary>
    /// Follow the user UID.
    /// </summary>
    /// <param name="nUserID">User ID to follow</param>
    public void FollowUser(int nUserID, GameObject pReceiver)
    {
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);

        // The email field repeats the username and is added for every application except Maker3D.
        // Many requests here copy this branch, so a change to which applications send it must be
        // made in each of them.
        if (this.application != EnuApplication.Maker3D)
        {
            formRequest.AddField("email", m_sUsername);
        }

        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        formRequest.AddField("UserUID", nUserID.ToString());
        formRequest.AddField("method", "FollowUser");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "FollowUser", pReceiver));
    }

    /// <summary>
    /// Unfollow the user UID. 
    /// </summary>
    /// <param name="nUserID">User ID to unfollow</param>
    public void UnfollowUser(int nUserID, GameObject pReceiver)
    {
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);
        if (this.application != EnuApplication.Maker3D)
        {
            formRequest.AddField("email", m_sUsername);
        }
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        formRequest.AddField("UserUID", nUserID.ToString());
        formRequest.AddField("method", "UnfollowUser");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "UnfollowUser", pReceiver));
    }

	/// <summary>
    /// Called when user chooses to preview one of the designs.
    /// </summary>
    /// <param name="sDesignID">Design to preview</param>
    /// <param name="bFollowUser">Indicates whether to follow this user after the preview</param>
    /// <param name="pReceiver">Receiver of this query</param>
    public IEnumerator PreviewDesign(string sDesignID, bool bFollowUser, GameObject pReceiver)
    {
        WWWForm formRequest = new WWWForm();

		// The image maker sends no user credentials even when a login exists, so its previews are
		// never tied to a user account. Ordinary clients send credentials only while logged in,
		// and anonymous previews still go through.
		if (this.m_bIsLoggedIn && !this.isImageMaker)
		{
			string sToken = GetToken(false);
			string sTokenPass = this.m_sSessionToken;
			
			formRequest.AddField("username", this.m_sUsername);
			
			if (this.application != EnuApplication.Maker3D)
			{
				formRequest.AddField("email", this.m_sUsername);
			}
			
			formRequest.AddField("password", sTokenPass);
			formRequest.AddField("token", sToken);
			formRequest.AddField("user_id", m_nUserID);
		}

        formRequest.AddField("DesignUID", sDesignID);
		
		// Force is only ever sent by the image maker. Ordinary clients never include the field.
		if (this.isImageMaker)
		{
			// Force is sent as the integer 1.
			formRequest.AddField("Force", 1);
		}
		
        formRequest.AddField("GetDoodlerData", 1);
        formRequest.AddField("GetNewCharacterData", 1);

		// The image maker always asks for the public policy, so what it renders does not depend on
		// the viewing policy of the local user. Every other caller sends the current
		// m_eViewingPolicy.
		if (this.isImageMaker)
		{
			formRequest.AddField("ViewingPolicy", (int)EnuPolicyScope.PUBLIC_POLICY);
		}
		else
		{
	        formRequest.AddField("ViewingPolicy", (int)this.m_eViewingPolicy);
		}
		
		formRequest.AddField("tData", 1);
        formRequest.AddField("method", "PreviewDesign");

        // This method is itself a coroutine and yields on the nested query. A caller that yields
        // on PreviewDesign therefore resumes only after PerformQuery has finished.
        yield return StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "PreviewDesign", pReceiver));
    }

	/// <summary>
    /// Gets the generator data.
    /// </summary>
    /// <param name="pReceiver">Receiver of this query</param>
		public void GetGeneratorData(GameObject pReceiver)
	{
		// The render-station requests below all return at once unless isImageMaker is set. On an
		// ordinary client they send nothing, and receivers get no callback.
		if (!this.isImageMaker)
		{
			return;
		}
		
		WWWForm formRequest = new WWWForm();
		formRequest.AddField("method", "GetGeneratorData");
		// The device name identifies the station to the queue. Without it the server could not
		// tell which machine fetched a job.
		formRequest.AddField("device", SystemInfo.deviceName);

		StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "GetGeneratorData", pReceiver));
	}

    public IEnumerator GetTestMeshId(int offset, int type, GameObject pReceiver)
	{
		// Because this is an iterator, the guard runs only when the coroutine is started. Calling
		// GetTestMeshId without starting or iterating it sends nothing at all.
		if (!this.isImageMaker)
		{
			yield break;
		}
		
		WWWForm formRequest = new WWWForm();
        formRequest.AddField("offset", offset);
        formRequest.AddField("method", "GetTestMeshId");
        formRequest.AddField("type", type);
        // Logs after the nested query has finished, because the coroutine yields on it.
        yield return StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "GetTestMeshId", pReceiver));
        Debug.Log("GetTestMeshId completed");
	}
	
	/// <summary>
    /// Get the next design to handle on the ImageMaker's queue. There are two types
	/// of designs:
	/// - Level3 design: already rendered, only needs a cover capture (i.e. type 2);
	/// - Brand new design: designs before this generation process (i.e. type 0 or 1);
    ///
    /// Result: Next design ID in the queue, to be rendered. Plus render request
    /// </summary>
    /// <param name="pReceiver">Receiver of this query</param>
	public void GetDesignsToRender(GameObject pReceiver)
	{
		// Fetches the next queued job for this station. The device name and the optional attempt
		// cap are the only inputs.
		if (!this.isImageMaker)
		{
			return;
		}
		
		WWWForm formRequest = new WWWForm();
		formRequest.AddField("method", "GetDesignsToRender");
		formRequest.AddField("device", SystemInfo.deviceName);

        // MaxAttempts is sent only while ProductCreator.attemptFailures is set. Otherwise the
        // field is left out entirely and the server applies its own rule.
        if (ProductCreator.attemptFailures)
            formRequest.AddField("MaxAttempts", 4);

		StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "GetDesignsToRender", pReceiver));
	}
	
	/// <summary>
	/// Get the next design to handle on the ImageMaker's queue, given that the render process
	/// was occurred at least once. There are two types of designs:
	/// - Shared level3 design: designs that can be shared - does include toy design;
	/// - Private level3 design: designs that cannot be shared - doesn't include toy design;
	/// The ImageMaker needs to know if a certain design will be shared or not because there's
	/// a variation on the XML that is sent to Export in one case or another;
	///
	/// Result: Next ID in the queue, to be copied. Plus render request and design sharing
	/// status
    /// </summary>
    /// <param name="pReceiver">Receiver of this query</param>
	public void GetDesignsToExport(GameObject pReceiver)
	{
		if (!this.isImageMaker)
		{
			return;
		}
		
		WWWForm formRequest = new WWWForm();

        // This mirrors GetDesignsToRender. The attempt cap is added only when attemptFailures is
        // set, and the field order makes no difference to the form.
        if (ProductCreator.attemptFailures)
            formRequest.AddField("MaxAttempts", 4);

		formRequest.AddField("method", "GetDesignsToExport");
		formRequest.AddField("device", SystemInfo.deviceName);

		StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "GetDesignsToExport", pReceiver));
	}

	/// <summary>
	/// Polls the REST server to obtain a design to babylonify
	/// </summary>
	/// <param name="pReceiver">Receiver of this query</param>
	public void GetDesignsToBabylonify(GameObject pReceiver)
	{
		if (!this.isImageMaker)
		{
			return;
		}
		
		WWWForm formRequest = new WWWForm();

		// This is the same attempt cap as for the render and export queues, and it is also sent
		// only when attemptFailures is set.
		if (ProductCreator.attemptFailures)
		{
			formRequest.AddField("MaxAttempts", 4);
		}

		formRequest.AddField("method", "GetDesignsToBabylonify");
		formRequest.AddField("device", SystemInfo.deviceName);

		StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "GetDesignsToBabylonify", pReceiver));
	}

	public void GetMeshesToImport(GameObject pReceiver)
	{
		if (!this.isImageMaker)
		{
			return;
		}

		WWWForm formRequest = new WWWForm();

		// The limit is fixed at one, so each poll asks for at most a single mesh to import.
		formRequest.AddField("limit", 1);
		formRequest.AddField("method", "GetMeshesToImport");
		formRequest.AddField("device", SystemInfo.deviceName);

		StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "GetMeshesToImport", pReceiver));
	}
	
	/// <summary>
    /// Refresh the render request to prevent it to be assigned to another CIM while
	/// this one is recording the video / capturing the level / generating the XML.
    /// </summary>
	/// <param name="sRequestID">Request that's being refreshed</param>
	public void RefreshRenderRequest(string sRequestID, string sDesignID)
	{
		if (!this.isImageMaker)
		{
			return;
		}
		
		WWWForm formRequest = new WWWForm();
		formRequest.AddField("RequestUID", sRequestID);
		formRequest.AddField("DesignUID", sDesignID);
		formRequest.AddField("method", "RefreshRenderRequest");

		StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "RefreshRenderRequest", null));
	}
	
	/// <summary>
    /// Refresh the export request to prevent it to be assigned to another CIM while
	/// this one is recording the video / capturing the level / generating the XML.
    /// </summary>
	/// <param name="sRequestID">Request that's being refreshed</param>
	public void RefreshExportRequest(string sRequestID, string sDesignID)
	{
		if (!this.isImageMaker)
		{
			return;
		}
		
		WWWForm formRequest = new WWWForm();
		formRequest.AddField("RequestUID", sRequestID);
		formRequest.AddField("DesignUID", sDesignID);
		formRequest.AddField("method", "RefreshExportRequest");

		StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "RefreshExportRequest", null));
	}

	/// <summary>
	/// Reports the outcome of one imported mesh. The success flag is sent as the bool's ToString
	/// text ("True" or "False"), not as a number. No receiver is passed.
	/// </summary>
	public void RefreshImportedMeshRequest(int importedMeshId, bool success)
	{
		if (!this.isImageMaker)
		{
			return;
		}

		WWWForm formRequest = new WWWForm();
		formRequest.AddField("imported_mesh_id", importedMeshId);
		formRequest.AddField("success", success.ToString());
		formRequest.AddField("method", "RefreshImportedMeshRequest");

		StartCoroutine(PerformQuery( m_sServiceUrl, formRequest, "RefreshImportedMeshRequest", null ));
	}

	/// <summary>
	/// Refresh the babylon request to prevent it to be assigned to another CBM while
	/// this one is processing it.
	/// </summary>
	/// <param name="sRequestID">Request that's being refreshed</param>
	public void RefreshBabylonRequest(string sRequestID, string sDesignID)
	{
		if (!this.isImageMaker)
		{
			return;
		}
		
		WWWForm formRequest = new WWWForm();
		formRequest.AddField("RequestUID", sRequestID);
		formRequest.AddField("DesignUID", sDesignID);
		formRequest.AddField("method", "RefreshBabylonRequest");

		StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "RefreshBabylonRequest", null));
	}

	/// <summary>
	/// Send the zip file with the exported design embedded into it 
	/// </summary>
	/// <param name="sRequestID">Unique ID of the Request that's being responded.</param>
	/// <param name="aData">Zipped file being sent</param>
	/// <param name="pReceiver">Receiver of this query</param>
		public void SendBabylonDesign(string sRequestID, byte[] aData, byte[] albedoData, byte[] reflectivityData, GameObject pReceiver)
	{
		if (!this.isImageMaker)
		{
			return;
		}
		
		WWWForm formRequest = new WWWForm();
		formRequest.AddField("RequestUID", sRequestID);
		formRequest.AddField("device", SystemInfo.deviceName);

		// Textures are attached only when both albedo and reflectivity data are present. If only
		// one of them is given, both are dropped and HasTextures is not sent.
		if (albedoData != null && reflectivityData != null)
		{
			formRequest.AddField("HasTextures", "t");
			// File names are derived from the request ID. For request "R1" the names are "R1_a",
			// "R1_r" and "R1" for the main data.
			formRequest.AddBinaryData("albedo", albedoData, sRequestID + "_a");
			formRequest.AddBinaryData("reflectivity", reflectivityData, sRequestID + "_r");
		}

		formRequest.AddBinaryData("data", aData, sRequestID);

		formRequest.AddField("method", "SendBabylonDesign");

		// Unlike most calls, this upload passes float.MaxValue and 3 as extra arguments to
		// PerformQuery, matching SendExportedDesign.
		StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "SendBabylonDesign", pReceiver, float.MaxValue, 3));
	}
	
	/// <summary>
	/// Send the ZIP data to the server
	/// </summary>
	/// <param name="sRequestID">Unique ID of the Request that's being responded.</param>
	/// <param name="aData">Zipped file being sent</param>
		public IEnumerator SendExportedDesign(string sRequestID, byte[] aData, bool bZipped, GameObject pReceiver)
		{
		if (!this.isImageMaker)
		{
			yield break;
		}
		
		WWWForm formRequest = new WWWForm();
		formRequest.AddField("RequestUID", sRequestID);
        // IsZip tells the server how to read STLData. It is the bool's ToString text, so it is
        // "True" or "False".
        formRequest.AddField("IsZip", bZipped.ToString());
        formRequest.AddBinaryData("STLData", aData, sRequestID);
		formRequest.AddField("method", "SendExportedDesign");
		// Yielding here lets a caller that runs this coroutine wait for the upload to finish
		// before moving on to the next job.
		yield return StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "SendExportedDesign", pReceiver, float.MaxValue, 3));
	}
	
	/// <summary>
	/// Sends a render request response with the PNG screenshot that was taken as the
	/// requested render.
	/// </summary>
	/// <param name="sRequestID">Unique ID of the Request that's being responded.</param>
	/// <param name="aData">PNG data being sent</param>
	/// <param name="pReceiver">Receiver of this query</param>
		public void SetDesignCover(
			string sRequestID, 
			string sDesignID,
			byte[] aData,
			byte[] aThumbnailData,
			byte[] aPVRData,
			byte[] aPVRThumbnailData,
			GameObject pReceiver = null)
	{
		if (!this.isImageMaker)
		{
			return;
		}
		
		WWWForm formRequest = new WWWForm();
		formRequest.AddField("RequestUID", sRequestID);
		formRequest.AddField("DesignUID", sDesignID);
		// The snapshot is always attached and is named after the design ID, not the request ID.
		// The thumbnail and both PVR blobs are optional and are skipped when null.
		formRequest.AddBinaryData("SnapshotData", aData, sDesignID, "image/png");


		if (aThumbnailData != null)
		{
			formRequest.AddBinaryData("ThumbnailData", aThumbnailData, sDesignID, "image/png");
		}

		if (aPVRData != null)
		{
			formRequest.AddBinaryData("PVRTexture", aPVRData, sDesignID, "application/octet-stream");
		}

		if (aPVRThumbnailData != null)
		{
			formRequest.AddBinaryData("PVRThumbnail", aPVRThumbnailData, sDesignID, "application/octet-stream");
		}

		formRequest.AddField("method", "SetDesignCover");

		// Only this upload passes 300 as its extra PerformQuery argument. The movie upload below
		// passes none.
		StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "SetDesignCover", pReceiver, 300));
	}
	
	/// <summary>
	/// Sends a render request response with the MP4 movie that was taken as the
	/// requested render.
	/// </summary>
	/// <param name="sRequestID">Unique ID of the Request that's being responded.</param>
	/// <param name="aData">MP4 data being sent</param>
	/// <param name="pReceiver">Receiver of this query</param>
		public void SetDesignMovie(
			string sRequestID, 
			string sDesignID,
			byte[] aData,
			GameObject pReceiver)
	{
		if (!this.isImageMaker)
		{
			return;
		}
		
		WWWForm formRequest = new WWWForm();
		formRequest.AddField("RequestUID", sRequestID);
		formRequest.AddField("DesignUID", sDesignID);
		// The movie is labelled video/mp4 and named after the design ID. Null data is not checked
		// here.
		formRequest.AddBinaryData("Data", aData, sDesignID, "video/mp4");

		formRequest.AddField("method", "SetDesignMovie");

		StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "SetDesignMovie", pReceiver));
	}

	
	/// <summary>
    /// Called when user adds a photo to a certain design.
    /// </summary>
    /// <param name="sDesignID">Design to receive the photo</param>
    /// <param name="aData">Picture data</param>
    /// <param name="pReceiver">Receiver of this query</param>
    public void AddDesignPhoto(string sDesignID, byte[] aData, byte[] aThumbnailData, GameObject pReceiver)
    {
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);

        if (this.application != EnuApplication.Maker3D)
        {
          formRequest.AddField("email", m_sUsername);
        }

        // user_id is added only while logged in, but the username, password and token fields are
        // sent in either case.
        if (m_bIsLoggedIn)
            formRequest.AddField("user_id", m_nUserID);
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        formRequest.AddField("DesignUID", sDesignID);
        formRequest.AddField("method", "AddDesignPhoto");
        formRequest.AddBinaryData("PhotoData", aData, sDesignID, "image/png");

        // The thumbnail is optional. The full photo is always attached as PNG.
        if (aThumbnailData != null)
            formRequest.AddBinaryData("ThumbnailData", aThumbnailData, sDesignID, "image/png");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "AddDesignPhoto", pReceiver));
    }

    /// <summary>
    /// Called when user removes a photo from being featured in a certain design.
    /// </summary>
    /// <param name="sDesignID">Design UID in case user is logged in</param>
    /// <param name="nDesignPhotoID">Design Photo ID to be removed</param>
    /// <param name="pReceiver">Receiver of this query</param>
    public void RemoveDesignPhoto(string sDesignID, int nDesignPhotoID, GameObject pReceiver)
    {
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);
        if (this.application != EnuApplication.Maker3D)
        {
            formRequest.AddField("email", m_sUsername);
        }
        if (m_bIsLoggedIn)
            formRequest.AddField("user_id", m_nUserID);
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        formRequest.AddField("DesignUID", sDesignID);
        formRequest.AddField("DesignPhotoUID", nDesignPhotoID);
        formRequest.AddField("method", "RemoveDesignPhoto");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "RemoveDesignPhoto", pReceiver));
    }

    /// <summary>
    /// Called when user wants to retrieve more photos from a certain design.
    /// </summary>
    /// <param name="sDesignID">Design to receive the photo</param>
    /// <param name="nLimit">How many photos are there to be retrieved</param>
    /// <param name="sPhotosToSkip">IDs of photos that are being shown already</param>
    /// <param name="pReceiver">Receiver of this query</param>
    public void GetMoreDesignPhotos(string sDesignID, int nLimit, string sPhotosToSkip, GameObject pReceiver)
    {
        // Credentials are sent only while logged in, so anonymous users can still page through
        // photos.
        WWWForm formRequest = new WWWForm();

        if (m_bIsLoggedIn)
        {
            string sToken = GetToken(false);
            string sTokenPass = m_sSessionToken;

            formRequest.AddField("username", m_sUsername);
            if (this.application != EnuApplication.Maker3D)
            {
                formRequest.AddField("email", m_sUsername);
            }
            formRequest.AddField("password", sTokenPass);
            formRequest.AddField("token", sToken);
            formRequest.AddField("user_id", m_nUserID);
        }
        formRequest.AddField("DesignUID", sDesignID);
        formRequest.AddField("Limit", nLimit);
        // PhotosToSkip is passed through unchanged. The caller is responsible for building the
        // list of IDs that are already shown.
        formRequest.AddField("PhotosToSkip", sPhotosToSkip);
        formRequest.AddField("method", "GetMoreDesignPhotos");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "GetMoreDesignPhotos", pReceiver));
    }

    /// <summary>
    /// Called when user chooses to accept a given design photo for being featured in a 
    /// given design.
    /// </summary>
    /// <param name="sDesignID">Design to receive the photo</param>
    /// <param name="nDesignPhotoID">Design Photo ID to be accepted for featuring the given design</param>
    /// <param name="pReceiver">Receiver of this query</param>
    public void AcceptDesignPhoto(string sDesignID, int nDesignPhotoID, GameObject pReceiver)
    {
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);
        if (this.application != EnuApplication.Maker3D)
        {
            formRequest.AddField("email", m_sUsername);
        }
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        formRequest.AddField("DesignUID", sDesignID);
        formRequest.AddField("DesignPhotoUID", nDesignPhotoID);
        formRequest.AddField("method", "AcceptDesignPhoto");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "AcceptDesignPhoto", pReceiver));
    }

	/// <summary>
    /// Called when user chooses to retrieve all his/her own designs, regardless
    /// of these designs being private.
    /// </summary>
    /// <param name="pReceiver">Receiver of this query</param>
    public void GetOwnedDesigns(GameObject pReceiver)
    {
        string sToken = GetToken(false);
        // Unlike the other requests here, the password field is an MD5 hash of the fresh token
        // joined to the session token rather than the raw session token. The token therefore has
        // to be fetched before the hash is built, and the two must be concatenated in this order
        // (token first) to give the same digest.
        string sTokenPass = GetMd5Hash(sToken + m_sSessionToken);

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);
        if (this.application != EnuApplication.Maker3D)
        {
            formRequest.AddField("email", m_sUsername);
        }
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        formRequest.AddField("tData", 1);
        // The app version is sent so the server can shape the list for this client build.
        // GetMatchingLevels sends it as well.
        formRequest.AddField("version", this.appVersion);
        if (m_bIsLoggedIn)
            formRequest.AddField("user_id", m_nUserID);
        formRequest.AddField("method", "GetOwnedDesigns");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "GetOwnedDesigns", pReceiver));
    }

    /// <summary>
    /// Calls the user has seen level up.
    /// </summary>
    /// <param name="pReceiver">Receiver.</param>
    public void UserHasSeenLevelUp(GameObject pReceiver)
    {
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);
        if (this.application != EnuApplication.Maker3D)
        {
            formRequest.AddField("email", m_sUsername);
        }
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        if (m_bIsLoggedIn)
            formRequest.AddField("user_id", m_nUserID);
        formRequest.AddField("method", "UserHasSeenLevelUp");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "UserHasSeenLevelUp", pReceiver));
    }

    /// <summary>
    /// Called when user chooses to search for a set of levels given some specifications.
    /// </summary>
    /// <param name="sSearchKeywords">Search Keywords, split by blank spaces</param>
    /// <param name="nDesignsType">Design type to be searched: 0: toy, 1: character, 2: levels, etc</param>
    /// <param name="nAuthorUID">User to which the search should be restricted (-1: no restrictions)</param>
    /// <param name="nMaxResults">Maximum amount of items to be returned</param>
    /// <param name="nOffset">Where the search should start from (result of random operation)</param>
    /// <param name="sOrderBy">Order by date, votes, followers or remixes</param>
    /// <param name="sScope">Search on the user library or on the cloud</param>
    /// <param name="bLiked">Flag to search liked levels or not</param>
    /// <param name="bFeatured">Flag to search featured levels or not</param>
    /// <param name="pReceiver">Receiver of this query</param>
    public void GetMatchingLevels(string sSearchKeywords, int nDesignsType, int nAuthorUID,
                                  bool fromMyDesigns, int nMaxResults, int nOffset, string sOrderBy,
                                  string sShowBy, string sScope, bool bLiked, bool bFeatured, GameObject pReceiver, string requestInfo = null, bool hallOfFame = false, int competitionId = -1)
    {
        WWWForm formRequest = new WWWForm();

        // Search works when no one is logged in. Only a logged-in user's query carries credentials
        // and user_id.
        if (m_bIsLoggedIn)
        {
            string sToken = GetToken(false);
            string sTokenPass = m_sSessionToken;

            formRequest.AddField("username", m_sUsername);
            if (this.application != EnuApplication.Maker3D)
            {
                formRequest.AddField("email", m_sUsername);
            }
            formRequest.AddField("password", sTokenPass);
            formRequest.AddField("token", sToken);
            formRequest.AddField("user_id", m_nUserID);
        }
        formRequest.AddField("Keywords", sSearchKeywords);
        formRequest.AddField("Limit", nMaxResults);
        formRequest.AddField("Offset", nOffset);
        formRequest.AddField("OrderBy", sOrderBy);
        formRequest.AddField("ShowBy", sShowBy);
        formRequest.AddField("Scope", sScope);
        formRequest.AddField("IsFavorited", bLiked.ToString());

        // IsFeatured is sent only when true. A false value leaves the field out rather than
        // sending "False".
        if (bFeatured)
        {
            formRequest.AddField("IsFeatured", bFeatured.ToString());
        }

        // A value of -1 means no restriction, and the field is omitted. The same sentinel applies
        // to nAuthorUID and competitionId below.
        if (nDesignsType != -1)
        {
            formRequest.AddField("Type", nDesignsType);
        }

        if (nAuthorUID != -1)
        {
            formRequest.AddField("OwnerUID", nAuthorUID);
        }
        
        // HallOfFame, like IsFeatured, is sent only when true.
        if (hallOfFame)
        {
            formRequest.AddField("HallOfFame", hallOfFame.ToString());
        }
        
        if (competitionId != -1)
        {
            formRequest.AddField("competitionId", competitionId);
        }

        formRequest.AddField("MyDesigns", fromMyDesigns.ToString());
        // GetData is always "False", so search results come without full design data. Use
        // GetDesignData or PreviewDesign to fetch the data.
        formRequest.AddField("GetData", "False");
        formRequest.AddField("ViewingPolicy", (int)this.m_eViewingPolicy);
        formRequest.AddField("tData", 1);
        formRequest.AddField("version", this.appVersion);
        formRequest.AddField("method", "GetMatchingLevels");

        // Search passes 20 and 2 as extra PerformQuery arguments, along with requestInfo.
        // requestInfo defaults to null when the caller gives none.
        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "GetMatchingLevels", pReceiver, 20, 2, requestInfo));
    }

    public void GetAdditionalDesignInfo(System.Collections.Generic.List<string> designIds, GameObject pReceiver)
    {
        WWWForm formRequest = new WWWForm();

        if (m_bIsLoggedIn)
        {
            string sToken = GetToken(false);
            string sTokenPass = m_sSessionToken;

            formRequest.AddField("username", m_sUsername);
            if (this.application != EnuApplication.Maker3D)
            {
                formRequest.AddField("email", m_sUsername);
            }
            formRequest.AddField("password", sTokenPass);
            formRequest.AddField("token", sToken);
            formRequest.AddField("user_id", m_nUserID);
        }
        // IDs are joined with commas, for example ["a","b"] becomes "a,b". An empty list sends an
        // empty string, and a null list throws before anything is sent.
        formRequest.AddField("designIds", string.Join(",", designIds.ToArray()));
        formRequest.AddField("method", "GetAdditionalDesignInfo");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "GetAdditionalDesignInfo", pReceiver));
    }

    public void GetClosestDesigns(string sSearchKeywords, int nMaxResults, int nOffset, bool bFollowed, Vector2 vLocation, GameObject pReceiver)
    {
        WWWForm formRequest = new WWWForm();
        // This branch sends credentials without user_id, unlike the other logged-in lookups.
        if (m_bIsLoggedIn)
        {
            string sToken = GetToken(false);
            string sTokenPass = m_sSessionToken;

            formRequest.AddField("username", m_sUsername);
            if (this.application != EnuApplication.Maker3D)
            {
                formRequest.AddField("email", m_sUsername);
            }
            formRequest.AddField("password", sTokenPass);
            formRequest.AddField("token", sToken);

        }
        formRequest.AddField("Keywords", sSearchKeywords);
        formRequest.AddField("Limit", nMaxResults);
        formRequest.AddField("Offset", nOffset);
        formRequest.AddField("FollowedUsers", bFollowed.ToString());
        // Coordinates are scaled by FLOAT_BETTER_PRECISION, rounded, and truncated to int, so the
        // server receives fixed-point integers. The scaling must match what the server divides by.
        // Large values can overflow the int cast.
        formRequest.AddField("Latitude", (int)Math.Round(vLocation.x * FLOAT_BETTER_PRECISION));
        formRequest.AddField("Longitude", (int)Math.Round(vLocation.y * FLOAT_BETTER_PRECISION));
        formRequest.AddField("method", "GetClosestDesigns");
        
        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "GetClosestDesigns", pReceiver));
    }

    /// <summary>
    /// Gets more data about a given design.
    /// </summary>
    /// <param name="sDesignID">Design id</param>
    /// <param name="pReceiver">Receiver</param>
    public void GetDesignData(string sDesignID, GameObject pReceiver)
    {
        WWWForm formRequest = new WWWForm();
        if (m_bIsLoggedIn)
        {
            string sToken = GetToken(false);
            string sTokenPass = m_sSessionToken;

            formRequest.AddField("username", m_sUsername);
            if (this.application != EnuApplication.Maker3D)
            {
                formRequest.AddField("email", m_sUsername);
            }
            formRequest.AddField("password", sTokenPass);
            formRequest.AddField("token", sToken);
            formRequest.AddField("user_id", m_nUserID);
        }
        formRequest.AddField("DesignUID", sDesignID);
        formRequest.AddField("GetDoodlerData", 1);
        formRequest.AddField("GetNewCharacterData", 1);
        formRequest.AddField("method", "GetDesignData");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "GetDesignData", pReceiver));
    }

    /// <summary>
    /// Updates the description of a design
    /// </summary>
    /// <param name="designId"></param>
    /// <param name="description"></param>
    /// <param name="pReceiver"></param>
    public void SubmitDesignDescription(string designId, string description, GameObject pReceiver)
    {
        WWWForm formRequest = new WWWForm();
        // When not logged in, only the design and description are sent, with no credentials and no
        // email field.
        if (m_bIsLoggedIn)
        {
            string sToken = GetToken(false);
            string sTokenPass = m_sSessionToken;

            formRequest.AddField("username", m_sUsername);
            formRequest.AddField("password", sTokenPass);
            formRequest.AddField("token", sToken);
            formRequest.AddField("user_id", m_nUserID);
        }
        formRequest.AddField("design_id", designId);
        formRequest.AddField("description", description);
        formRequest.AddField("method", "UpdateDesignDescription");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "UpdateDesignDescription", pReceiver));
    }

    /// <summary>
    /// Called when user chooses to purchase a given design.
    /// </summary>
    /// <param name="designUID">Design to be purchased</param>
    /// <param name="pReceiver">Receiver of this query</param>
    public void PurchaseDesign(string designUID, GameObject pReceiver)
    {
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);
        if (this.application != EnuApplication.Maker3D)
        {
          formRequest.AddField("email", m_sUsername);
        }
        if (m_bIsLoggedIn)
            formRequest.AddField("user_id", m_nUserID);
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        formRequest.AddField("originalUID", designUID);
        // The purchase carries the current sharing policy, so the copy is created with the local
        // user's setting.
        formRequest.AddField("SharingPolicy", (int)m_eSharingPolicy);
        formRequest.AddField("method", "PurchaseDesign");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "PurchaseDesign", pReceiver));
    }

    /// <summary>
    /// Called when user chooses to save a given design.
    /// </summary>
    /// <param name="sDesignID">Design data ID (filled in case it's a modification)</param>
    /// <param name="sParentID">Parent ID (filled only in case this is a fork)</param>
    /// <param name="sDisplayName">Design name chosen</param>
    /// <param name="sDescription">Design description</param>
    /// <param name="nCost">Design cost (set to 0 if it's a toy design)</param>
    /// <param name="nDesignType">Design type: 0 for toys, 1 for characters, 2 for level</param>
    /// <param name="sOtherData">Customised UI JSON example</param>
    /// <param name="aData">Design in Protobuf format</param>
    /// <param name="secondsSinceModification">The amount of time passed between design saves</param>
    /// <param name="pReceiver">Receiver of this query</param>
    /// <param name="sTags">Tags so that they can be saved at the unity side</param>
    public void SaveDesign(string sDesignID, string sParentID, string sDisplayName,
                           string sDescription, int nCost, int nDesignType, string sOtherData,
                           byte[] aData, byte[] aCameraData, int secondsSinceModification, string sTags,
                           bool bIsShared, bool bIsCustomisable, string sMeshesUsed, GameObject pReceiver)
    {
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);
        if (this.application != EnuApplication.Maker3D)
        {
            formRequest.AddField("email", m_sUsername);
        }
        if (m_bIsLoggedIn)
            formRequest.AddField("user_id", m_nUserID);
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        formRequest.AddField("DesignUID", sDesignID);
        // ParentUID is omitted only for an empty string. A null parent ID is not equal to
        // string.Empty, so it falls through to AddField.
        if (sParentID != string.Empty)
            formRequest.AddField("ParentUID", sParentID);
        formRequest.AddField("DisplayName", sDisplayName);
        formRequest.AddField("Description", sDescription);
        formRequest.AddField("Cost", nCost);
        formRequest.AddField("SecondsSinceModification", secondsSinceModification);
        formRequest.AddField("Tags", sTags);
        formRequest.AddField("IsShared", bIsShared.ToString());
        formRequest.AddField("IsCustomisable", bIsCustomisable.ToString());
        formRequest.AddField("Type", nDesignType);
        formRequest.AddField("OtherData", sOtherData);
        formRequest.AddField("MeshesUsed", sMeshesUsed);

        // Design data is optional. When aData is null the Data field is left out, which lets a
        // save update metadata only.
        if (aData != null)
            formRequest.AddField("Data", System.Convert.ToBase64String(aData));

        // Camera data is always Base64-encoded and has no null check. Convert.ToBase64String
        // throws on null, so callers must always pass an array.
        formRequest.AddField("CameraData", System.Convert.ToBase64String(aCameraData));

		// Only Maker3D sends the sharing policy with a save.
		if (this.application == EnuApplication.Maker3D)
		{
			formRequest.AddField("SharingPolicy", (int)m_eSharingPolicy);
		}

        formRequest.AddField("method", "SaveDesign");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "SaveDesign", pReceiver));
    }

    /// <summary>
    /// Updates the status of the user's challenge for a given design
    /// </summary>
    /// <param name="designId"> Design involved in the challenge </param>
    /// <param name="status"> New challenge status </param>
    /// <param name="challengeId"> Challenge being updated </param>
    public void UpdateUserChallenge(string designId, string status, int challengeId, GameObject pReceiver = null)
    {
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);
        // user_id is sent here whether or not a user is logged in, unlike most requests.
        formRequest.AddField("user_id", m_nUserID);
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        formRequest.AddField("designId", designId);
        formRequest.AddField("status", status);
        formRequest.AddField("challengeId", challengeId);
        formRequest.AddField("method", "UpdateUserChallenge");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "UpdateUserChallenge", pReceiver));
    }

    /// <summary>
    /// Adds or removes tags to a design in the Cloud
    /// </summary>
    /// <param name="adding"> Flags whether to add or remove the tags </param>
    /// <param name="sTags"> String containing all tags </param>
    public void AddOrRemoveTags(bool adding, string sDesignID, string sTags, bool bIsShared, GameObject pReceiver)
    {
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);
        if (this.application != EnuApplication.Maker3D)
        {
            formRequest.AddField("email", m_sUsername);
        }
        if (m_bIsLoggedIn)
            formRequest.AddField("user_id", m_nUserID);
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        formRequest.AddField("DesignUID", sDesignID);
        formRequest.AddField("IsShared", bIsShared.ToString());
        formRequest.AddField("Tags", sTags);
        formRequest.AddField("Adding", adding.ToString());
        formRequest.AddField("method", "AddOrRemoveTags");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "AddOrRemoveTags", pReceiver));
    }

    /// <summary>
    /// Updates the color variations, whenever the user changes colors of a certain design
    /// </summary>
    /// <param name="sDesignID">Design data ID (filled in case it's a modification)</param>
    /// <param name="sModificationDate"> Invalidation date of this update </param>
    /// <param name="nColorWheels"> Wheels color </param>
    /// <param name="nColorBearings"> Bearings color </param>
    /// <param name="nColorTrucks"> Trucks color </param>
    /// <param name="nColorBushings"> Bushings color </param>
    /// <param name="nColorBase"> The skin color for Base </param>
    /// <param name="pReceiver">Receiver of this query</param>
    public void UpdateModelColors(string sDesignID, string sModificationDate, int nColorWheels,
                                  int nColorBearings, int nColorTrucks, int nColorBushings,
                                  int nColorBase, GameObject pReceiver)
    {
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        formRequest.AddField("DesignUID", sDesignID);
        // ModificationDate is omitted only for an empty string, so the server can tell that no
        // invalidation date was given. A null value is still passed to AddField.
        if (sModificationDate != string.Empty)
            formRequest.AddField("ModificationDate", sModificationDate);
        formRequest.AddField("ColorWheels", nColorWheels);
        formRequest.AddField("ColorBearings", nColorBearings);
        formRequest.AddField("ColorTrucks", nColorTrucks);
        formRequest.AddField("ColorBushings", nColorBushings);
        formRequest.AddField("ColorBase", nColorBase);
        formRequest.AddField("method", "UpdateModelColors");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "UpdateModelColors", pReceiver));
    }

    /// <summary>
    /// Updates the geo-position of a certain trigger / portal, in a certain given design
    /// </summary>
    /// <param name="sDesignID"></param>
    /// <param name="nLatitude"></param>
    /// <param name="nLongitude"></param>
    /// <param name="pReceiver">Receiver of this query</param>
    public void UpdateTriggerLocation(string sDesignID, int nLatitude, int nLongitude, string sModificationDate, GameObject pReceiver)
    {
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        formRequest.AddField("DesignUID", sDesignID);
        // Latitude and longitude arrive as integers that are already scaled. This method does no
        // conversion, so callers must scale them the same way GetClosestDesigns does.
        formRequest.AddField("Latitude", nLatitude);
        formRequest.AddField("Longitude", nLongitude);
        if (sModificationDate != string.Empty)
            formRequest.AddField("ModificationDate", sModificationDate);
        formRequest.AddField("method", "UpdateTriggerLocation");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "UpdateTriggerLocation", pReceiver));
    }

    /// <summary>
    /// Export a given design to STL
    /// </summary>
    /// <param name="sDesignID"></param>
    /// <param name="sEmail">Email.</param>
    /// <param name="pReceiver">Receiver of this query</param>
    public void ExportDesignToSTL(string sDesignID, string sEmail, GameObject pReceiver)
    {
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;
        // With no recorded purchase an empty purchase token is sent, so the field is always
        // present.
        string purchaseToken = MakerAssets.Instance.lastPurchase == null ? string.Empty : MakerAssets.Instance.lastPurchase.Token;
                
        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        if (m_bIsLoggedIn)
            formRequest.AddField("user_id", m_nUserID);
        formRequest.AddField("DesignUID", sDesignID);
        formRequest.AddField("ReceiverEmail", sEmail);
	    formRequest.AddField("PurchaseToken", purchaseToken);
        formRequest.AddField("method", "ExportDesignToSTL");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "ExportDesignToSTL", pReceiver));
    }

    /// <summary>
    /// Gets the price of delivery.
    /// </summary>
    /// <param name="sCountry">S country.</param>
    /// <param name="pReceiver">Receiver.</param>
    public void GetDeliveryPrice(string sCountry, GameObject pReceiver)
    {
        // Credentials are sent without a login check. The server decides whether an anonymous
        // delivery quote is allowed.
        string sToken = GetToken(false);
        string sTokenPass = m_sSessionToken;

        WWWForm formRequest = new WWWForm();
        formRequest.AddField("username", m_sUsername);
        formRequest.AddField("password", sTokenPass);
        formRequest.AddField("token", sToken);
        formRequest.AddField("country", sCountry);
        formRequest.AddField("method", "GetDeliveryPrice");

        StartCoroutine(PerformQuery(m_sServiceUrl, formRequest, "GetDeliveryPrice", pReceiver));
    }
}
