using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GetSnapShot : MonoBehaviour {
	
	public static GetSnapShot Instance;
	
	public Transform canvasOffsetLeftRegion;
	public Transform canvasOffsetRightRegion;
	public Transform canvasOffsetTopRegion;
	public Transform canvasOffsetBottomRegion;
	private Vector2 canvasSize = Vector2.zero;
	
	[HideInInspector]
	private List<GameObject> hiddenObjects = new List<GameObject>();
	public List<GameObject> panelsToHide = new List<GameObject>();
	
	public UITexture makeOpaqueForShot;
	
	public Texture2D snapShotTexture;

	void Awake(){
		Instance = this;
	}

	public static Vector2 GetCanvasSize(){
		// The four region objects encode their margins in pixels through localScale, so the canvas
		// is the screen minus those margins.
		float w = Screen.width - Instance.canvasOffsetLeftRegion.localScale.x - Instance.canvasOffsetRightRegion.localScale.x;
		float h = Screen.height - Instance.canvasOffsetTopRegion.localScale.y - Instance.canvasOffsetBottomRegion.localScale.y;

		//for image maker product
		if(SocialManager.Instance.isImageMaker){
			float aspectRatio = 1.39f; // the texture use to mask the image has a special aspect ratio
			// Narrows only overly wide areas; for example w 1600 and h 900 gives a ratio above
			// 1.39, so w becomes 1251.
			if(w / h > aspectRatio){
				w = h * aspectRatio;
			}
		}
			
		return new Vector2(w, h);
	}
	
	public IEnumerator TakeScreenshotSection(int offsetX, int offsetY, int width, int height, bool transparent = false, float delay = 0){
		ReferenceManagerSplash.Instance.editorShapesCamera.enabled = true;
		
		Texture2D tex = null;
		// MESH RENDERING: Use an alpha texture if we're in mesh rendering mode	
		if((SocialManager.Instance.isImageMaker && ProductCreator.meshRendering)
			|| transparent){
			tex = new Texture2D(width, height, TextureFormat.ARGB32, false);
		}else{
			tex = new Texture2D(width, height, TextureFormat.RGB24, false);
		}
		
		float originalAlpha = 1;
		//don't hide panels when making image for image maker panel
		if (!SocialManager.Instance.isImageMaker || hiddenObjects.Count == 0){
			hiddenObjects = new List<GameObject>();

	        foreach(GameObject panel in panelsToHide){
				if(panel != null)
					HideObjects(panel, ref hiddenObjects);
	        }

			if(makeOpaqueForShot){
				originalAlpha = makeOpaqueForShot.alpha;
				makeOpaqueForShot.alpha = 255;
			}

			// Clear out any shapes on the pallet before capturing the screen grab, so the user sees a 
			// fresh pallet when taking more	
			if (Controller.Instance != null) {
				Controller.Instance.SetSliders( "empty");
			}
		}
		// Two end-of-frame waits let the hidden panels and the emptied sliders actually disappear
		// from the back buffer before it is read.
		yield return new WaitForEndOfFrame();		
		yield return new WaitForEndOfFrame();
		// ReadPixels uses bottom-left screen coordinates, which is why the offsets come from the
		// bottom and left margins.
		tex.ReadPixels(new Rect(offsetX, offsetY, width, height), 0, 0);
		tex.Apply();
		
		snapShotTexture = tex;
		
		// Image-maker mode keeps panels hidden and the overlay opaque after the shot; other modes
		// restore them right away.
		if(!SocialManager.Instance.isImageMaker){
			if(makeOpaqueForShot)
				makeOpaqueForShot.alpha = originalAlpha;
			
	        foreach(GameObject panel in hiddenObjects){
				if(panel != null)
					panel.SetActive(true);
	        }
			hiddenObjects.Clear();
		}

       	yield return new WaitForSeconds(delay);
	}
	
	public IEnumerator TakeScreenshot(bool bUploadToServer){
		Vector2 canvasSize = GetCanvasSize();
		
		if(SocialManager.Instance.isImageMaker){ //for image maker configurator, we need to account for extra padding around the pallet texture
			// The canvas may have been narrowed to the mask ratio, so the capture is centered
			// horizontally instead of starting at the left margin.
			float horizPadding = 0.5f * (Screen.width - canvasSize.x);
			yield return StartCoroutine(TakeScreenshotSection((int)horizPadding, (int)canvasOffsetBottomRegion.localScale.y, 
				(int)canvasSize.x, (int)canvasSize.y, false));
		}else{
			
			yield return StartCoroutine(TakeScreenshotSection((int)canvasOffsetLeftRegion.localScale.x, 
				(int)canvasOffsetBottomRegion.localScale.y, (int)canvasSize.x, (int)canvasSize.y, false));
		}

       	

		// Upload runs only outside image-maker mode and only while connected; the JPG bytes are
		// encoded whether or not the connection check passes.
		if(bUploadToServer && !SocialManager.Instance.isImageMaker){
			byte[] bytes = snapShotTexture.EncodeToJPG();
			if(SocialManager.IsConnectedToInternet){
				SocialManager.Instance.UploadSharedImage(bytes, null);
			}
		}

		yield return null;
	}

	private void HideObjects(GameObject currentObject, ref List<GameObject> activeObjects){
		if(currentObject.activeSelf){
			activeObjects.Add(currentObject);
			currentObject.SetActive(false);
		}
	}
}
