/*
 * Holds the editable voxel design and the code that fills it: loading design strings, clearing,
 * turning pictures into height-mapped blocks, and dropping stored shapes into free space. Design
 * changes go into modifyTerrain.voxelObject's current frame and are usually followed by chunk
 * rebuilds, modifyTerrain.OnDataChanged and ApplyTexturesFromData. ApplyTexturesFromData repaints
 * two palette textures and pushes them onto each chunk material. Start creates those textures, and
 * until it has run that method returns at once. SetDimensionsFromData stores the occupied bounds
 * in two private fields. GetBoundsSize and GetDimensions read those fields, and GetDimensions also
 * places the on-screen size markers and labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class World : Singleton<World>
{
    public bool isActive;
    public bool blockerTutorialActive = false;

    /// <summary>
    /// Found on the same GameObject in Awake, replacing any Inspector value; nearly every method
    /// goes through its voxelObject, wireframe copy, selection and undo states.
    /// </summary>
    public ModifyTerrain modifyTerrain;

    [HideInInspector]
    public bool firstLoad = true;

    public GameObject chunk;
    public int chunkSize = 16;
    public int minX;
    public int maxX;
    public int minY;
    public int maxY;
    public int maxZ;
    /// <summary>
    /// Upper limit on the column height CreateBlockerImage builds for one image pixel, applied
    /// after the extra base voxel is added.
    /// </summary>
    public int imageMaxHeight = 15;

    public MeshRenderer grid;

    public UISlider blockSizeSlider;
    private int firstLoadCalls = 0;

    private UISprite[] blockSizeIcons;

    public Color selectedIconColour;
    public Color unselectedIconColour;
    private UILabel blockSizeLabel;

    /// <summary>
    /// Used only by LoadData's legacy formats, together with negativeOffsetY: a cell is kept when
    /// its distance from the offset along that axis is a multiple of the block size.
    /// </summary>
    public int negativeOffsetX;
    public int negativeOffsetY;

    public Texture2D testImage;

    public bool receivingWebcamTeture = false;

    UIToggle _invertImageCheckBox;
    UILabel _invertImageLabel;

    public bool dataAltered;
    /// <summary>
    /// Created in Start as a 64×64 grid of 4×4 tiles, one per palette index 0–255;
    /// ApplyTexturesFromData redraws it and sets it as each chunk material's main texture.
    /// </summary>
    public Texture2D coloursTexture;
    /// <summary>
    /// A 32×32 grid of 2×2 tiles holding each palette index's metallic value in RGB and smoothness
    /// in alpha, bound as the Standard shader's metallic gloss map.
    /// </summary>
    public Texture2D propertiesTexture;

    public int originalSize = -1;

    /// <summary>
    /// Inclusive voxel coordinates of the occupied region, written by SetDimensionsFromData and
    /// read by GetBoundsSize and GetDimensions; they keep their last values until that method runs
    /// again.
    /// </summary>
    private Vector3 _minBounds = Vector3.zero;
    private Vector3 _maxBounds = Vector3.zero;

    private void Awake()
    {
        modifyTerrain = GetComponent<ModifyTerrain>();
        // Built here, ahead of any Start, so shapes added early can be recorded; it overwrites
        // whatever list Unity deserialized into the public field.
        meshesUsed = new List<string>();
    }
    
    void Start()
    {        
        blockSizeLabel = ReferenceManagerStart.Instance.blockSizeLabel;

        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        { 
            SmartLocalization.LanguageManager languageManager = SmartLocalization.LanguageManager.Instance;
            // Subscribing and then calling the handler once sets the label for the current
            // language straight away; OnDestroy removes the same handler.
            languageManager.OnChangeLanguage += OnChangeLanguage;
            OnChangeLanguage(languageManager);
        }
     
        // Point filtering keeps each palette tile a flat colour instead of blending with
        // neighbouring tiles when sampled, and no mipmaps are made. The 64 and 32 sizes must match
        // the loops in ApplyTexturesFromData.
        coloursTexture = new Texture2D(64, 64, TextureFormat.ARGB32, false);
        coloursTexture.filterMode = FilterMode.Point;

        propertiesTexture = new Texture2D(32, 32, TextureFormat.ARGB32, false);
        propertiesTexture.filterMode = FilterMode.Point;
    }

    void OnDestroy()
    {
        // HasInstance is checked first so teardown does not go through Instance when no language
        // manager exists.
        if (SmartLocalization.LanguageManager.HasInstance)
        {
            SmartLocalization.LanguageManager languageManager = SmartLocalization.LanguageManager.Instance;
            languageManager.OnChangeLanguage -= OnChangeLanguage;
        }
    }

    void OnChangeLanguage(SmartLocalization.LanguageManager thisLanguageManager)
    {
        // Re-runs the label update so the invert-image text appears in the newly chosen language.
        ToggleInvertImageCheckbox();
    }
    
    /// <summary>
    /// Toggles whether image files will be imported inverted. A dark image will end up being lighter and vice versa
    /// </summary>
    public void ToggleInvertImageCheckbox()
    {   
        // Only the label text changes here. It is picked from the checkbox value, from the
        // localization table in the application mode checked in Start and from fixed English
        // strings otherwise, and nothing happens while the label is null.
        if (_invertImageLabel != null)
        {
            if (_invertImageCheckBox.value == true)
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    _invertImageLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("EditorScreen40");
                }
                else
                {
                    _invertImageLabel.text = "Images will be imported with [ff7700]darker[-] colours at the top";
                }
            }
            else
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    _invertImageLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("EditorScreen5");
                }
                else
                {
                    _invertImageLabel.text = "Images will be imported with [ff7700]lighter[-] colours at the top";
                }
            }

            // Runs after either source has set the text, so for the fa-IR culture both localized
            // and fixed strings pass through ArabicFixer.
            if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
            {
                // This code is to fix the Arabic text render issue in NGUI label
                _invertImageLabel.text = ArabicSupport.ArabicFixer.Fix(_invertImageLabel.text, false, false);
            }
        }
    }

    #region imageButtons


    /// <summary>
    /// Shows the browser to pick images to import into the grid
    /// </summary>
    public void ShowImageFileBrowser(bool opt)
    {
        // Only a true argument opens the picker; the coroutine runs on MakerAssets' instance, so
        // it lives with that object rather than this one.
        if (opt == true)
        {
            MakerAssets.Instance.StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Texture, 0));
        }
    }

    #endregion

    /// <summary>
    /// Unlike ClearAllData, records an undo state and rebuilds chunks, so the user can step back to
    /// the previous design.
    /// </summary>
    public void ClearAll()
    {   
        PicaVoxel.Frame targetFrame = modifyTerrain.voxelObject.GetCurrentFrame();

        // The box spans the whole frame, from 0 to each size minus one, and the undo state is
        // taken before GenerateNewFrame so it still holds the old voxels; recording it afterwards
        // would save an empty frame.
        PicaVoxel.PicaVoxelBox box = new PicaVoxel.PicaVoxelBox(new PicaVoxel.PicaVoxelPoint(Vector3.zero), new PicaVoxel.PicaVoxelPoint(targetFrame.XSize - 1, targetFrame.YSize - 1, targetFrame.ZSize - 1));
        modifyTerrain.AddChangeState(true, targetFrame.Voxels, box, new PicaVoxel.PicaVoxelPoint(targetFrame.XSize, targetFrame.YSize, targetFrame.ZSize), null, null);
   
        modifyTerrain.voxelObject.GetCurrentFrame().GenerateNewFrame();
        // Without this rebuild the visible meshes would keep showing the old blocks.
        modifyTerrain.voxelObject.UpdateAllChunks();

        // Clearing the list and passing it back empties the selection held by ModifyTerrain as
        // well.
        modifyTerrain._selectedPoints.Clear();
        modifyTerrain.SetSelection(modifyTerrain._selectedPoints, true);

        // Size markers are hidden because no blocks are left to measure.
        DimensionsManager.Instance.SetAllActive(false);

        meshesUsed.Clear();
    }

    public void ClearAllData()
    {
        // The selection goes with the blocks: its bounds are kept in VoxelPersistance, which
        // outlives the design, and the next design would show handles around them.
        modifyTerrain.ClearSelection();
        // Wipes both the main and wireframe volumes without an undo state or chunk rebuild;
        // CreateBlockerImage calls it after recording its own undo state.
        modifyTerrain.voxelObject.GetCurrentFrame().ClearData();
        modifyTerrain.wireframeVoxelObject.GetCurrentFrame().ClearData();
        meshesUsed.Clear();
    }

    public bool IsDesignEmpty()
    {
        // A missing voxelObject counts as empty, so callers can ask before any volume exists.
        if (modifyTerrain.voxelObject == null)
        {
            return true;
        }
        return modifyTerrain.voxelObject.IsEmpty();
    }

    public Vector3 SetDimensionsFromData()
    {
        _maxBounds = Vector3.zero;
        // The two seeds go by ref into SetBoundsValues, which writes the occupied region's corners
        // back into the fields; GetDimensions then sizes the result and also moves the markers.
        _minBounds = new Vector3(99f, 99f, 99f);

        modifyTerrain.voxelObject.GetCurrentFrame().SetBoundsValues(ref _minBounds, ref _maxBounds);
        return GetDimensions();
    }

    public Vector3 GetBoundsSize()
    {   
        // Size in voxels, not scaled by VoxelSize; the +1 counts both end cells. Example: min x 10
        // and max x 19 give width 10. It reads the stored bounds, so call SetDimensionsFromData
        // first for current values.
        int width = (int)_maxBounds.x - (int)_minBounds.x + 1;
        int height = (int)_maxBounds.y - (int)_minBounds.y + 1;
        int depth = (int)_maxBounds.z - (int)_minBounds.z + 1;
        return new Vector3(width, height, depth);
    }

    public Vector3 GetDimensions()
    {   
        // Same voxel counts as GetBoundsSize times VoxelSize, which the labels show as
        // millimetres. Example: width 10 with VoxelSize 2 gives 20, shown as 20mm, or as 20 ×
        // mmToInch with two decimals and an inch mark in imperial mode.
        int width = (int)_maxBounds.x - (int)_minBounds.x + 1;
        int height = (int)_maxBounds.y - (int)_minBounds.y + 1;
        int depth = (int)_maxBounds.z - (int)_minBounds.z + 1;
        Vector3 finalVector = new Vector3(width * modifyTerrain.voxelObject.VoxelSize, height * modifyTerrain.voxelObject.VoxelSize, depth * modifyTerrain.voxelObject.VoxelSize);

        // Marker work happens only when DimensionsManager is enabled; the returned size is the
        // same either way.
        if (DimensionsManager.Instance._enabled)
        {
            // The scan stops at the first chunk that is not empty; if none holds blocks the
            // markers are hidden and the size is returned without moving them.
            bool isEmpty = true;
            var chunks = modifyTerrain.voxelObject.GetCurrentFrame().GetChunks;
            var xCount = chunks.GetLength(0);
            var yCount = chunks.GetLength(1);
            var zCount = chunks.GetLength(2);
            for (int xIndex = 0; xIndex < xCount && isEmpty; xIndex++)
            {
                for (int yIndex = 0; yIndex < yCount && isEmpty; yIndex++)
                {
                    for (int zIndex = 0; zIndex < zCount && isEmpty; zIndex++)
                    {
                        var chunk = chunks[xIndex, yIndex, zIndex];
                        if (!chunk.IsEmpty)
                        {
                            isEmpty = false;
                        }
                    }
                }
            }
            if(isEmpty)
            {
                DimensionsManager.Instance.SetAllActive(false);
                return finalVector;
            }

            DimensionsManager.Instance.SetAllActive(true);
 
            // Marker positions are fractions of the frame size centred on zero, running from -0.5
            // to 0.5, and the +1 puts the upper marker on the far face of the last cell. Example:
            // XSize 40, min 10 and max 19 give -0.25 and 0.0, and the label sits at -0.125.
            float xMinPos = _minBounds.x / modifyTerrain.voxelObject.GetCurrentFrame().XSize - 0.5f;
            float xMaxPos = (_maxBounds.x + 1f) / modifyTerrain.voxelObject.GetCurrentFrame().XSize - 0.5f;

            // Only local z changes on each marker; the second marker takes its x and y from the
            // first one's position.
            ReferenceManagerEditor.Instance.blockerDimensionsX[0].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsX[0].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsX[0].transform.localPosition.y, xMinPos);
            ReferenceManagerEditor.Instance.blockerDimensionsX[1].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsX[0].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsX[0].transform.localPosition.y, xMaxPos);

            float labelPosX = (xMinPos + xMaxPos) / 2f;
            
            ReferenceManagerEditor.Instance.blockerDimensionsLabels[0].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsLabels[0].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsLabels[0].transform.localPosition.y, labelPosX);

            // Y is mirrored as 0.5 minus the fraction, so larger y values land at smaller
            // positions: with YSize 40, min 0 and max 9 give 0.5 and 0.25.
            float yMinPos = 0.5f - _minBounds.y / modifyTerrain.voxelObject.GetCurrentFrame().YSize;
            float yMaxPos = 0.5f - (_maxBounds.y + 1f) / modifyTerrain.voxelObject.GetCurrentFrame().YSize;

            ReferenceManagerEditor.Instance.blockerDimensionsY[0].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsY[0].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsY[0].transform.localPosition.y, yMinPos);
            ReferenceManagerEditor.Instance.blockerDimensionsY[1].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsY[0].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsY[0].transform.localPosition.y, yMaxPos);

            float labelPosY = (yMinPos + yMaxPos) / 2f;
            ReferenceManagerEditor.Instance.blockerDimensionsLabels[1].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsLabels[1].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsLabels[1].transform.localPosition.y, labelPosY);

            float zMinPos = _minBounds.z / modifyTerrain.voxelObject.GetCurrentFrame().ZSize - 0.5f;
            float zMaxPos = (_maxBounds.z + 1f) / modifyTerrain.voxelObject.GetCurrentFrame().ZSize - 0.5f;

            ReferenceManagerEditor.Instance.blockerDimensionsZ[0].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsZ[0].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsZ[0].transform.localPosition.y, zMinPos);
            ReferenceManagerEditor.Instance.blockerDimensionsZ[1].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsZ[0].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsZ[0].transform.localPosition.y, zMaxPos);

            float labelPosZ = (zMinPos + zMaxPos) / 2f;
            ReferenceManagerEditor.Instance.blockerDimensionsLabels[2].transform.localPosition = new Vector3(ReferenceManagerEditor.Instance.blockerDimensionsLabels[2].transform.localPosition.x, ReferenceManagerEditor.Instance.blockerDimensionsLabels[2].transform.localPosition.y, labelPosZ);

            // Conversion and number format both follow usingImperialSystem: inches with two
            // decimals, otherwise whole millimetres.
            Vector3 tempSize = (finalVector) * (DimensionsManager.Instance.usingImperialSystem ? DimensionsManager.Instance.mmToInch : 1f);
            ReferenceManagerEditor.Instance.blockerDimensionsLabels[0].text = tempSize.x.ToString(DimensionsManager.Instance.usingImperialSystem ? "F2" : "F0") + (DimensionsManager.Instance.usingImperialSystem ? " \"" : "mm");
            ReferenceManagerEditor.Instance.blockerDimensionsLabels[1].text = tempSize.y.ToString(DimensionsManager.Instance.usingImperialSystem ? "F2" : "F0") + (DimensionsManager.Instance.usingImperialSystem ? " \"" : "mm");
            ReferenceManagerEditor.Instance.blockerDimensionsLabels[2].text = tempSize.z.ToString(DimensionsManager.Instance.usingImperialSystem ? "F2" : "F0") + (DimensionsManager.Instance.usingImperialSystem ? " \"" : "mm");
        }
        return finalVector;
    }
    
    /// <summary>
    /// Coroutine that decodes a stored shape into a new frame object at the origin, aligns its
    /// colours to the current palette and hands it to AddShape, finishing only when AddShape does.
    /// </summary>
    public IEnumerator AddCapture(DataModelMesh dataModelMesh)
    {
        if (ReferenceManagerStart.Instance.selectableCamera.isSelected == false)
        {
            ReferenceManagerStart.Instance.selectableCamera.OnClick();
        }

        GameObject frameObj = (GameObject)Instantiate(modifyTerrain.voxelObject.FramePrefab, Vector3.zero, Quaternion.identity);
        PicaVoxel.Frame frame = frameObj.GetComponent<PicaVoxel.Frame>();
        frame.Deserialize(dataModelMesh.voxelData, false);
        //Adjust to current palette
        frame.AdjustToCurrentPalette();
   
        modifyTerrain.SelectColour(ReferenceManagerStart.Instance.currentColor, true);

        // Each id is recorded once, so meshesUsed acts as a set of the shapes added since the last
        // clear or load.
        if (meshesUsed.Contains(dataModelMesh.uniqueID) == false)
        {
            meshesUsed.Add(dataModelMesh.uniqueID);
        }

        yield return StartCoroutine(AddShape(frame));
    }

    /// <summary>
    /// Unique ids of shapes added through AddCapture; ClearAll, ClearAllData and LoadData empty it.
    /// </summary>
    public List<string> meshesUsed;

    /// <summary>
    /// Places a frame's voxels in an empty region near the centre of the main volume and updates
    /// undo, the wireframe copy and the selection, with a loading indicator shown during the
    /// search.
    /// </summary>
    public IEnumerator AddShape(PicaVoxel.Frame frame)
    {
        PicaVoxel.PicaVoxelPoint volumeSize = new PicaVoxel.PicaVoxelPoint(modifyTerrain.voxelObject.XSize, modifyTerrain.voxelObject.YSize, modifyTerrain.voxelObject.ZSize);
        PicaVoxel.PicaVoxelPoint frameSize = new PicaVoxel.PicaVoxelPoint(frame.XSize, frame.YSize, frame.ZSize);
        PicaVoxel.PicaVoxelPoint frameTopRightBack = new PicaVoxel.PicaVoxelPoint(frame.XSize - 1, frame.YSize - 1, frame.ZSize - 1);
        PicaVoxel.PicaVoxelBox frameBox = new PicaVoxel.PicaVoxelBox(new PicaVoxel.PicaVoxelPoint(0,0,0), frameTopRightBack);
        ShapeManager.Instance.ShowLoadingIndicator();
        yield return null; // let loading notice show on screen before starting algorithm

        PicaVoxel.PicaVoxelBox destBox = null;
        // The search runs within a single frame, so the indicator stays up until it returns; a
        // null box means no free region of the frame's size was found.
        destBox = PicaVoxel.Helper.GetCentralEmptyBox(ref modifyTerrain.voxelObject.GetCurrentFrame().Voxels, volumeSize, frameSize);
        ShapeManager.Instance.HideLoadingIndicator();

        if (destBox == null)
        {
            ShapeManager.Instance.ShowMessageAtTop(SmartLocalization.LanguageManager.Instance.GetTextValue("EditorScreenNoSpaceFound"));
        }
        else
        {
            // The undo state covers only destBox and is taken before the copy, so undoing restores
            // what that region held.
            modifyTerrain.AddChangeState(true, modifyTerrain.voxelObject.GetCurrentFrame().Voxels, destBox, volumeSize, null ,null);

            PicaVoxel.Helper.CopyVoxelsInBox(ref frame.Voxels, ref modifyTerrain.voxelObject.GetCurrentFrame().Voxels, frameBox, destBox, frameSize, volumeSize, true);
            
            modifyTerrain.voxelObject.UpdateAllChunks();

            // The wireframe volume receives the same region from the main volume, keeping the two
            // in step inside destBox.
            PicaVoxel.Helper.CopyVoxelsInBox(ref modifyTerrain.voxelObject.GetCurrentFrame().Voxels, ref modifyTerrain.wireframeVoxelObject.GetCurrentFrame().Voxels, destBox, destBox, volumeSize, volumeSize, true);
            
            // The placed region becomes the brush source, with both rotations reset to zero.
            VoxelPersistance.BrushSourceBounds = destBox;
            VoxelPersistance.BrushRotation = Vector3.zero;
            VoxelPersistance.BrushRotationQuantised = Vector3.zero;

            // Positions come from the frame's voxels shifted by destBox's lower corner, so the
            // selection lines up with the copied blocks in volume coordinates.
            HashSet<PicaVoxel.PicaVoxelPoint> selection = frame.GetAllArrayPositions(destBox.BottomLeftFront);

            modifyTerrain.SetSelection(selection, true);
            modifyTerrain.OnDataChanged();
        }
        // Runs whether or not space was found, so the materials are refreshed in both cases.
        ApplyTexturesFromData();
    }

    void SetSizeSlider(int size)
    {
    }

    /// <summary>
    /// Rebuilds the volume from a design string and returns false only for null input or when every
    /// decoding attempt fails. A string starting with MEv1 is base64 for LoadMainVolume. Other text
    /// is read as a legacy block grid, first as base64 and then as dot-separated numbers, and an
    /// empty string makes a fresh volume.
    /// </summary>
    public bool LoadData(string recipe)
    {
        if (recipe == null)
        {
            return false;
        }
        if (recipe != string.Empty)
        {
            bool isMEv1 = recipe.StartsWith("MEv1");

            if (isMEv1 == false)
            {
                // Legacy designs carry no palette, so slots 1–16 receive fixed colours and fixed
                // metallic and smoothness values before any block refers to them; MEv1 data leaves
                // the palette untouched here.
                PicaVoxel.Volume.PaletteColors[1] = new Color32(139, 4, 252, 255);
                PicaVoxel.Volume.PaletteColors[2] = new Color32(83, 83, 83, 255);
                PicaVoxel.Volume.PaletteColors[3] = new Color32(121, 211, 45, 255);
                PicaVoxel.Volume.PaletteColors[4] = new Color32(88, 17, 5, 255);
                PicaVoxel.Volume.PaletteColors[5] = new Color32(45, 20, 192, 255);
                PicaVoxel.Volume.PaletteColors[6] = new Color32(9, 70, 3, 255);
                PicaVoxel.Volume.PaletteColors[7] = new Color32(136, 57, 30, 255);
                PicaVoxel.Volume.PaletteColors[8] = new Color32(4, 122, 164, 255);
                PicaVoxel.Volume.PaletteColors[9] = new Color32(224, 210, 47, 255);
                PicaVoxel.Volume.PaletteColors[10] = new Color32(0, 0, 0, 255);
                PicaVoxel.Volume.PaletteColors[11] = new Color32(146, 163, 51, 255);
                PicaVoxel.Volume.PaletteColors[12] = new Color32(175, 175, 175, 255);
                PicaVoxel.Volume.PaletteColors[13] = new Color32(79, 88, 194, 255);
                PicaVoxel.Volume.PaletteColors[14] = new Color32(19, 65, 74, 255);
                PicaVoxel.Volume.PaletteColors[15] = new Color32(53, 12, 58, 255);
                PicaVoxel.Volume.PaletteColors[16] = new Color32(255, 255, 255, 255);

                for (int i = 1; i <= 16; i++)
                {
                    PicaVoxel.Volume.PaletteMetallic[i] = 77;
                    PicaVoxel.Volume.PaletteSmoothness[i] = 105;
                }
            }
            else
            {
                // Strips the four-character prefix so only the base64 body is decoded.
                recipe = recipe.Substring(4);
            }

            try
            {
                byte[] bytes = Convert.FromBase64String(recipe);

                if (isMEv1 == true)
                {
                    modifyTerrain.voxelObject.LoadMainVolume(bytes);
                }
                else if (isMEv1 == false)
                {
                    // The top three bits of byte 3 select the block size for the whole design.
                    // Example: 69 & 224 = 64, shifted by 5 gives index 2, block size 2, checkRange
                    // 1 and a 40-cell world.
                    int sizeIndex = (bytes[3] & 224) >> 5;
                    int actualBlockSize = GetActualBlockSize(sizeIndex);
                    // checkRange is the edge of the cube written for each kept cell after halving:
                    // 1 for sizes 1 and 2, otherwise half the size (2, 3 or 4).
                    int checkRange = actualBlockSize <= 2 ? 1 : actualBlockSize / 2;
                    PicaVoxel.Voxel tempVoxel;
                    int worldSize = actualBlockSize == 1 ? 80 : 40;

                    modifyTerrain.voxelObject.CreateNew(worldSize, worldSize, worldSize, true);
                    // Any length other than exactly 576000 bytes is read as four-byte records of
                    // x, y, z and type. Exactly 576000 is one byte per cell of the 120 × 40 × 120
                    // loop below.
                    if (bytes.Length != 576000)
                    {

                        for (int i = 0; i < bytes.Length; i += 4)
                        {
                            int xPos = bytes[i];
                            int yPos = bytes[i + 1];
                            // z is flipped as 79 minus the stored value, and the alignment test
                            // below still uses the raw stored z.
                            int zPos = 79 - bytes[i + 2];
                    
                     
                            int offsetXPos = Mathf.Abs(xPos - negativeOffsetX);
                            int offsetYPos = Mathf.Abs(yPos - negativeOffsetY);

                            // Only cells aligned to the block size are kept. Example with offsets
                            // 0 and block size 4: record (8, 12, 0, 3) passes, becomes x 4, y 6, z
                            // 39 after halving, and fills x 4–5, y 6–7, z 39 and 38 with data 4,
                            // eight voxels.
                            if (offsetXPos % actualBlockSize == 0 && offsetYPos % actualBlockSize == 0 && bytes[i + 2] % actualBlockSize == 0)
                            {
                                xPos = actualBlockSize == 1 ? xPos : xPos / 2;
                                yPos = actualBlockSize == 1 ? yPos : yPos / 2;
                                zPos = actualBlockSize == 1 ? zPos : zPos / 2;

                                // Subtraction binds tighter than &, so this keeps the low five
                                // bits, 0–31. Type 0 means no block, and other types are stored
                                // shifted up by one.
                                int voxelType = bytes[i + 3] & (1 << 5) - 1;
                                if (voxelType != 0)
                                {
                                    for (int xRange = 0; xRange < checkRange; xRange++)
                                    {
                                        for (int yRange = 0; yRange < checkRange; yRange++)
                                        {
                                            // z runs downward from the cell, matching the flip
                                            // applied to z.
                                            for (int zRange = 0; zRange > -checkRange; zRange--)
                                            {
                                                PicaVoxel.PicaVoxelPoint currentVoxelPoint = new PicaVoxel.PicaVoxelPoint(xPos + xRange, yPos + yRange, zPos + zRange);
                                                tempVoxel = new PicaVoxel.Voxel();
                                                tempVoxel.data = (byte)(voxelType + 1);
                                                modifyTerrain.voxelObject.SetVoxelAtArrayPosition(currentVoxelPoint, tempVoxel, true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // target walks the bytes in loop order, y fastest, then z, then x, so byte
                        // x*4800 + z*120 + y describes cell (x, y, z); it advances for every cell,
                        // kept or not.
                        int target = 0;
                        for (int x = 0; x < 120; x+=1)
                        {
                            for (int z = 0; z < 40; z+=1)
                            {
                                for (int y = 0; y < 120; y+=1)
                                {
                                    int zePos = 79 - z;
                                    int offsetXPos = Mathf.Abs(x - negativeOffsetX);
                                    int offsetYPos = Mathf.Abs(y - negativeOffsetY);

                                    // Alignment here tests zePos + 1 instead of the raw z: with
                                    // size 2, z 0 gives zePos 79 and passes, while z 1 gives 78
                                    // and is skipped.
                                    if (offsetXPos % actualBlockSize == 0 && offsetYPos % actualBlockSize == 0 && (zePos + 1) % actualBlockSize == 0)
                                    { 
                                        // The coordinates are halved into locals when the block
                                        // size is not 1, leaving the loop counters untouched.
                                        int xPos = actualBlockSize == 1 ? x : x / 2;
                                        int yPos = actualBlockSize == 1 ? y : y / 2;
                                        zePos = actualBlockSize == 1 ? zePos : zePos / 2;

                                        int voxelType = bytes[target] & (1 << 5) - 1;
                                        if (voxelType != 0)
                                        {
                                            for (int xRange = 0; xRange < checkRange; xRange++)
                                            {
                                                for (int yRange = 0; yRange < checkRange; yRange++)
                                                {
                                                    for (int zRange = 0; zRange > -checkRange; zRange--)
                                                    {
                                                        PicaVoxel.PicaVoxelPoint currentVoxelPoint = new PicaVoxel.PicaVoxelPoint(xPos + xRange, yPos + yRange, zePos + zRange);
                                                        tempVoxel = new PicaVoxel.Voxel();
                                                        tempVoxel.data = (byte)(voxelType + 1);
                                                        modifyTerrain.voxelObject.SetVoxelAtArrayPosition(currentVoxelPoint, tempVoxel, true);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    target++;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // When the first attempt throws, the base64 decode is tried again. If that decode
                // succeeds nothing more is read and loading carries on with the volume as it
                // stands; only a failing decode leads to the dot-separated parse.
                try
                {
                    byte[] bytes = Convert.FromBase64String(recipe);
                }
                catch
                {
                    try
                    {
                        // Text form: one decimal value per cell in the same x, z, y order, parsed
                        // with TryParse so an unreadable entry counts as 0, an empty cell. Too few
                        // entries throw and end in false.
                        string[] voxelData = recipe.Split('.');
                        int sizeIndex = -1;
                        int actualBlockSize = -1;
                        int checkRange = -1;
                        PicaVoxel.Voxel tempVoxel;
                        int target = 0;
                        int loopVoxel = 0;
                        for (int x = 0; x < 120; x+=1)
                        {
                            for (int z = 0; z < 40; z+=1)
                            {
                                for (int y = 0; y < 120; y+=1)
                                {
                                    int.TryParse(voxelData[target], out loopVoxel);
                                    // sizeIndex stays -1 only until the first entry is read, so
                                    // the first value fixes the block size and the volume is
                                    // created once.
                                    if (sizeIndex == -1)
                                    {
                                        sizeIndex = (loopVoxel & 224) >> 5;
                                        actualBlockSize = GetActualBlockSize(sizeIndex);
                                        checkRange = actualBlockSize <= 2 ? 1 : actualBlockSize / 2;
                                        int worldSize = actualBlockSize == 1 ? 80 : 40;
                                        modifyTerrain.voxelObject.CreateNew(worldSize, worldSize, worldSize, true);
                                    }
                                   

                                    int zePos = 79 - z;
                                    int offsetXPos = Mathf.Abs(x - negativeOffsetX);
                                    int offsetYPos = Mathf.Abs(y - negativeOffsetY);
                                
                                     
                                    if (offsetXPos % actualBlockSize == 0 && offsetYPos % actualBlockSize == 0  && (zePos + 1) % actualBlockSize == 0)
                                    {
                                        int xPos = actualBlockSize == 1 ? x : x / 2;
                                        int yPos = actualBlockSize == 1 ? y : y / 2;
                                        zePos = actualBlockSize == 1 ? zePos : zePos / 2;

                                        int voxelType = loopVoxel & (1 << 5) - 1;
                                        if (voxelType != 0)
                                        {
                                            for (int xRange = 0; xRange < checkRange; xRange++)
                                            {
                                                for (int yRange = 0; yRange < checkRange; yRange++)
                                                {
                                                    for (int zRange = 0; zRange > -checkRange; zRange--)
                                                    {
                                                        PicaVoxel.PicaVoxelPoint currentVoxelPoint = new PicaVoxel.PicaVoxelPoint(xPos + xRange, yPos + yRange, zePos + zRange);
                                                        tempVoxel = new PicaVoxel.Voxel();
                                                        tempVoxel.data = (byte)(voxelType + 1);
                                                        modifyTerrain.voxelObject.SetVoxelAtArrayPosition(currentVoxelPoint, tempVoxel, true);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    target++;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Returning here skips the undo reset, texture refresh and meshesUsed
                        // clearing below.
                        return false;
                    }
                }
            }
           
            // The MEv1 path does not call OnDataChanged here.
            if( isMEv1 == false)
            {
                modifyTerrain.OnDataChanged();
            }
        }
        else
        {
            // An empty string starts a blank design sized from saved preferences, 40 per axis when
            // none are saved.
            int x = PlayerPrefs.GetInt("BlockerEditingSizeX", 40);
            int y = PlayerPrefs.GetInt("BlockerEditingSizeY", 40);
            int z = PlayerPrefs.GetInt("BlockerEditingSizeZ", 40);

            modifyTerrain.voxelObject.CreateNew(x, y, z, true);
            modifyTerrain.OnDataChanged();
        }

        // Undo history restarts after each successful load, so undo cannot bring back the design
        // that was replaced.
        modifyTerrain.ResetUndoStates();

        ApplyTexturesFromData();

        meshesUsed.Clear();

        // The out-of-bounds object shows only for 40-wide volumes, such as legacy designs with a
        // block size other than 1.
        ReferenceManagerEditor.Instance.baseOutOfBoundsObject.SetActive(modifyTerrain.voxelObject.GetCurrentFrame().XSize == 40);

        if (SocialManager.Instance.isImageMaker == true)
        {
            // In image-maker mode the object is hidden again when ProductCreator.meshRendering is
            // set, and ProductCreator is told that loading finished.
            if (ProductCreator.meshRendering == true)
            {
                ReferenceManagerEditor.Instance.baseOutOfBoundsObject.SetActive(false);
            }

            ProductCreator.Instance.SendMessage("FinishLoadingDesign", 1);
        }
        return true;

    }

    /// <summary>
    /// Redraws both palette textures from PicaVoxel.Volume's palette arrays, uploads them, and
    /// points each chunk material at them with the shader chosen by PerfManager.
    /// </summary>
    public void ApplyTexturesFromData()
    {
        int index = 0;
        if (coloursTexture == null)
        {
            return;
        }

        // Grid lines appear only outside image-maker mode and when the ShowBlockerLines preference
        // is 1. Then each tile gets a grey border; otherwise the border takes the tile's own
        // colour and the tile is solid.
        bool showBlockerLines = (SocialManager.Instance.isImageMaker == false && PlayerPrefs.GetInt("ShowBlockerLines", 0) == 1);
        // Tiles run 16 × 16 with index = row * 16 + column, and the outer variable is the pixel
        // row because SetPixels32 takes x first and yCoord is passed there. Example: index 17 is
        // the tile at pixels x 4–7, y 4–7. Indices reach 255, so the palette arrays need at least
        // 256 entries.
        for (int xCoord = 0; xCoord < 64; xCoord += 4)
        {
            for (int yCoord = 0; yCoord < 64; yCoord += 4)
            {
                Color32 edgeColour = showBlockerLines ? (Color32)Color.grey : PicaVoxel.Volume.PaletteColors[index];
                // The 16 colours fill the 4×4 block row by row: a ring of 12 border pixels around
                // a 2×2 centre in the palette colour.
                coloursTexture.SetPixels32(yCoord, xCoord, 4, 4, new Color32[16]{
                    edgeColour,
                    edgeColour,
                    edgeColour,
                    edgeColour,
                    edgeColour,
                    PicaVoxel.Volume.PaletteColors[index],
                    PicaVoxel.Volume.PaletteColors[index],
                    edgeColour,
                    edgeColour,
                    PicaVoxel.Volume.PaletteColors[index],
                    PicaVoxel.Volume.PaletteColors[index],
                    edgeColour,
                    edgeColour,
                    edgeColour,
                    edgeColour,
                    edgeColour});

                index++;
            }
        }

        index = 0;
        // Same layout at 2×2 pixels per index. RGB carry metallic and alpha carries smoothness,
        // the channels the Standard shader reads from _MetallicGlossMap.
        for (int xCoord = 0; xCoord < 32; xCoord += 2)
        {
            for (int yCoord = 0; yCoord < 32; yCoord += 2)
            {
                Color32 propColour = new Color32(PicaVoxel.Volume.PaletteMetallic[index], PicaVoxel.Volume.PaletteMetallic[index], PicaVoxel.Volume.PaletteMetallic[index], PicaVoxel.Volume.PaletteSmoothness[index]);

                propertiesTexture.SetPixels32(yCoord, xCoord, 2, 2, new Color32[4] {
                propColour,
                propColour,
                propColour,
                propColour});

                index++;
            }
        }

        // Apply uploads the pixel changes; without it the GPU copies would keep the old palette.
        coloursTexture.Apply();
        propertiesTexture.Apply();

        // Chunks are only touched when a current frame with chunks exists; the textures are
        // updated either way.
        if (modifyTerrain.voxelObject.GetCurrentFrame() != null && modifyTerrain.voxelObject.GetCurrentFrame().GetChunks != null)
        {
            var chunks = modifyTerrain.voxelObject.GetCurrentFrame().GetChunks;
            var xCount = chunks.GetLength(0);
            var yCount = chunks.GetLength(1);
            var zCount = chunks.GetLength(2);
            for (int xIndex = 0; xIndex < xCount; xIndex++)
            {
                for (int yIndex = 0; yIndex < yCount; yIndex++)
                {
                    for (int zIndex = 0; zIndex < zCount; zIndex++)
                    {
                        var chunk = chunks[xIndex, yIndex, zIndex];
                        // Texture and shader are set on sharedMaterial, so the change reaches
                        // every renderer using that material rather than a per-renderer copy.
                        Material mat = chunk.GetComponent<MeshRenderer>().sharedMaterial;

                        mat.mainTexture = coloursTexture;

                        // With high-quality shaders the Standard shader gets the properties
                        // texture as its metallic gloss map, and the keyword turns that map on.
                        // Otherwise the legacy diffuse shader uses only the colour texture.
                        if (PerfManager.Instance.highQualityShadersOn == true)
                        {
                            Shader standardShader = Shader.Find("Standard");

                            if (mat.shader != standardShader)
                            {
                                mat.shader = standardShader;
                            }

                            mat.SetTexture("_MetallicGlossMap", propertiesTexture);
                            mat.EnableKeyword("_METALLICGLOSSMAP");
                        }
                        else
                        {
                            Shader legacyShader = Shader.Find("Legacy Shaders/Diffuse");

                            if (mat.shader != legacyShader)
                            {
                                mat.shader = legacyShader;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces each pixel with its luminance, keeping alpha, and uploads the result;
    /// CreateBlockerImage takes block heights from these grey values.
    /// </summary>
    void MakeGrayscale(Texture2D tex)
    {
        Color[] c = tex.GetPixels();
        for (int i = 0; i < c.Length; ++i)
        {
            float grayscale = c[i].grayscale;
            c[i] = new Color(grayscale, grayscale, grayscale, c[i].a);
        }
        tex.SetPixels(c);
        tex.Apply();
    }
    
    /// <summary>
    /// Turns a picture into blocks after putting the previous design into an undo step. The picture
    /// is scaled to the volume width, its colours are reduced into the palette, and each pixel
    /// becomes a column whose height follows its brightness. The texture passed in is resized in
    /// place and destroyed at the end, so callers must not use it afterwards.
    /// </summary>
    public void CreateBlockerImage(Texture2D texture)
    {   
        // clear undo state, put previous design into an undo step
        PicaVoxel.Frame targetFrame = modifyTerrain.voxelObject.GetCurrentFrame();
        PicaVoxel.PicaVoxelBox box = new PicaVoxel.PicaVoxelBox(new PicaVoxel.PicaVoxelPoint(Vector3.zero), new PicaVoxel.PicaVoxelPoint(targetFrame.XSize - 1, targetFrame.YSize - 1, targetFrame.ZSize - 1));
        // The palette-changed flag is set before AddChangeState so that call sees it, as this
        // import rewrites the palette.
        modifyTerrain._paletteChanged = true;
        modifyTerrain.AddChangeState(true, targetFrame.Voxels, box, new PicaVoxel.PicaVoxelPoint(targetFrame.XSize, targetFrame.YSize, targetFrame.ZSize), null, null);
        ClearAllData();
        modifyTerrain.voxelObject.GetCurrentFrame().GenerateNewFrame();

        int width = texture.width;
        int height = texture.height;
        int size = modifyTerrain.voxelObject.GetCurrentFrame().XSize;

        // The longer side is scaled to the volume's x size and the other side keeps the aspect
        // ratio. Example: 200 × 100 with size 40 gives ratio 20, so the texture becomes 40 × 20.
        if (width > height)
        {
            float ratio = (height / (float)width) * size;
            int intRatio = Mathf.RoundToInt(ratio);

            TextureScale.Bilinear(texture, size, intRatio);
        }
        else if(height > width)
        {
            float ratio = (width / (float)height) * size;
            int intRatio = Mathf.RoundToInt(ratio);
            
            TextureScale.Bilinear(texture, intRatio, size);
        }
        else
        {
            TextureScale.Bilinear(texture, size, size);
        }


        // Colours are read after scaling but before MakeGrayscale, so they keep the original hues
        // at the same pixel positions as the grey values read later.
        Color32[] originalColours = texture.GetPixels32();

        ColourQuantizer.Instance.Prepare();

        foreach (var color in originalColours)
        {
            ColourQuantizer.Instance.AddColor(color);
        }

        // Slot 0 and the last slot are left alone. With 256 slots, slots 1–128 get palette entries
        // 0–127 and slots 129–254 get entries from 130 on, and reference counts for the written
        // slots restart at 0 to be rebuilt per pixel below.
        var palette = ColourQuantizer.Instance.OnGetPalette(254);
        for (int i = 0; i < PicaVoxel.Volume.PaletteColors.Length - 2; i++)
        {
            if (i < PicaVoxel.Volume.PaletteColors.Length / 2)
            {
                PicaVoxel.Volume.PaletteColors[i + 1] = palette[i];
            }
            else
            {
                PicaVoxel.Volume.PaletteColors[i + 1] = palette[i + 2];
            }
            PicaVoxel.Volume.PaletteRefCount[i + 1] = 0;
        }

        // Textures are refreshed now so the new palette is in place; they are refreshed again once
        // the blocks exist.
        ApplyTexturesFromData();

        MakeGrayscale(texture);
        Color[] colours = texture.GetPixels();

        int imageWidth = texture.width;
        int imageHeight = texture.height;

        int currImageX = 0;
        int currImageY = 0;

        int currentX = 0;

        // Columns start at layer YSize - 1 along the third axis and grow toward 0.
        int heightAdjustment = modifyTerrain.voxelObject.GetCurrentFrame().YSize - 1;

        for (int x = 0; x < colours.Length; x++)
        {
            // Height is the HSV value of the grey pixel times 10, rounded. Example: value 0.46
            // gives 5, and the extra base voxel makes 6 voxels from YSize - 1 down to YSize - 6,
            // unless imageMaxHeight is lower.
            int computedHeight = Mathf.RoundToInt(ColorPicker.RGBColorToHSVColor(colours[x])[2] * 10);

            if (computedHeight > 0)
            {
                // IndexOf needs an exact match with a palette slot; when the closest colour is not
                // found, index 254 is used instead.
                int currentPaletteIndex = Array.IndexOf(PicaVoxel.Volume.PaletteColors, ColourQuantizer.Instance.GetClosestColour(originalColours[x]));
                if (currentPaletteIndex == -1)
                {
                    currentPaletteIndex = 254;
                }
                PicaVoxel.Volume.PaletteRefCount[currentPaletteIndex]++;

                computedHeight++; //if it is no white at all then we add at least 1 visible voxel

                if (computedHeight > imageMaxHeight)
                {
                    computedHeight = imageMaxHeight;
                }

                int currentHeight = heightAdjustment;
                for (int y = 0; y < computedHeight; y++)
                {
                    modifyTerrain.voxelObject.SetVoxelAtArrayPosition(currentX, currImageY, currentHeight, new PicaVoxel.Voxel { data = (byte)(currentPaletteIndex) });
                    currentHeight--;
                }
            }
            else //leaves a voxel behind to signify where the image was meant to be, in case the renderer is not able to render through glass(wireframe)
            {
                // These pixels count toward slot 1, the palette index of the marker voxel.
                PicaVoxel.Volume.PaletteRefCount[1]++;
                modifyTerrain.voxelObject.SetVoxelAtArrayPosition(currentX, currImageY, heightAdjustment, new PicaVoxel.Voxel { data = 1 });
            }
            currentX++; //go to the next pixel position in the X axis
            currImageX++; //go to the next pixel in the image.

            // Pixels come row by row with x fastest, so reaching the width moves to the next row
            // and restarts x; currentX and currImageX always hold the same value.
            if (currImageX >= imageWidth)
            {
                currImageY++; //if x axis in texture reaches its limit then we reset x axis to (0,0) and increment y axis
                currentX = 0;
                currImageX = 0;
            }
        }

        ApplyTexturesFromData();

        modifyTerrain.voxelObject.UpdateAllChunks();

        // The caller's texture is destroyed here, after all its pixels were read.
        Destroy(texture);
        modifyTerrain.OnDataChanged();

        // Points are only requested when SocialManager reports a connection.
        if (SocialManager.Instance.m_bIsConnectedToInternet)
            SocialManager.Instance.AwardPoints("import_blocker_image");
    }

    /// <summary>
    /// Maps the three-bit size field of legacy designs to a block edge: 0 gives 4, 1 gives 1, 2
    /// gives 2, 3 gives 6, and anything else, 4–7 included, gives 8.
    /// </summary>
    public int GetActualBlockSize(int sizeIndex)
    {
        if (sizeIndex == 0)
            return 4;
        else if (sizeIndex == 1)
            return 1;
        else if (sizeIndex == 2)
            return 2;
        else if (sizeIndex == 3)
            return 6;
        return 8;
    }

    /// <summary>
    /// Fetches the icons on first use, then shows the block size for the slider position. Values
    /// are compared exactly, so only 0.25, 0.5, 0.75 and 1 pick icons 1–4 with labels 2, 4, 6 and
    /// 8; any other value, 0 included, gives icon 0 and label 1.
    /// </summary>
    private void UpdateSliderIcons()
    {
        if (blockSizeIcons == null)
        {
            blockSizeIcons = ReferenceManagerStart.Instance.blockSizeIcons;
        }

        int selectedIcon = 0;

        if (blockSizeSlider.value == 0.25f)
        {
            selectedIcon = 1;
            blockSizeLabel.text = "2";
        }
        else if (blockSizeSlider.value == 0.5f)
        {
            selectedIcon = 2;
            blockSizeLabel.text = "4";
        }
        else if (blockSizeSlider.value == 0.75f)
        {
            selectedIcon = 3;
            blockSizeLabel.text = "6";
        }
        else if (blockSizeSlider.value == 1)
        {
            selectedIcon = 4;
            blockSizeLabel.text = "8";
        }
        else
        {
            blockSizeLabel.text = "1";
        }

        // At most one icon gets the selected colour and the rest get the unselected one.
        for (int i = 0; i < blockSizeIcons.Length; i++)
        {
            if (i == selectedIcon)
            {
                blockSizeIcons[i].color = selectedIconColour;
            }
            else
            {
                blockSizeIcons[i].color = unselectedIconColour;
            }
        }
    }
}
