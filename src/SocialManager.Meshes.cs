/*
 * Builds and sends the mesh-related server requests and downloads mesh and STL files to local
 * storage. Most public methods share one pattern: they fill a WWWForm with the login fields from
 * this class's session state, add request-specific fields and a "method" name, then start
 * PerformQuery against m_sServiceUrl with a receiver GameObject for the reply.
 * GetMeshFileCoroutine is different: it fetches a file straight from m_sApplicationServerAddress,
 * reports progress through the shared downloadProgressBar, and writes the bytes to disk. It then
 * hands the result to the shape, importer or design-loading code that is waiting for it.
 * Cancelling works through the shared _abortMesh flag, which the Cancel methods set and each
 * running download checks on every polling pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using SmartLocalization;

/// <summary>
/// Class to ingerface to website JSON REST API using JsonFx module
/// </summary>
public partial class SocialManager : MonoBehaviour 
{
	// edit the simple properties of a Mesh
	public void EditMesh(string sMeshID, string sMeshName, string description, int cost, string sTags, string source_link, byte[] aData, bool updateLanguageCode, GameObject pReceiver)
	{
		// calculate the current token
		string tokencode 	= GetToken();
		// The "password" form field carries the current session token, not a password the user
		// typed. Every authenticated request in this file follows the same rule.
		string password 	= m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		// For every application except Maker3D, the username is also sent under "email". The same
		// check recurs in most requests below.
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		// user_id is added only while logged in, so a logged-out call still sends username,
		// password and token but no user id.
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		form.AddField("password",password);
		form.AddField("token",tokencode);
		form.AddField("MeshUID",sMeshID);
		form.AddField("DisplayName", sMeshName);
		form.AddField("source_link", source_link);
		form.AddField("Tags", sTags); // csv of tags
		if (aData != null)
		{
			// Raw mesh bytes are Base64-encoded into an ordinary text field rather than sent as
			// binary form data, so the payload grows by about a third. For example, 3000 bytes
			// become 4000 characters.
			form.AddField("Data", System.Convert.ToBase64String(aData));
		}
		if (updateLanguageCode == true)
		{
			form.AddField("update_language",1);
		}
		// A cost of -1 leaves the field out of the form, and an empty description is left out as
		// well. Any other value, including 0, is sent.
		if (cost != -1)
		{
			form.AddField("cost",cost);
		}
		if(description != string.Empty)
		{
			form.AddField("description", description);
		}
		
		form.AddField ("method","EditMesh");
		
		// The fifth PerformQuery argument is 300 when a data payload is attached and 20 otherwise.
		// The trailing 3 is passed only by this request.
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "EditMesh", pReceiver, aData!=null?300:20, 3));
	}

	/// <summary>
	/// Sends the mesh's display name rather than its UID, so the server picks the mesh by name.
	/// </summary>
	public void DeleteMeshByName(string sMeshName, GameObject pReceiver) {
		// calculate the current token
		string tokencode = GetToken();
		string password = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		if (m_bIsLoggedIn) {
			form.AddField("user_id", m_nUserID);
		}
		form.AddField("password", password);
		form.AddField("token", tokencode);
		form.AddField("DisplayName", sMeshName);
		
		form.AddField ("method", "DeleteMeshByName");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "DeleteMeshByName", pReceiver));
	}

    public void DeleteMeshIfNotUsed(string sMeshUID, GameObject pReceiver)
    {
        // Only the mesh UID and method name are sent; no username, token or user id is added to
        // this form.
        WWWForm form = new WWWForm();
        form.AddField("MeshUID", sMeshUID);
        form.AddField("method", "DeleteMeshIfNotUsed");

        StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "DeleteMeshIfNotUsed", pReceiver));
    }
	
	public void AddOrRemoveMeshTags(bool adding, string sMeshID, string sTags, GameObject pReceiver)
	{
		string tokencode = GetToken();
		string password = m_sSessionToken;

		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		form.AddField("password", password);
		form.AddField("token", tokencode);
		// bool.ToString gives "True" or "False", so the server receives those exact strings rather
		// than 1 or 0.
		form.AddField ("adding",adding.ToString());
		form.AddField("MeshUID", sMeshID);
		// sTags is passed through unchanged as one comma-separated string; this method does not
		// split, trim or check it.
		form.AddField("Tags", sTags); // comma separated
		form.AddField ("method","AddOrRemoveMeshTags");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "AddOrRemoveMeshTags", pReceiver));
	}

	public void RemoveMeshTagByUser(string tagText, GameObject pReceiver) {
		// calculate the current token
		string tokencode 	= GetToken();
		string password 	= m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		// Unlike most requests here, user_id is sent whether or not m_bIsLoggedIn is set.
		form.AddField("user_id", m_nUserID);
		form.AddField("password",password);
		form.AddField("token",tokencode);
		form.AddField("tagText", tagText);
		
		form.AddField ("method","RemoveMeshTagByUser");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "RemoveMeshTagByUser", pReceiver));
	}
	
	// set the stored image for this mesh
	public void SetMeshPicture(string sMeshID, byte[] aData, GameObject pReceiver)
	{
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		// No user_id is sent here, even when logged in.
		form.AddField("password",password);
		form.AddField("token",tokencode);
		form.AddField("MeshUID",sMeshID);
		// The image goes as binary form data under "ImageData", using the mesh ID as the file name
		// and image/jpg as the content type.
		form.AddBinaryData("ImageData",aData, sMeshID, "image/jpg");
		
		form.AddField ("method","SetMeshPicture");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "SetMeshPicture", pReceiver));
	}
	
	public void AddMeshToDrawer(string sMeshID, EnuDesignType eDesignType, GameObject pReceiver)
	{
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		form.AddField("password",password);
		form.AddField("token",tokencode);
		form.AddField("MeshUID",sMeshID);
		// ToyDesigner designs add IsToyDesigner=1 and Voxel designs add IsVoxel=1. Any other
		// design type sends neither flag.
		if (eDesignType == EnuDesignType.ToyDesigner) {
			form.AddField("IsToyDesigner", 1);
		} else if (eDesignType == EnuDesignType.Voxel) {
			form.AddField("IsVoxel", 1);
		}
		form.AddField ("method","AddMeshToDrawer");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "AddMeshToDrawer", pReceiver));
	}
	
	public void RemoveMeshFromDrawer(string sMeshID, EnuDesignType eDesignType, GameObject pReceiver)
	{
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		form.AddField("password",password);
		form.AddField("token",tokencode);
		form.AddField("MeshUID",sMeshID);
		// Only ToyDesigner sets a flag on removal. A Voxel design gets no IsVoxel field here,
		// unlike AddMeshToDrawer.
		if (eDesignType == EnuDesignType.ToyDesigner) {
			form.AddField("IsToyDesigner", 1);
		}
		form.AddField ("method","RemoveMeshFromDrawer");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "RemoveMeshFromDrawer", pReceiver));
	}

	public void GetShapePacks(EnuDesignType designType, GameObject pReceiver)
	{
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		form.AddField("password",password);
		form.AddField("token",tokencode);
		// Maps the design type to a numeric pack type: Voxel gives 1, Hero gives 2, and every
		// other type gives 0.
		form.AddField("pack_type", designType == EnuDesignType.Voxel ? 1 : (designType == EnuDesignType.Hero ? 2 : 0));
		form.AddField ("method","GetShapePacks");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "GetShapePacks", pReceiver));
	}
	
	public void GetMeshInfoForCategory(string category, bool shapeExplorer, GameObject pReceiver)
	{
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		form.AddField("password",password);
		form.AddField("token",tokencode);
		// shapeExplorer is sent only as 1 when true; when false the field is left out entirely.
		if (shapeExplorer) {
			form.AddField ("shapeExplorer", 1);
		}
		form.AddField("category", category);
		form.AddField ("method","GetMeshInfoForCategory");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "GetMeshInfoForCategory", pReceiver));
	}
	
	/// <summary>
	/// Builds the same fields as GetMeshInfoForCategory; only the method name differs.
	/// </summary>
	public void GetMeshInfoForHeroCategory(string category, bool shapeExplorer, GameObject pReceiver)
	{
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		form.AddField("password",password);
		form.AddField("token",tokencode);
		if (shapeExplorer) {
			form.AddField ("shapeExplorer", 1);
		}
		form.AddField("category", category);
		form.AddField ("method","GetMeshInfoForHeroCategory");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "GetMeshInfoForHeroCategory", pReceiver));
	}
	
	/// <summary>
	/// Builds the same fields as the other category queries, under the voxel method name.
	/// </summary>
	public void GetMeshInfoForVoxelCategory(string category, bool shapeExplorer, GameObject pReceiver)
	{
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		form.AddField("password",password);
		form.AddField("token",tokencode);
		if (shapeExplorer) {
			form.AddField ("shapeExplorer", 1);
		}
		form.AddField("category", category);
		form.AddField ("method","GetMeshInfoForVoxelCategory");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "GetMeshInfoForVoxelCategory", pReceiver));
	}
	
	public void GetMeshForLuckyDip(EnuDesignType designType, GameObject pReceiver, string forcedMeshId = "")
	{
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		form.AddField("password",password);
		form.AddField("token",tokencode);
		// Voxel and Hero each add their own flag, and any other type adds neither. The pattern
		// matches the pack_type mapping in GetShapePacks.
		if (designType == EnuDesignType.Voxel) {
			form.AddField ("isVoxelMesh", 1);
		} else if (designType == EnuDesignType.Hero) {
			form.AddField ("isHeroMesh", 1);
		}
		// The default empty forcedMeshId leaves the field out, so the server receives the request
		// without a forced mesh.
		if (forcedMeshId != string.Empty) {
			form.AddField("forcedMeshId", forcedMeshId);
		}
		form.AddField ("method","GetMeshForLuckyDip");
		
		// Passes 60 as the extra PerformQuery argument. GetMeshInfoOnLogin, GetBasicMeshInfo and
		// GetMeshData also pass their own values.
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "GetMeshForLuckyDip", pReceiver, 60f));
	}
	
	public void GetMeshTopDesignsAndRelated(string meshId, int packId, string internalCategory, GameObject pReceiver)
	{
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		form.AddField("password",password);
		form.AddField("token",tokencode);
		// Each filter is optional. An empty meshId, a packId of -1 or an empty internalCategory is
		// left out of the form.
		if (meshId != string.Empty) {
			form.AddField("meshId", meshId);
		}
		if (packId != -1) {
			form.AddField("packId", packId);
		}
		if (internalCategory != string.Empty) {
			form.AddField("internalCategory", internalCategory);
		}
		form.AddField ("method","GetMeshTopDesignsAndRelated");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "GetMeshTopDesignsAndRelated", pReceiver));
	}
	
	public void GetMeshInfoOnLogin(GameObject pReceiver)
	{
		// PlayerPrefs.GetString returns an empty string when the key has never been set, and this
		// method only reads the key. Nothing in this file writes it.
		string latestMeshInfoDate = PlayerPrefs.GetString("LastMeshInfoUpdateForCurrentUser"); // last time we ran this query for this user
		DateTime historyDate = DateTime.MinValue;
		// TryParse leaves historyDate at DateTime.MinValue when parsing fails. A stored string
		// that is not a date therefore still sends a sinceDate, carrying MinValue's text.
		DateTime.TryParse(latestMeshInfoDate, out historyDate);

		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		form.AddField("password",password);
		form.AddField("token",tokencode);
		// With no stored date, sinceDate is omitted entirely rather than sent as an empty value.
		if (latestMeshInfoDate != string.Empty) {
			// The date is formatted with DateTime.ToString(), so its text follows the device's
			// current culture settings.
			form.AddField("sinceDate", historyDate.ToString());
		}
		form.AddField ("method","GetMeshInfoOnLogin");

		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "GetMeshInfoOnLogin", pReceiver, 60f));
	}
	
	public void GetBasicMeshInfo(List<string> meshIds, GameObject pReceiver)
	{
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		form.AddField("password",password);
		form.AddField("token",tokencode);
		// The IDs are joined with commas. For example, ["a1","b2"] becomes "a1,b2", and an empty
		// list sends an empty string. A null list throws before anything is sent.
		form.AddField("meshIds", String.Join(",", meshIds.ToArray()));
		form.AddField ("method","GetBasicMeshInfo");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "GetBasicMeshInfo", pReceiver, 60f));
	}
	
	public void UnlockShapes(List<string> meshIds, int cost, GameObject pReceiver)
	{
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		form.AddField("password",password);
		form.AddField("token",tokencode);
		// Uses the same comma join as GetBasicMeshInfo, together with one total cost for the whole
		// batch.
		form.AddField("meshIds", String.Join(",", meshIds.ToArray()));
		form.AddField("cost", cost);
		form.AddField ("method","UnlockShapes");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "UnlockShapes", pReceiver));
	}
	
	// no callbacks -- if this throws error it is a PROBLEM
	public void GetMeshesToSync(string sOwnedMeshIDs)
	{
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		// user_id and username are always sent here. The reply goes to HandleSocialEvents'
		// GameObject rather than a caller-supplied receiver.
		form.AddField("user_id", m_nUserID);
		form.AddField("password",password);
		form.AddField("token",tokencode);
		form.AddField("MeshIDs", sOwnedMeshIDs);
		form.AddField ("method","GetMeshesToSync");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "GetMeshesToSync", HandleSocialEvents.Instance.gameObject));
	}
	
	// calling server to get missing meshes
	public void GetMissingMeshes(bool bInGroups, string sDesignID, string sMissingIDs, GameObject pReceiver, bool data = true)
	{
		// does this design load dynamically?
		if ( bInGroups ) {

			// When bInGroups is true, no request is made and no receiver is notified.
			return;
		
		} else {
		
			WWWForm form = new WWWForm();
			
			form.AddField("DesignUID",sDesignID);
			form.AddField ("MeshIDs",sMissingIDs);
			// The current SmartLocalization language code and the app version are sent, with no
			// login fields.
			form.AddField ("language", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
			form.AddField ("version", appVersion);
			form.AddField ("method","GetMissingMeshes");
			
			// The extra PerformQuery argument is 100000 when ProductCreator.saveDefaultMeshData is
			// set, otherwise 180.
			StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "GetMissingMeshes", pReceiver, ProductCreator.saveDefaultMeshData?100000:180));
		}
	}
	
	public void GetMatchingMeshes(string sSearchKeywords, int type, int nMaxResults, int nOffset, bool bGetOwnedMeshes, GameObject pReceiver)
	{
		// define form
		WWWForm form = new WWWForm();
		
		// add credentials
		if (m_bIsLoggedIn)
		{
			// calculate the current token
			string tokencode = GetToken();
			string password  = m_sSessionToken;
			
			// Credentials are added only when logged in, so a logged-out search runs with no
			// identity fields at all.
			form.AddField("username", m_sUsername);
			if (application != EnuApplication.Maker3D) {
				form.AddField("email", m_sUsername);
			}
			form.AddField("password",password);
			form.AddField("token",tokencode);
			form.AddField("user_id", m_nUserID);
			
		}
		else
		{	
			// if we're not logged in then we cannot request owned results
			bGetOwnedMeshes = false;
		}
		
		// add the keywords
		form.AddField("Keywords", sSearchKeywords);
		
		// add the limits
		form.AddField("Limit", nMaxResults);
		// Limit and Offset let callers page through results. For example, a limit of 20 with
		// offset 40 asks for the third page of twenty.
		form.AddField("Offset", nOffset);
		
		// add the owned search
		form.AddField("Owned", bGetOwnedMeshes?1:0);
		
		// should we limit the type?
		form.AddField("Type", type);
		
		// do not show objects that are already in the drawer
		form.AddField("SkipInDrawer", 0);

		// popularAndMyTags is always sent as 1; no parameter controls it.
		form.AddField("popularAndMyTags", 1);

		// this request
		form.AddField ("method","GetMatchingMeshes");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "GetMatchingMeshes", pReceiver));
	}
	
	// does not require login, returns the details for a specific mesh
	public void GetMeshData(string sMeshID, GameObject pReceiver)
	{
		// define form
		WWWForm form = new WWWForm();
		
		// add credentials
		if (m_bIsLoggedIn)
		{
			// calculate the current token
			string tokencode = GetToken();
			string password  = m_sSessionToken;
			
			// Credentials are optional here; logged-out callers still get a request carrying only
			// MeshUID and the method name.
			form.AddField("username", m_sUsername);
			if (application != EnuApplication.Maker3D) {
				form.AddField("email", m_sUsername);
			}
			form.AddField("password",password);
			form.AddField("token",tokencode);
			form.AddField("user_id", m_nUserID);
			
		}
		
		// add the meshID
		form.AddField("MeshUID", sMeshID);
		
		// this function
		form.AddField ("method","GetMeshData");
		
		// Passes 240 as the extra PerformQuery argument.
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "GetMeshData", pReceiver, 240f));
	}

	public void GetMeshFile(string meshUID, bool importingMesh = false, bool loadingDesign = false, bool designDownload = false)
	{
		// Starts the download coroutine and returns at once. The caller learns of completion only
		// through the side effects at the end of GetMeshFileCoroutine.
		StartCoroutine(GetMeshFileCoroutine(meshUID, importingMesh, loadingDesign, designDownload));
	}

	// does not require login
	public IEnumerator GetMeshFileCoroutine(string uid, bool importingMesh = false, bool loadingDesign = false, bool designDownload = false)
	{		
		// path to query
		var location = m_sApplicationServerAddress;
		// Files are bucketed by the first two characters of the UID. For example, "ab12cd"
		// resolves to "stl/ab/ab12cd.stl" for a design download, or "stl/mesh/ab/ab12cd.msh"
		// otherwise. A UID shorter than two characters makes Substring throw.
		location += designDownload ? 
			("stl/" + uid.Substring(0, 2) + "/" + uid + ".stl") :	// designDownload
			("stl/mesh/" + uid.Substring(0, 2) + "/" + uid + ".msh");// mesh file

		// importing a mesh
		if ( importingMesh ) {
			// Imports reuse the importer's own progress bar. Otherwise a popup is created only
			// when no bar exists yet and this is not an STL download, so concurrent mesh downloads
			// share a single bar.
			downloadProgressBar = MeshImporter.Instance.loadingProgressBar;
		} else if ( downloadProgressBar == null && !designDownload ) {
			if ( loadingDesign ) {
				// Each popup's cancel button is wired to the matching Cancel method, and that
				// method stops the download by setting _abortMesh.
				downloadProgressBar = PopupManager.CreateUploadProgressBar(
					ReferenceManagerSplash.Instance.popupsCamera.gameObject,
					LanguageManager.Instance.GetTextValue("ProgressBarLoadingDesign"),
					CancelLoadDesign).GetComponent<UploadProgressBar>();
			} else {
				downloadProgressBar = PopupManager.CreateUploadProgressBar(
					ReferenceManagerSplash.Instance.popupsCamera.gameObject,
					LanguageManager.Instance.GetTextValue("ProgressBarAddingShape"),
					CancelAddShape).GetComponent<UploadProgressBar>();
			}
		}
		
		// get data from an absolute file
		WWW www = new WWW(location);
		
		// record request
		if (designDownload) {
			// STL downloads and mesh downloads are tracked in separate lists. Only the mesh list
			// feeds the progress averaging and the completion check below.
			_activeSTLDownloads.Add(www);
		} else {
			_activeMeshDownloads.Add(www);
		}
		
		// wait for the file to finish downloading
		while (!www.isDone) {
			// we logged out so stop
			if (!HandleSocialEvents.Instance.isLoggedIn) {
				// Logging out is treated the same as a cancel for every download that is still
				// polling.
				_abortMesh = true;
			}

			// cancel download
			if (_abortMesh || (loadingDesign && !DesignManager.Instance.gettingMeshesForDesign)) {
				_abortMesh = true;
				// Disposing the request and breaking leaves the loop with _abortMesh still true.
				// The failure branch below relies on that flag to skip writing any file.
				www.Dispose();
				break;
			}
						
			if (downloadProgressBar) {
				// only one download so assign to the main
				if(_activeMeshDownloads.Count == 1) {
					// With one mesh download, the bar shows its progress directly.
					downloadProgressBar.sliderValue = www.progress;
				} else if (_activeMeshDownloads.IndexOf(www) == 0) { // or the like the first
					
					// add up all progresses
					float progress = 0;
					foreach(WWW download in _activeMeshDownloads) {
						progress += download.progress;
					}
					
					// The bar shows the mean progress of all active mesh downloads. For example,
					// two downloads at 0.4 and 0.8 show 0.6.
					progress = progress/_activeMeshDownloads.Count;
					downloadProgressBar.sliderValue = progress;
				}
			}
			
			// Progress and cancel conditions are checked every tenth of a second rather than every
			// frame.
			yield return new WaitForSeconds(0.1f);
		}
		
		// destroy the progress bar here
		bool complete = _activeMeshDownloads.Count == 1 || designDownload;
		if (importingMesh) {
			// The importer's bar is only hidden, because it belongs to MeshImporter.
			downloadProgressBar.gameObject.SetActive(false);
		} else if (complete && downloadProgressBar != null) {
			// lifetime of this object is now controlled by the progress bar
			downloadProgressBar.DeleteMe();
		}
		
		// no file
		if (_abortMesh || www.error != null) {
			
			// abort
			if (_abortMesh) {
				// An abort is reported ahead of any network error, since a disposed request may
				// also carry an error.
				UnityEngine.Debug.Log( "aborted downloading mesh" );
			} else {
				// failed to get asset, likely not added to DB
				UnityEngine.Debug.Log( "Failed to get .msh file from " + location );
			}
			
			// Clearing the flag here lets the next download run. Any other download still polling
			// when the flag was set also sees it and stops.
			_abortMesh = false;
			
		} else if (designDownload) {

			// create a FileInfo object that references a nonexistent file.
			FileInfo fi = new FileInfo(MakerAssets.PATH_DESIGNS + uid + ".stl");

			// Create the file.
			FileStream fWrite = fi.OpenWrite();
			// OpenWrite does not truncate an existing file, so the length is reset to zero first.
			// Without this, a shorter download would leave old trailing bytes in the file.
			fWrite.SetLength (0);
			fWrite.Flush();

			// write data
			fWrite.Write(www.bytes, 0, www.bytes.Length);

			// Close file
			fWrite.Close();

			// Notification
			string designTitle = DesignManager.Instance.GetDesign(uid).title;
			// The in-app notification uses the design's title and the saved STL path, so the
			// design must be known to DesignManager.
			NotificationsManager.Instance.AddInAppNotification(-97, "design_stl_ready", string.Empty, designTitle + " stl is ready", string.Empty, uid, string.Empty, string.Empty, string.Empty, 0, false, MakerAssets.PATH_DESIGNS + uid + ".stl");
		} else {

			// create a FileInfo object that references a nonexistent file.
			FileInfo fi = new FileInfo(MakerAssets.PATH_MESHES + uid + ".msh");
		
			// Create the file.
			FileStream fWrite = fi.OpenWrite();
			// The same truncation as for STL files applies to the .msh cache.
			fWrite.SetLength (0);
			fWrite.Flush();
			
			// write data
			fWrite.Write(www.bytes, 0, www.bytes.Length);
			
			// Close file
			fWrite.Close();
			
			// now that we know the file is here, if we don't have the meta data then download it now
			DataModelMesh meshData = MeshManager.Instance.GetMeshData(uid);
			
			// if we have NO data or that data is missing base data then we will need to load it
			if (meshData != null && !meshData.isBaseDataLoaded) {
				// Metadata is requested only for a mesh DesignManager-side data already knows
				// about that lacks its base data. A null meshData triggers no request here.
				meshData.GetBaseData();
			}
			
			// finish a custom add mesh action
			if ( MeshImporter.Instance.panel.activeSelf ) {
				// The importer is told only when its panel is open, it is waiting on this exact
				// UID, and metadata for the mesh exists.
				if ( MeshImporter.Instance.IsWaitingOnMesh(uid) ) {
					if ( meshData != null ) {
						MeshImporter.Instance.OnMeshDataReceived();
					}
				}
			} 
			
			// finish a custom add mesh action for toyDesigner and voxel
			if (ShapeManager.Instance.shapeToAdd == uid && ShapeManager.Instance.GetDesign() != null) {
				// A pending shape add is completed based on the design type. Voxel designs capture
				// the mesh into the world. A ToyDesigner design with an occupied, selected
				// attachment point replaces that shape. Any other case adds and selects the shape
				// at the origin.
				if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel) {
					StartCoroutine(Singleton<World>.Instance.AddCapture(meshData));
				} else if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.ToyDesigner &&
				           ShapeManager.Instance.selectedAttachmentPoint != null && ShapeManager.Instance.ShapeAtPosition(ShapeManager.Instance.selectedAttachmentPoint.transform.position) != null) {
					ShapeManager.Instance.ReplaceShape(uid);
				} else {
					ShapeManager.Instance.AddAndSelectShape(Vector3.zero, uid, true, ShapeManager.Instance.shouldStackOnOtherShapes);
				}
				// Clearing shapeToAdd stops a later download of the same UID from adding the shape
				// a second time.
				ShapeManager.Instance.shapeToAdd = string.Empty;
			}
			
			// finish a design load action
			if ((complete && DesignManager.Instance.gettingMeshesForDesign)) {
				if(Instance.isImageMaker) {
					ProductCreator.Instance.FinishLoadingDesign();
				} else {
					DesignManager.Instance.FinishLoadingDesign();
				}
			}
		}

		// cleanup tracking
		if (designDownload) {
			// Removal happens last, after every branch including aborts, so the completion count
			// above still included this request when it was checked.
			_activeSTLDownloads.Remove(www);
		} else {
			_activeMeshDownloads.Remove(www);
		}
	}

	public void CancelAddShape() {
		// Clearing shapeToAdd as well means a download that does finish will not add the shape.
		_abortMesh = true;
		ShapeManager.Instance.shapeToAdd = string.Empty;
	}
	
	public void CancelLoadDesign() {
		// Clearing gettingMeshesForDesign makes every design-load download leave its loop on its
		// next check, and it also blocks the FinishLoadingDesign call.
		_abortMesh = true;
		
		// destroy a loading popup - bug #11102
		DesignManager.Instance.gettingMeshesForDesign = false;
		
		// Whether the cancelled design came from the My Designs gallery decides which screen the
		// user is returned to.
		bool designWasMyDesign = DesignManager.Instance.currentGallery == DesignManager.Instance.buttonMyDesigns;
		EventManager.EnableHomeScreenCameras(true, designWasMyDesign);
		
		if (designWasMyDesign) { // bug 10747: You need to be “put back” on the myDesigns gallery and MyProfile not Discover
			// The order matters: the profile master panel is shown and its settings hidden before
			// the My Designs view is selected and its speech bubble prompts for a design.
			UserSettings.Instance.OnShowProfileMasterPanelClicked();
			UserSettings.Instance.OnHideProfileSettingsClicked();

			UserSettings.Instance.buttonProfile.ChangeSelection(false);
			UserSettings.Instance.OnShowMyDesignsClicked(false);
			UserSettings.Instance.speechBubbleMyDesigns.SaySomething("SelectDesign", string.Empty);
			DesignManager.Instance.ShowSelectedGalleryItem(false);
		} else {
			// For any other gallery, the gallery flag is cleared and the selected item is shown
			// only when a design is still selected.
			DesignManager.Instance.designFromGallery = false;
			if (DesignManager.Instance.selectedDesign != null) {
				DesignManager.Instance.ShowSelectedGalleryItem(false);
			}
		}
	}

	public void CancelMeshImport() {
		// Only sets the shared abort flag; the import's own progress bar is hidden when the
		// coroutine leaves its loop.
		_abortMesh = true;
	}
	
	public void SavedFreePrintVoucher(GameObject pReceiver)
	{
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		// user_id and username are always sent, without the login check or the email field.
		form.AddField("user_id", m_nUserID);
		form.AddField("password",password);
		form.AddField("token",tokencode);
		form.AddField ("method","SavedFreePrintVoucher");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "SavedFreePrintVoucher", pReceiver));
	}
	
	/// <param name="sMeshIDs">Comma separated list of mesh IDs</param>
	/// <param name="pReceiver">Object that receives the result.</param>
	public void MakeMeshesPublic(string sMeshIDs, GameObject pReceiver)
	{
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		if (m_bIsLoggedIn)
		{
			form.AddField("user_id", m_nUserID);
		}
		form.AddField("password",password);
		form.AddField("token",tokencode);
		// sMeshIDs goes to the server unchanged; unlike GetBasicMeshInfo, the caller must join the
		// IDs itself.
		form.AddField("MeshIDs", sMeshIDs);
		form.AddField ("method","MakeMeshesPublic");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "MakeMeshesPublic", pReceiver));
	}

	public void IncrementMeshUseCount(string sMeshID, GameObject pReceiver)
	{
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D) {
			form.AddField("email", m_sUsername);
		}
		// Like SetMeshPicture, this sends no user_id.
		form.AddField("password",password);
		form.AddField("token",tokencode);
		form.AddField("MeshUID", sMeshID);
		form.AddField ("method","IncrementMeshUseCount");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "IncrementMeshUseCount", pReceiver));
	}

	public void GetUsersActiveChallenges(GameObject pReceiver)
	{
		// define form
		WWWForm form = new WWWForm();
		
		// add credentials
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		form.AddField("username", m_sUsername);
		form.AddField("password",password);
		form.AddField("token",tokencode);
		// Both challenge queries always send user_id, version and language, whatever the login
		// state.
		form.AddField("user_id", m_nUserID);
		form.AddField ("version", appVersion);
		form.AddField ("language", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
		
		// this function
		form.AddField ("method","GetUsersActiveChallenges");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "GetUsersActiveChallenges", pReceiver));
	}
	
	public void GetUsersCompletedChallenges(GameObject pReceiver)
	{
		// define form
		WWWForm form = new WWWForm();
		
		// add credentials
		// calculate the current token
		string tokencode = GetToken();
		string password  = m_sSessionToken;
		
		form.AddField("username", m_sUsername);
		form.AddField("password",password);
		form.AddField("token",tokencode);
		form.AddField("user_id", m_nUserID);
		form.AddField ("version", appVersion);
		form.AddField ("language", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
		
		// this function
		form.AddField ("method","GetUsersCompletedChallenges");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "GetUsersCompletedChallenges", pReceiver));
	}

	public void UploadSharedImage(byte[] bytes, GameObject pReceiver) {

		WWWForm form = new WWWForm();
		form.AddField ("method","SharePicture");
		// No credentials are attached; the image is sent as binary data with a fixed file name and
		// JPEG content type.
		form.AddBinaryData("file",bytes, "screenShot.jpg", "image/jpg");

		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "SharePicture", pReceiver));
	}

	public void ReportAbuse(int nType, string sEmail, string sMessage, string sDesignID, string sCommentID, string sAssetID, int nAssetType, GameObject pReceiver)
	{
		// define form
		WWWForm form = new WWWForm();
		
		// add credentials
		if (m_bIsLoggedIn)
		{
			// calculate the current token
			string tokencode = GetToken();
			string password  = m_sSessionToken;
			
			form.AddField("username", m_sUsername);
			if (application != EnuApplication.Maker3D) {
				form.AddField("email", m_sUsername);
			}
			form.AddField("password",password);
			form.AddField("token",tokencode);
			form.AddField("user_id", m_nUserID);
		}
		else
		{
			// A logged-out reporter's own email is sent instead of account credentials. When
			// logged in, sEmail is ignored.
			form.AddField("email", sEmail);
		}
		
		// the required stuff
		form.AddField("type", nType);
		form.AddField("message", sMessage);
		// type, message and DesignUID are always sent, even when empty.
		form.AddField("DesignUID", sDesignID);
		
		// add optional stuff
		if (sCommentID != string.Empty)
		{
			form.AddField("CommentUID", sCommentID);
		}
		
		// add optional stuff
		if (sAssetID != string.Empty)
		{
			// AssetType is sent only together with a non-empty AssetUID, so nAssetType is ignored
			// when no asset is given.
			form.AddField("AssetUID", sAssetID);
			form.AddField("AssetType", nAssetType);
		}
		
		// this function
		form.AddField ("method","ReportAbuse");
		
		StartCoroutine(SocialManager.Instance.PerformQuery(m_sServiceUrl, form, "ReportAbuse", pReceiver));
	}
}
