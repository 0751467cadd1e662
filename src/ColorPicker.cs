/*
 * Turns a touch on a colour texture into a colour and pushes it to the selected shapes, the
 * palette swatch and the preview sphere, or to the background. The shape picker tagged ColorPicker
 * becomes the static Instance, while the outputs read mainPicker.activeColor. Press and drag
 * sample textureMap; TextureColorChange rebuilds it as a gradient, and RefreshCursor points at its
 * nearest pixel. Eyedropper mode swaps in a magnified screen capture and samples either a shape's
 * material or a screen pixel. Slider callbacks set metallic, smoothness and normal strength in the
 * same way.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ColorPicker : MonoBehaviour 
{
	public Texture2D ColorSelector;
	public static ColorPicker Instance;

	public ColorPicker mainPicker;

	public enum gradientType { linear, radial, none};

	public UITexture uiTex;
	public Transform bottomLeft;
	[HideInInspector]
	public Color activeColor;

	public UIButtonSelectable eyeDropperButton;

	public static bool isEyeDropperEnabled = false;
	/// <summary>
	/// Shared 11x11 magnifier, created once with point filtering so each captured pixel shows as a
	/// hard square.
	/// </summary>
	private static Texture2D	zoomedTexture = null;
	public static string ColorTemp = "_Color2";
	public static string ColorMain = "_Color";

	// Gradient type
	[SerializeField]
	public gradientType gradType = gradientType.linear;
	// If gradient is horizontal or vertical
	public bool isPickerHorizontal = false;

	public MaterialColorPicker		materialColorPicker = null;

	private Texture2D textureMap;
	private Ray ray;
	private RaycastHit hit;

	public const float CURSOR_OFFSET = 3f;

	/// <summary>
	/// Packs RGBA into one int, with red in the top byte. Channels are truncated, not rounded: 0.5
	/// becomes 127. Red of 128 or more sets bit 31, giving a negative int that IntToColor still
	/// unpacks byte for byte.
	/// </summary>
	static public int ColorToInt(Color cColor)
	{
		int iR = (int) (cColor.r * 255.0f);
		int iG = (int) (cColor.g * 255.0f);
		int iB = (int) (cColor.b * 255.0f);
		int iA = (int) (cColor.a * 255.0f);
		int iColor = (iR << 24) + (iG << 16) + (iB << 8) + (iA);
		return iColor;
	}
	static public Color IntToColor(int nColor)
	{
		byte bR = (byte) (nColor >> 24 & 255);
		byte bG = (byte) (nColor >> 16 & 255);
		byte bB = (byte) (nColor >> 8 & 255);
		byte bA = (byte) (nColor >> 0 & 255);
		Color cColor = (Color) new Color32(bR, bG, bB, bA);
		return cColor;
	}

	/// <summary>
	/// Returns hue in degrees, then saturation and value in 0..1. Example (1, 0.5, 0): max 1,
	/// chroma 1, red is the max, so hue = 0.5 * 60 = 30, s = 1, v = 1. Greys have zero chroma and
	/// get hue and saturation 0.
	/// </summary>
	static public float[] RGBColorToHSVColor(Color cColor)
	{
		float cColorR = cColor.r;
		float cColorG = cColor.g;
		float cColorB = cColor.b;
		float fMin = Mathf.Min(Mathf.Min(cColorR, cColorG), cColorB);
		float fMax = Mathf.Max(Mathf.Max(cColorR, cColorG), cColorB);
		float fChroma = fMax - fMin;
		float[] cColorHSV = new float[3];
		if (fChroma != 0.0f)
		{
			if (cColorR == fMax)
			{
				cColorHSV[0] = (cColorG - cColorB) / fChroma;
				if (cColorHSV[0] < 0.0f)
				{
					cColorHSV[0] += 6.0f;
				}
			}
			else if (cColorG == fMax)
			{
				cColorHSV[0] = (cColorB - cColorR) / fChroma + 2.0f;
			}
			else
			{
				cColorHSV[0] = (cColorR - cColorG) / fChroma + 4.0f;
			}

			cColorHSV[0] *= 60.0f;
			cColorHSV[1] = fChroma / fMax;
		}
		else 
		{
			cColorHSV[0] = 0.0f;
			cColorHSV[1] = 0.0f;
		}
		cColorHSV[2] = fMax;
		return cColorHSV;
	}

	/// <summary>
	/// Inverse of RGBColorToHSVColor for hue from 0 up to but not including 360. Example h = 30, s
	/// = v = 1: C = 1, H1 = 0.5, X = 0.5, giving (1, 0.5, 0) with m = 0.
	/// </summary>
	static public Color HSVColorToRGBColor(float h, float s, float v)
	{
		float cRed = 0.0f;
		float cGreen = 0.0f;
		float cBlue = 0.0f;
		float C = s * v;
		float H1 = h / 60.0f;
		float X = C * (1.0f - Mathf.Abs(H1 % 2.0f - 1.0f));

		if(H1 < 1.0f)
		{
			cRed = C;
			cGreen = X;
		}
		else if(H1 < 2.0f)
		{
			cRed = X;
			cGreen = C;
		}
		else if(H1 < 3.0f)
		{
			cGreen = C;
			cBlue = X;
		}
		else if(H1 < 4.0f)
		{
			cGreen = X;
			cBlue = C;
		}
		else if(H1 < 5.0f)
		{
			cRed = X;
			cBlue = C;
		}
		else if(H1 < 6.0f)
		{
			cRed = C;
			cBlue = X;
		}
		
		float m = v - C;
		cRed   += m;
		cGreen += m;
		cBlue  += m;
		return new Color(cRed, cGreen, cBlue);
	}

	void Awake()
	{
		// Set to main only when it's signed
		isMainColorPicker = transform.tag == "ColorPicker";
		// Non-shape pickers, like the background one, only cache their texture and never become
		// Instance.
		if(isShapeColorPicker == false)
		{
			textureMap = uiTex.mainTexture as Texture2D;
			return;
		}

		if (isMainColorPicker == true) 
		{
			Instance = this;
		}

		if (zoomedTexture == null) 
		{
			zoomedTexture = new Texture2D(11, 11, TextureFormat.RGB24, false);

			zoomedTexture.filterMode = FilterMode.Point;
		}

		textureMap = uiTex.mainTexture as Texture2D;
	}
	/// <summary>
	/// Chooses ColorChange's target: true colours the shapes and the swatch, false sets the
	/// background.
	/// </summary>
	public bool isShapeColorPicker = true;
	void Update()
	{
	}

	/// <summary>
	/// Projects the pointer onto the collider, clamps it into the bounds, normalizes it to 0..1 and
	/// scales it to pixel indices. Example: bounds at (0,0) sized (2,1) with the pointer at (1,
	/// 0.25) give (0.5, 0.25), which is pixel (31, 15) on a 64x64 map, since 0.5 * 63 truncates to
	/// 31.
	/// </summary>
	void ColorChange()
	{
		Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
		Bounds b = GetComponent<Collider>().bounds;
		Vector3 pos = cam.ScreenToWorldPoint(Input.mousePosition);
		pos.z = b.center.z;

		if(!b.Contains(pos))
		{
			float newX = Mathf.Max(pos.x, b.min.x);
			pos.x = Mathf.Min(newX, b.max.x);

			float newY = Mathf.Max(pos.y, b.min.y);
			pos.y = Mathf.Min(newY, b.max.y);
		}

		var tmpPos = (Vector2)(pos - b.min);

		Vector2 normalized;
		if (isPickerHorizontal)
		{
			// For horizontal textures, force the switched axes
			normalized = new Vector2(tmpPos.y / b.size.y, tmpPos.x / b.size.x);
		}
		else
		{
			normalized = new Vector2((tmpPos.x / b.size.x), (tmpPos.y / b.size.y));
		}

		int tX = (int)((normalized.x * (textureMap.width - 1)));
		int tY = (int)(normalized.y * (textureMap.height - 1));
		activeColor = textureMap.GetPixel(tX, tY);
		colorCoordinates = new Vector2(tX, tY);
		
		Vector3 sizeBox = GetComponent<BoxCollider>().size;
		
		// Cursor offsets treat the local origin as the box centre, so a normalized 0.5 lands at 0.
		Cursor.localPosition = new Vector3(-0.5f*sizeBox.x + normalized.x*sizeBox.x, -0.5f*sizeBox.y + normalized.y*sizeBox.y, 0);

		if(isShapeColorPicker == true)
		{
			// ApplyActiveColorToShapes reads Instance.activeColor, and the lines below read
			// mainPicker.activeColor, not necessarily the field this picker set above.
			ApplyActiveColorToShapes();

			DesignManager.Instance.sphereRenderer.material.color = mainPicker.activeColor;
			if (ReferenceManagerStart.Instance.currentColor != null)
			{
				ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color = mainPicker.activeColor;
				ReferenceManagerStart.Instance.currentColor.GetComponent<SetColourByThreshold>().SetFromSource();
				ShapeManager.Instance.SaveLocalColour();
			}
		}
		else
		{
			// Sets the background colour, the selected swatch's colour sprite, and local storage
			// keyed by that swatch's name.
			DesignManager.Instance.SetBackgroundColor((Color32)mainPicker.activeColor);
			ReferenceManagerStart.Instance.selectedBgColorButton.transform.Find("color").GetComponent<UISprite>().color  = mainPicker.activeColor;
			ReferenceManagerStart.Instance.selectedBgColorButton.GetComponent<SetColourByThreshold>().SetFromSource();
			DesignManager.Instance.SaveLocalBackgroundColor(ReferenceManagerStart.Instance.selectedBgColorButton.name, (Color32)mainPicker.activeColor);
		}
	}
	public Transform Cursor;
	public static Vector2 colorCoordinates;
	public static Texture2D colorpickerTexture;

	private bool isMainColorPicker;
	public UIScrollView dragPanel;
	/// <summary>
	/// Refreshes the cursor so it points at the color nearest to the current one
	/// </summary>
	public void RefreshCursor()
	{
		// Checks every pixel for the smallest squared RGB distance to mainPicker's colour; alpha
		// is ignored and ties keep the first match. Pixels run row by row, so on a 64-wide map
		// index 130 is x = 2, y = 2.
		Color[] points = textureMap.GetPixels();
		float lowestDiff = float.MaxValue;
		int  lowestDiffIndex = -1;
		
		for (int i = 0; i < points.Length; i++)
		{
			Vector3 diff;
			Color curColor = points[i];
			diff.x = curColor.r - mainPicker.activeColor.r;
			diff.y = curColor.g - mainPicker.activeColor.g;
			diff.z = curColor.b - mainPicker.activeColor.b;
			
			float sqrMag = diff.sqrMagnitude;
			if (lowestDiff > sqrMag)
			{
				lowestDiffIndex = i;
				lowestDiff = sqrMag;
			}
		}
		
		int x = lowestDiffIndex % textureMap.width;
		int y = lowestDiffIndex / textureMap.width;
		
		Vector2 normalized = new Vector2((float)x / (float)textureMap.width, (float)y / (float)textureMap.height);
		
		Vector3 size = GetComponent<BoxCollider>().size;
		
		Cursor.localPosition = new Vector3(-0.5f * size.x + normalized.x * size.x, -0.5f * size.y + normalized.y * size.y, 0);
		
		if (ReferenceManagerStart.Instance.currentColor != null)
		{
			ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color = mainPicker.activeColor;
			DesignManager.Instance.sphereRenderer.material.color = mainPicker.activeColor;
		}
	}

	/// <summary>
	/// With shapes selected, records one undo entry for all of them, then gives each shape the
	/// colour plus the current swatch's metallic, smoothness and normal strength, so a current
	/// swatch must be set. Each shape also advances a tutorial that is waiting for a custom colour.
	/// </summary>
	private static void ApplyActiveColorToShapes()
	{
		Color clr = Instance.activeColor;
		if(ShapeManager.Instance.selectedShapes.Count > 0)
		{
			ShapeManager.Instance.AddToUndo(ShapeManager.Instance.selectedShapes, EnuUndoRedoType.ColorChange, string.Empty);

			foreach(GameObject currentShape in ShapeManager.Instance.selectedShapes)
			{
				if(TutorialManager.Instance != null)
				{
					if(TutorialManager.Instance.awaitingCustomColourChosen)
					{
						TutorialManager.Instance.ProgressTutorial(0);
					}
				}
				
				ViewShape vs = currentShape.GetComponent<ViewShape>();
				// Set our new color
				vs.SetColor(ColorMain, clr, ShapeManager.Instance.CurrentTime, true);

				PaletteColor c = ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>();
				vs.SetMetallic(c.metallic, ShapeManager.Instance.CurrentTime, false);
				vs.SetSmoothness(c.smoothness, ShapeManager.Instance.CurrentTime, false);
				vs.SetNormalStrength(c.normalStrength, ShapeManager.Instance.CurrentTime, true);
			}
		}
	}

	public void PointAtActiveColor()
	{
		float[] vOuterHSV = RGBColorToHSVColor(mainPicker.activeColor);		
		Color vDebugOuterRGB = HSVColorToRGBColor(vOuterHSV[0], 1.0f, 1.0f);
		RefreshCursor();
	}

	/// <summary>
	/// Changes the texture after the color is changed
	/// </summary>
	public void TextureColorChange(Color mainColor)
	{
		// While the dropper is on, textureMap holds the texture to restore, so it is left
		// untouched.
		if(isEyeDropperEnabled == true)
		{
			return;
		}

		// Builds a 64x64 gradient: x fades the base colour toward white, and y fades that toward
		// black. Pixel (0,0) is the base colour, (63,0) is white, and row 63 is all black.
		Texture2D texture = new Texture2D(64, 64, TextureFormat.RGB24, false);
		
		float tWidth = texture.width - 1;
		float tHeight = texture.height - 1;
		
		for (int y = 0; y < texture.height; ++y)
		{
			float yValue = y / tHeight;
			for (int x = 0; x < texture.width; ++x)
			{
				float xValue = x / tWidth;

				texture.SetPixel(x, y, Color.Lerp(Color.Lerp(mainColor, Color.white, xValue), Color.black, yValue));
			}
		}
		texture.Apply();
		textureMap = texture;


		if(isEyeDropperEnabled == false)
		{
			uiTex.mainTexture = textureMap;
		}


	}
	
	/// <summary>
	/// This flag is static, so OnDrag on any picker samples only after some picker has been
	/// pressed.
	/// </summary>
	static bool isPressed = false;
	void OnPress(bool pressed) 
	{
		if(isEyeDropperEnabled == true)
		{
			return;
		}

		if(pressed == true) 
		{
			ColorChange();
			isPressed = true;
		}
	}
	
	void OnDrag() 
	{
		if(isEyeDropperEnabled == true)
		{
			return;
		}

		if(isPressed == true) 
		{
			ColorChange();
		}
	}

	/// <summary>
	/// Only the first selected shape changes: _Outline gets the slider value mapped from 0..1 into
	/// 0..0.24, while ViewShape stores the raw value.
	/// </summary>
	public void OnOutWidthChange(float val) 
	{
		if(ShapeManager.Instance.selectedShapes.Count > 0)
		{
			ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>().material.SetFloat("_Outline", RuntimeEditor.ConvertRange(0.0f, 1.0f, 0.0f, 0.24f, val));
			ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>().SetOutlineWidth(val, ShapeManager.Instance.CurrentTime);
		}
	}

	/// <summary>
	/// Does nothing when the state already matches. Enabling saves the displayed texture into
	/// textureMap before showing the magnifier, so disabling can restore it. The scroll view is
	/// disabled while the dropper is on.
	/// </summary>
	public static void EnableOrDisableDropper(bool bEnabled)
	{
		if(bEnabled != isEyeDropperEnabled)
		{
			if (Instance.eyeDropperButton != null)
			{
				if (Instance.eyeDropperButton.isSelected != bEnabled)
				{
					Instance.eyeDropperButton.ChangeSelection(bEnabled);
				}
			}

			isEyeDropperEnabled = bEnabled;

			if(Instance.dragPanel != null)
			{
				Instance.dragPanel.enabled = !bEnabled;
			}
			
			if(bEnabled)
			{
				Instance.textureMap		= Instance.uiTex.mainTexture as Texture2D;
				Instance.uiTex.mainTexture = zoomedTexture;
				Instance.Cursor.localPosition = new Vector3(0,3,0);
				
				Vector2 vCenter = Vector2.zero;
				
				for(int i = 0; i < Input.touchCount;i++)
				{
					Touch touch = Input.touches[i];
					vCenter += touch.position;
				}
				
				vCenter /= (float) Input.touchCount;
				Instance.StartCoroutine(Instance.UpdateZoomedTexture(Input.mousePosition));
			}
			else
			{
				float[] vOuterHSV = RGBColorToHSVColor(Instance.activeColor);		
				Color vDebugOuterRGB = HSVColorToRGBColor(vOuterHSV[0], 1.0f, 1.0f);
				
				Instance.uiTex.mainTexture				= Instance.textureMap;
				// Disabling points the cursor at the texture pixel nearest the current colour,
				// which may have come from the dropper.
				Instance.RefreshCursor();
			}
		}
	}	

	/// <summary>
	/// Ignores picks on the dropper button itself or off screen. For non-voxel designs with a
	/// swatch, a raycast on the Shapes layer copies the hit material's colour, metallic, glossiness
	/// and bump scale to the swatch and the preview sphere; otherwise the screen pixel is read.
	/// </summary>
	public static IEnumerator GetColorSample (Vector2 vMousePos)
	{
		if(UICamera.lastHit.transform.gameObject != Instance.eyeDropperButton.gameObject &&
		   vMousePos.x >= 0 && vMousePos.y >= 0 &&
		   vMousePos.x < Screen.width && vMousePos.y < Screen.height)
		{
			bool done = false;

			if(ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel && ReferenceManagerStart.Instance.currentColor != null)
			{
				int mask = 1 << LayerMask.NameToLayer("Shapes");
				Ray ray = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay (vMousePos);
				RaycastHit hit;
				Renderer rend = null;
				if (Physics.Raycast(ray, out hit, Mathf.Infinity, mask))
				{
					rend = hit.transform.gameObject.GetComponent<Renderer>();
				}

				if (rend != null)
				{
					Material mat = rend.sharedMaterial;
				
					if(mat != null)
					{
						Instance.activeColor = mat.color;

						PaletteColor c = ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>();
						c.metallic = mat.GetFloat("_Metallic");
						c.smoothness = mat.GetFloat("_Glossiness");
						c.normalStrength = mat.GetFloat("_BumpScale");

						DesignManager.Instance.sphereRenderer.material.color = mat.color;
						DesignManager.Instance.sphereRenderer.material.SetFloat("_Metallic", c.metallic);
						DesignManager.Instance.sphereRenderer.material.SetFloat("_Glossiness", c.smoothness);
						DesignManager.Instance.sphereRenderer.material.SetFloat("_BumpScale", c.normalStrength);

						ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color = mat.color;
						ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.SetFloat("_Metallic", c.metallic);
						ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.SetFloat("_Glossiness", c.smoothness);
						ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.SetFloat("_BumpScale", c.normalStrength);

						ShapeManager.Instance.SaveLocalColour();
						ApplyActiveColorToShapes();

						done = true;

						// done is set first so that the screen fallback below is skipped.
						EnableOrDisableDropper(false);
					}
				}
			}

			if(done == false)
			{
				// ReadPixels copies from the active render target, so this waits for the frame to
				// finish rendering before reading the one pixel.
				yield return new WaitForEndOfFrame();

				//get the pixel the mouse is on
				Texture2D tmpTex = new Texture2D (1, 1);
				tmpTex.ReadPixels (new Rect (vMousePos.x, vMousePos.y, 1, 1), 0, 0);

				//get the color on that pixel and set it to the color preview
				Color newColor = tmpTex.GetPixel (0, 0);
				Instance.activeColor = newColor;

				EnableOrDisableDropper(false);

				ApplyActiveColorToShapes();

				// Voxel designs skipped the raycast, so their swatch gets the screen colour here.
				if(ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel && ReferenceManagerStart.Instance.currentColor != null)
				{
					ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color = newColor;

					ShapeManager.Instance.SaveLocalColour();
				}
			}
		}
	}
	
	/// <summary>
	/// Captures an 11x11 screen square centred on the point. The half size is 5.5, so (100, 200)
	/// reads from (94.5, 194.5). If the square would leave the screen, the old pixels stay but are
	/// still applied.
	/// </summary>
	public IEnumerator UpdateZoomedTexture (Vector2 vMousePos)
	{
		yield return new WaitForEndOfFrame();
		
		float fZoomedTextureHalfSize = zoomedTexture.width / 2.0f;
		if(vMousePos.x - fZoomedTextureHalfSize >= 0 && vMousePos.x + fZoomedTextureHalfSize < Screen.width &&
			vMousePos.y - fZoomedTextureHalfSize >= 0 && vMousePos.y + fZoomedTextureHalfSize < Screen.height)
		{
			//get the pixel the mouse is on
			zoomedTexture.ReadPixels (new Rect (vMousePos.x - fZoomedTextureHalfSize, 
											vMousePos.y - fZoomedTextureHalfSize,
											zoomedTexture.width,
											zoomedTexture.height), 0, 0);

		
			List<Color> vReversedPixels = new List<Color>(zoomedTexture.GetPixels());
			// Reversing the row-ordered pixel array turns the image 180 degrees.
			vReversedPixels.Reverse();
			zoomedTexture.SetPixels(vReversedPixels.ToArray());
		}
		zoomedTexture.Apply();
	}
	
	/// <summary>
	/// Slider callback; UIProgressBar.current is the bar NGUI is reporting. One undo entry covers
	/// the selection. The value then reaches every selected shape, the swatch's PaletteColor and
	/// _Metallic, and the preview sphere, and it is saved even when nothing is selected.
	/// </summary>
	public void OnMetallicChange()
	{
		float met = UIProgressBar.current.value;
		if(ShapeManager.Instance.selectedShapes.Count > 0)
		{
			ShapeManager.Instance.AddToUndo(ShapeManager.Instance.selectedShapes, EnuUndoRedoType.ColorChange, string.Empty);
			
			foreach(GameObject currentShape in ShapeManager.Instance.selectedShapes)
			{
				ViewShape vs = currentShape.GetComponent<ViewShape>();
				vs.SetMetallic(met, ShapeManager.Instance.CurrentTime, true);
			}
		}

		PaletteColor c = ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>();
		c.metallic = met;

		ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.SetFloat("_Metallic", met);
		DesignManager.Instance.sphereRenderer.material.SetFloat("_Metallic", met);
		ShapeManager.Instance.SaveLocalColour();
		
	}
	
	/// <summary>
	/// Same flow as metallic, stored as the _Glossiness shader value.
	/// </summary>
	public void OnSmoothnessChange()
	{
		float smooth = UIProgressBar.current.value;
		if(ShapeManager.Instance.selectedShapes.Count > 0)
		{
			ShapeManager.Instance.AddToUndo(ShapeManager.Instance.selectedShapes, EnuUndoRedoType.ColorChange, string.Empty);
			
			foreach(GameObject currentShape in ShapeManager.Instance.selectedShapes)
			{
				ViewShape vs = currentShape.GetComponent<ViewShape>();
				vs.SetSmoothness(smooth, ShapeManager.Instance.CurrentTime, true);
			}
		}
		PaletteColor c = ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>();
		c.smoothness = smooth;
		ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.SetFloat("_Glossiness", smooth);
		DesignManager.Instance.sphereRenderer.material.SetFloat("_Glossiness", smooth);
		ShapeManager.Instance.SaveLocalColour();
		

	}
	
	/// <summary>
	/// Same flow again, stored as the _BumpScale shader value.
	/// </summary>
	public void OnNormalStrengthChange()
	{
		float normal = UIProgressBar.current.value;
		if(ShapeManager.Instance.selectedShapes.Count > 0)
		{
			ShapeManager.Instance.AddToUndo(ShapeManager.Instance.selectedShapes, EnuUndoRedoType.ColorChange, string.Empty);
			
			foreach(GameObject currentShape in ShapeManager.Instance.selectedShapes)
			{
				ViewShape vs = currentShape.GetComponent<ViewShape>();
				vs.SetNormalStrength(normal, ShapeManager.Instance.CurrentTime, true);
			}
		}

		PaletteColor c = ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>();
		c.normalStrength = normal;
		ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.SetFloat("_BumpScale", normal);
		DesignManager.Instance.sphereRenderer.material.SetFloat("_BumpScale", normal);
		ShapeManager.Instance.SaveLocalColour();
		

	}
}
