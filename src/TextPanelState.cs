/*
 * Runs the text tool. It turns what the user types into filtered text, builds a 3D text mesh from
 * it, and then either creates a new text shape or updates the selected one. OnTextChanged is the
 * entry point. With no text shape selected, it starts AddText, which loads a font-store scene from
 * an asset bundle if none is present and then calls UpdateTextMesh(true) to create and select the
 * shape. The methods share fontName, filteredText and isTextObjectSelected as state. OnLayerSelect
 * switches the panel between editing a chosen text shape and the empty state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections;

using SmartLocalization;
using ArabicSupport;
using Crosstales.BadWord;
using Crosstales.BadWord.Util;
using BooleanRTLib;

public class TextPanelState : MonoBehaviour 
{
	/// <summary>
	/// Set to the last instance that ran Awake; other code reaches the panel through it.
	/// </summary>
	public static TextPanelState Instance;
    public GameObject text3d;
    public GameObject cursorPrefab;
    public GameObject cursorObject;

    public BadWordManager badWordManager;
	private BadWordFilter _badWordFilter;
	public ManagerMask BadwordManager = ManagerMask.BadWord;
    public UIInput textInput;
	public UnityEngine.UI.InputField inputField;

    public UIGrid fontGrid;
    public GameObject fontGridItemTemplate;
    public UIPopupListEx fontPopupEx;
    List<string> _badWords = new List<string>();
    /// <summary>
    /// Latest input after bad-word replacement and, when only Latin text is allowed, character
    /// stripping; this value, not the raw field, becomes the shape's text.
    /// </summary>
    public string filteredText = string.Empty;
    [HideInInspector]
    public string fontName;

    [HideInInspector]
    public bool isTextObjectSelected = false;
    [HideInInspector]
    public bool isPanelVisible;
    public bool chineseFontsUsed = false;
    /// <summary>
    /// Set while an AddText coroutine is pending, so further keystrokes do not start another.
    /// OnDisable clears it, so a new one can start after re-enabling even if the old one never
    /// finished.
    /// </summary>
    private bool isAddingText = false;

    void OnDisable()
    {
        isAddingText = false;
    }

    void Awake()
    {
		Instance = this;
    }

    void Start()
    {
		_badWordFilter = (BadWordFilter)MultiManager.Filter( ManagerMask.BadWord );
        EventDelegatemanager.onFontChange += FontChange;        
        isPanelVisible = true;

		LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
		// Called once directly, so the font list is filled before any language change event
		// arrives.
		OnLanguageChanged(SmartLocalization.LanguageManager.Instance);
    }

    void OnDestroy()
    {
        EventDelegatemanager.onFontChange -= FontChange;
        if (LanguageManager.HasInstance)
        {
            LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;
        }
    }

	/// <summary>
	/// Rebuilds fontPopupEx's items: a default entry first, then the embedded fonts of
	/// TTFTextFontStore if it exists. Without a store the list holds only the default entry and
	/// fontName keeps its value.
	/// </summary>
	public void OnLanguageChanged(LanguageManager thisLanguageManager)
	{
		if(fontPopupEx != null)
		{
			if(fontPopupEx.items.Count > 0)
			{
				fontPopupEx.items = new List<string>();
			}
			
			// Chinese cultures keep this key as the first item and set the popup to localize its
			// items. Other languages insert the translated name directly, shaped with ArabicFixer
			// for Persian.
			string sDefaultFontName = "EditorScreen1";	
			// Set the first font name as default based on the language
			if(thisLanguageManager.CurrentlyLoadedCulture.languageCode == "zh-CHS" || thisLanguageManager.CurrentlyLoadedCulture.languageCode == "zh-HK")
			{
				fontPopupEx.isLocalized = true;
			}
			else
			{	
				fontPopupEx.isLocalized = false;

				sDefaultFontName = thisLanguageManager.GetTextValue("Font_EditorScreen1");
				// Persian language selected
				if(SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
				{
					sDefaultFontName = ArabicFixer.Fix(sDefaultFontName, false, false);
				} 
			}
			
			// Add the default font
			fontPopupEx.items.Add(sDefaultFontName);
            
            if (TTFTextFontStore.Instance != null)
            {
                for (int i = 0; i < TTFTextFontStore.Instance.embeddedFonts.Count; i++)
                {
                    TTFTextFontStoreFont font = TTFTextFontStore.Instance.embeddedFonts[i];
                	// && binds tighter than ||, so non-Chinese languages list every embedded font,
                	// while Chinese ones list only fonts whose id starts with one of the three
                	// Chinese font prefixes.
                	if(thisLanguageManager.CurrentlyLoadedCulture.languageCode != "zh-CHS" && 
                		 thisLanguageManager.CurrentlyLoadedCulture.languageCode != "zh-HK" || 
						 			(font.fontid.StartsWith("Microsoft YaHei") || font.fontid.StartsWith("FangSong") || font.fontid.StartsWith("KaiTi")))
                	{
						fontPopupEx.items.Add(font.fontid);
	                    // A count of 2 means this is the first embedded font added, so it becomes
	                    // the current fontName; this method never picks the default entry at index
	                    // 0.
	                    if (fontPopupEx.items.Count == 2)
	                    {
	                        fontName = font.fontid;
	                    }
                	}
                }
            }
		}
	}


    public void UpdateCursor()
    {
    }

    /// <summary>
    /// Begins a new text. Clearing isTextObjectSelected makes the next OnTextChanged create a shape
    /// instead of editing one. In help mode the method only plays the Text movie.
    /// </summary>
    public void StartWritingNewText()
    {
		if (HelpManager.Instance.helping) 
        {
			HelpManager.Instance.PlayMovie("Text");
			return;
		}

		isTextObjectSelected = false;
		
		if(SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "zh-CHS" || SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "zh-HK" )
		{
			// Puts placeholder text in the input: a Chinese word for Chinese cultures, Text for
			// all others.
			inputField.text = "文本";
		}
		else
		{
        	inputField.text = "Text";
        }

        // Advances the tutorial when it is waiting for text to be added.
        if (TutorialManager.Instance.awaitingText || TutorialManager.Instance.inputNeeded == "addText")
        {
			TutorialManager.Instance.ProgressTutorial(0);
        }
    }

    public void OnTextBoxSelected()
    {
		if (TutorialManager.Instance.awaitingText || TutorialManager.Instance.inputNeeded == "addText") 
		{
			TutorialManager.Instance.ProgressTutorial (0);
		}
    }

	// This is called when the user types something into the inputField
	public void OnTextChanged()
    {
		// Ignores input while the shaper tutorial has text locked, leaving filteredText and all
		// shapes unchanged.
		if (ShapeManager.Instance.shaperTutorialActive && TutorialManager.Instance.IsTextLocked())
        {
            return;
        }
		
        filteredText = inputField.text;

        // filter text for bad words
        _badWords = MultiManager.GetAll(inputField.text, BadwordManager, null);
        if (_badWords.Count > 0)
        {
            filteredText = MultiManager.ReplaceAll(inputField.text, BadwordManager, null);
        }
		
		// Only support Latin (also referred to as basic English) characters for non-Chinese languages
		if(SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode != "zh-CHS" && 
		SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode != "zh-HK"  &&
			(!fontName.StartsWith("FangSong") && 
				!fontName.StartsWith("Microsoft YaHei") && 
					!fontName.StartsWith("KaiTi"))
		)
		{
			bool bLatinCharacter = false;

			for(int i = 0 ; i < filteredText.Length ; i++)
			{
				// Anything below space (32) or above tilde (126) becomes a space. Replace changes
				// every occurrence of that character at once and keeps the length, so the loop
				// index stays valid; for example, café becomes caf followed by a space.
				if(filteredText[i] < 32 || filteredText[i] >= 127)
				{
					bLatinCharacter = true;
					filteredText = filteredText.Replace(filteredText[i], ' ');
				}
			}
			
			if(bLatinCharacter)
			{
				ShapeManager.Instance.ShowMessageAtTop( 
					SmartLocalization.LanguageManager.Instance.GetTextValue("EditorScreenLatinCharacters"),
						string.Empty );
			}
		}

        // A selected text shape is edited in place. Otherwise, non-empty text starts one AddText;
        // keystrokes while it is pending only update filteredText, which AddText reads when it
        // finishes.
        if (isTextObjectSelected)
        {
            UpdateTextMesh();
        }
        else
        {
			if( filteredText != string.Empty && !isAddingText )
			{
				isAddingText = true;
				StartCoroutine(AddText());
			}
        }
    }

    /// <summary>
    /// Creates the new text shape. When no font store exists, it first shows a loading indicator,
    /// loads a store scene and waits for it.
    /// </summary>
    public IEnumerator AddText()
    {
        if (TTFTextFontStore.Instance == null)
        {
			ShapeManager.Instance.ShowLoadingIndicator( false );
			yield return null;
			
			// Chinese cultures load the Chinese font-store bundle from the active web server;
			// other languages use the base set by SetSourceAssetBundleDirectoryBase.
			// chineseFontsUsed records which one was loaded.
			if( SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("zh") ) //zh-CHS or zh-HK
			{
				AssetBundles.AssetBundleManager.SetSourceAssetBundleURL(SocialManager.Instance.activeWebServerAddress + "/");
				yield return AssetBundles.AssetBundleManager.LoadLevelAsync("scene_font_store_chinese", "TTFTextFontStoreChinese", true);
				chineseFontsUsed = true;
			}
			else
			{
				AssetBundles.AssetBundleManager.SetSourceAssetBundleDirectoryBase();
				yield return AssetBundles.AssetBundleManager.LoadLevelAsync("scene_font_store", "TTFTextFontStore", true);
				chineseFontsUsed = false;
			}

            // Polls once per frame until the store's Instance is set after the level load.
            while (TTFTextFontStore.Instance == null)
            {
                yield return null;
            }

            // Rebuilding the list now adds the store's fonts and sets fontName to the first of
            // them before the mesh is built.
            OnLanguageChanged(LanguageManager.Instance);

			ShapeManager.Instance.HideLoadingIndicator();
        }
		
		// Cleared before building; UpdateTextMesh(true) then uses whatever filteredText holds by
		// this point.
		isAddingText = false;
		UpdateTextMesh( true );
    }

    public void OnFontChange()
    {
        FontChange(fontPopupEx.value);
    }

    void FontChange(string _fontName)
    {
        // Accepts only ids of fonts in the loaded store; any other name, or any name before a
        // store exists, is ignored.
        if (TTFTextFontStore.Instance != null && TTFTextFontStore.Instance.embeddedFonts.Where(s => s.fontid == _fontName).Count() > 0)
        {
            fontName = _fontName;
            if (isTextObjectSelected)
            {
                UpdateTextMesh(false);
            }
        }
    }



    /// <summary>
    /// Builds text3d's mesh from filteredText and fontName. With isNew, it registers a new mesh
    /// record and adds a shape. Otherwise it works on ShapeManager.selectedText and does nothing
    /// unless the font or text differs from that shape's model.
    /// </summary>
    public void UpdateTextMesh(bool isNew = false)
    {
        ViewShape viewshape = null;
        DataModelShape dataModel = null;
        if (!isNew)
        {
            viewshape = ShapeManager.Instance.selectedText.GetComponent<ViewShape>();
            dataModel = viewshape.dataModelShape;
        }
        if (isNew || fontName != dataModel.modelBase.fontName || filteredText != dataModel.modelBase.text)
        {
            if (!isNew)
            {
                // The undo entry is recorded before the model changes, so undo returns to the
                // previous text and font.
                ShapeManager.Instance.AddToUndo(ShapeManager.Instance.selectedText, EnuUndoRedoType.TextChange);
            }

            string text = filteredText;
            TTFText t3d = text3d.GetComponent<TTFText>();
            t3d.FontId = fontName;
            t3d.Text = text;
            t3d.RebuildMesh();

            Mesh mesh = text3d.GetComponent<MeshFilter>().mesh;
            mesh.name = "Text3d " + t3d.Text;

            DataModelMesh m = null;
            if (isNew)
            {
                m = new DataModelMesh();
                m.isText = true;
                m.meshName = "Text";
                m.localisedName = "Text";
                string id = SocialManager.Instance.GenerateGUID();
                m.uniqueID = id;
                MeshManager.Instance.AddMeshData(m);
                m.isText = true;
            }
            else
            {
                m = MeshManager.Instance.Meshes[dataModel.modelBase.meshUID];
            }

            m.isBaseDataLoaded = true;
            // The arrays are cloned so the stored mesh data stays fixed when text3d's mesh is
            // rebuilt for the next text.
            m.vertices = (Vector3[])mesh.vertices.Clone();
            m.uv = (Vector2[])mesh.uv.Clone();
            m.triangles = (int[])mesh.triangles.Clone();
            m.ExtractOutlineFromText(t3d);
            m.OnMeshChanged();

            if (isNew)
            {
				string name = string.Empty;
                // The new shape is placed at the origin, becomes the only selection and is opened
                // through OnLayerSelect, which sets isTextObjectSelected so further typing edits
                // it.
                GameObject newShape = ShapeManager.Instance.AddShape( name, m.uniqueID, Vector3.zero, true, fontName, filteredText, true);
                ShapeManager.Instance.selectedShapes.Clear();
                ShapeManager.Instance.selectedShapes.Add(newShape);
                ShapeManager.Instance.OnSelectionChanged();
                ShapeManager.Instance.ResetRaise(true);
                OnLayerSelect(newShape,true);
            }

            else
            {
                // Writing the new text and font into the model makes a repeat call with the same
                // values a no-op.
                dataModel.modelBase.text = text;
                dataModel.modelBase.fontName = fontName;
                ShapeManager.Instance.CalculateBounds();

                if (fontPopupEx != null)
                {
                    fontPopupEx.value = fontName;
                }

                UpdateCursor();
            }
        }
    }

    /// <summary>
    /// Marks sNewFont as selected and makes it fontName; Maker3D does this through the popup list.
    /// OnLayerSelect only calls it when the font differs from the current one.
    /// </summary>
    public void RefreshFontListSelection( string sNewFont )
    {
		if( SocialManager.Instance.application == EnuApplication.Maker3D )
		{
			if ( fontPopupEx != null )
			{
				fontPopupEx.value = sNewFont;
				fontName = sNewFont;
			}
		}
		else
		{
            bool newFontSelected = false;
            bool oldFontDeselected = false;
            string oldFontName = fontName;
			// Only children with a UISprite count. The child named sNewFont is selected and the
			// one named after the old fontName is deselected, and the loop stops as soon as both
			// are done.
			foreach (Transform t in fontGrid.transform)
			{
				if (t.GetComponentInChildren<UISprite>() != null)
				{
					if (!newFontSelected && t.name == sNewFont)
					{
						t.GetComponentInChildren<UIButtonSelectable>().ChangeSelection(true);
						t.GetComponentInChildren<UISprite>().enabled = true;
						fontName = sNewFont;
						newFontSelected = true;
						if (oldFontDeselected)
						{
							break;
						}
					}
					if (!oldFontDeselected && t.name == oldFontName)
					{
						t.GetComponentInChildren<UIButtonSelectable>().ChangeSelection(false);
						t.GetComponentInChildren<UISprite>().enabled = false;
						oldFontDeselected = true;
						if (newFontSelected)
						{
							break;
						}
					}
				}
			}
			
			//reselect an object even if nothing is stored to prevent nil pointers
			if (!newFontSelected && fontGrid.transform.childCount > 0)
			{
                Transform t = fontGrid.transform.GetChild(0);
                t.GetComponentInChildren<UIButtonSelectable>().ChangeSelection(true);
                t.GetComponentInChildren<UISprite>().enabled = true;
                fontName = t.name;
			}
		}
    }

    /// <summary>
    /// Makes shape the selected text. With isText, the panel opens on that shape's font and text
    /// and focuses the input; otherwise it clears and hides the panel and the cursor.
    /// </summary>
    public void OnLayerSelect(GameObject shape, bool isText)
    {
        ShapeManager.Instance.selectedText = shape;
        if( isText )
        {
            ViewShape viewShape = ShapeManager.Instance.selectedText.GetComponent<ViewShape>();

            // Kept false while the font list is refreshed, so a FontChange raised by the refresh
            // only records the font without rebuilding the shape; it is set true before the text
            // is filled in.
            isTextObjectSelected = false;

            if (fontName != viewShape.dataModelShape.modelBase.fontName)
            {
				RefreshFontListSelection(viewShape.dataModelShape.modelBase.fontName);
            }

            isTextObjectSelected = true;
            transform.GetChild(0).gameObject.SetActive(true);
			// This text equals the shape's model text, so an OnTextChanged caused by setting it
			// finds nothing to change.
			inputField.text = viewShape.dataModelShape.modelBase.text;
			inputField.ActivateInputField();
			inputField.Select();
			
            ShapeManager.Instance.isTextSelected = true;
            UpdateCursor();
        }
        else
        {
            isTextObjectSelected = false;
            ShapeManager.Instance.isTextSelected = false;
			inputField.text = "";
			
			transform.GetChild(0).gameObject.SetActive(false);
            if (cursorObject != null)
            {
                cursorObject.SetActive(false);
            }
        }
    }
}
