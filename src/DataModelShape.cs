/*
 * Keeps a shape's animation as time-stamped keyframes inside one serializable base record,
 * together with shape-wide settings such as mesh and texture IDs, snapping, gear dimensions and an
 * ordered modifier list. Every time-based read goes through GetKeyframeIndex to find the keyframe
 * pair around a time and blends them linearly (the snap rotation by quaternion slerp), clamping to
 * the first or last keyframe outside that range. Every time-based write calls the same lookup with
 * insertion enabled, so it either reuses a keyframe within KEYFRAME_RESOLUTION of the time or
 * first inserts one interpolated from its neighbours, then overwrites fields. World-space scale
 * and shear edits compose a matrix from the current values and split it back into position,
 * rotation, scale and shear. Lookups assume keyframes sorted by time, and modifier parameters sit
 * in one flat list per keyframe whose offsets follow the order of the modifier list.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using UnityEngine;
using DataModel;

[Serializable]
public partial class DataModelShape
{
    /// <summary>
    /// Two times closer than this count as the same keyframe when a write looks one up; with
    /// keyframes at 0 and 1, a write at 1.05 edits the keyframe at 1 instead of inserting a new
    /// one.
    /// </summary>
    const float KEYFRAME_RESOLUTION = 0.1f;    

    /// <summary>
    /// Holds all of the shape's state; serialization reads and writes only this object, and every
    /// method here works on its keyframes and modifiers lists.
    /// </summary>
    public DataModelShapeBase modelBase;

    public DataModelShape()
    {
        // CreateShape replaces the keyframe list with its single starting keyframe after calling
        // this constructor.
        modelBase = new DataModelShapeBase();
    }

    public DataModelShape(DataModelShapeBase dataModelBase )
    {
        // Only a null modifiers list is replaced with an empty one, since the modifier methods use
        // it without a null check; keyframes is taken as given.
        modelBase = dataModelBase;
        if (modelBase.modifiers == null)
        {
            modelBase.modifiers = new List<ModifierType>();
        }
    }
    #region SERIALIZE
    public byte[] DoSerialize()
    {
        // Writes modelBase through DataModelSerializer into an in-memory stream and returns the
        // bytes; nothing outside modelBase is stored.
        DataModelSerializer protoTypeModel = new DataModelSerializer();

        System.IO.MemoryStream msTemp = new System.IO.MemoryStream();
        protoTypeModel.Serialize(msTemp, modelBase);

        // Get the array
        byte[] normalData = msTemp.ToArray();
        msTemp.Close();
        return normalData;
    }

    public void DoDeserialize( byte[] data )
    {
        DataModelSerializer protoTypeModel = new DataModelSerializer();
        System.IO.MemoryStream msTemp = new System.IO.MemoryStream( data, 0, data.Length );        
        // modelBase is passed in as the object to fill and nothing is assigned from the call, so
        // the result depends on the serializer populating that instance.
        protoTypeModel.Deserialize(msTemp, modelBase, typeof(DataModelShapeBase));
        msTemp.Close();
        // Restores an empty modifiers list when the data held none, as the constructor does, so
        // modifier offsets can still be computed.
        if( modelBase.modifiers == null )
        {
            modelBase.modifiers = new List<ModifierType>();
        }
    }
    #endregion

    /// <summary>
    /// Converts between the extrude delta and stored scaleZ values in Extrude; the height limits
    /// are multiplied by it too.
    /// </summary>
    const float SCALEFACTOR = 50f;

    #region STATIC

    /// <summary>
    /// Blends each channel separately; Mathf.Lerp clamps t to 0..1, so results stay within byte
    /// range, and the cast truncates, e.g. 0 to 255 at t = 0.5 gives 127.5 and stores 127.
    /// </summary>
    public static SerializableColor LerpColor(SerializableColor from, SerializableColor to, float t)
    {
        SerializableColor color = new SerializableColor();
        color.r = (byte)(Mathf.Lerp(from.r, to.r, t));
        color.g = (byte)(Mathf.Lerp(from.g, to.g, t));
        color.b = (byte)(Mathf.Lerp(from.b, to.b, t));
        color.a = (byte)(Mathf.Lerp(from.a, to.a, t));
        return color;
    }

    public static Color32 SerializableColorToColor32(SerializableColor color)
    {
        // Straight channel copy between the storage type and Unity's 8-bit color, with no rounding
        // or scaling.
        return new Color32(color.r, color.g, color.b, color.a);
    }

    public static SerializableColor Color32ToSerializableColor(Color32 color)
    {
        return new SerializableColor(color.r, color.g, color.b, color.a);
    }

    /// <summary>
    /// Counter shared by all shapes; it is incremented before use, so the first shape created gets
    /// ID 1, and nothing in this class resets it or sets it from loaded data.
    /// </summary>
    public static int lastShapeID = 0;

    /// <summary>
    /// Builds a new shape with exactly one keyframe at time 0 holding the given position and scale
    /// plus default colors, texture tiling and material values. Snapping starts on only when the
    /// current design is a ToyDesigner, and gear meshes get one of two gear presets. Each call
    /// takes the next value of lastShapeID as the shape's ID.
    /// </summary>
    public static DataModelShape CreateShape(string meshId, string textureId, Vector3 vInitialPosition, Vector3 vInitialScale, int parentShapeID = -1)
    {
        DataModelShape dataModel = new DataModelShape();        
        dataModel.modelBase.keyframes = new List<DataKeyframe>();
        DataKeyframe keyframe = new DataKeyframe();        
        keyframe.positionX = vInitialPosition.x;
        keyframe.positionY = vInitialPosition.y;
        keyframe.positionZ = vInitialPosition.z;
        keyframe.scaleX = vInitialScale.x;
        keyframe.scaleY = vInitialScale.y;
        keyframe.scaleZ = vInitialScale.z;
        keyframe.gradRamp = 0.2f;
        keyframe.gradTexRamp = 0.2f;
        keyframe.time = 0;
        keyframe.rotation = 0f;
        keyframe.shearX = 0f;
        keyframe.shearY = 0f;
        keyframe.colorPrimary = new SerializableColor(200, 200, 200, 255);
        keyframe.colorSecondary = new SerializableColor(100, 100, 100, 255);
        keyframe.colorOutline = new SerializableColor(40, 40, 40, 255);
        keyframe.colorGradient = new SerializableColor(0, 0, 0, 255);
        keyframe.colorTexGradient = new SerializableColor(255, 255, 255, 255);
        keyframe.texScaleX = 0.5f;
        keyframe.texScaleY = 0.5f;
        keyframe.texOffsetX = 0;
        keyframe.texOffsetY = 0;
        keyframe.outlineWidth = 0f;

		// Maker3D shapes start with an outline width of 1; elsewhere it stays 0, which makes
		// SetComponentsToMaterial skip the outline properties.
		if(SocialManager.Instance.application == EnuApplication.Maker3D)		
		keyframe.outlineWidth= 1f;
		
        keyframe.snapOffsetZ = 0;
        keyframe.snapRotationX = 0;
        keyframe.snapRotationY = 0;
        keyframe.snapRotationZ = 0;
        // Metallic, smoothness and normal strength come from ShapeManager defaults, so they follow
        // whatever the manager holds at creation time.
        keyframe.metallic = ShapeManager.Instance.defaultShapeMetallic;
        keyframe.smoothness = ShapeManager.Instance.defaultShapeSmoothness;
        keyframe.normalStrength = ShapeManager.Instance.defaultShapeNormalStrength;
        // Empty because a new shape has no modifiers; AddModifier pads every keyframe later.
        keyframe.modifierParams = new List<float>();
        dataModel.modelBase.keyframes.Add(keyframe);
        dataModel.modelBase.meshUID = meshId;
        dataModel.modelBase.textureUID = textureId;
        dataModel.modelBase.isVideo = false;
        // GetDesign is checked for null first, so with no design open the shape starts without
        // snapping.
        dataModel.modelBase.isSnapping = ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.ToyDesigner ? true : false;
        dataModel.modelBase.modifiers = new List<ModifierType>();
        lastShapeID++;
        dataModel.modelBase.shapeID = lastShapeID;
        dataModel.modelBase.parentShapeID = parentShapeID;
        // Gear fields are filled only for meshes whose data reports METASHAPE_GEAR; other meshes
        // leave them at whatever DataModelShapeBase starts with.
        if (MeshManager.Instance.GetMeshData(meshId) != null && MeshManager.Instance.GetMeshData(meshId).meshType == MeshType.METASHAPE_GEAR)
        {
            // A mesh name containing custom selects the first preset; any other gear mesh gets the
            // second, with 10 teeth and zero offsets.
            if (MeshManager.Instance.GetMeshData(meshId).meshName.Contains("custom"))
            {
                dataModel.modelBase.gearRadius = 20f;
                dataModel.modelBase.gearThickness = 4.5f;
                dataModel.modelBase.toothCount = 12;
                dataModel.modelBase.toothLength = 6.57f;
                dataModel.modelBase.toothWidth = -0.98f;
                dataModel.modelBase.toothAngleOffset = 2.93f;
                dataModel.modelBase.toothSkew = 3.36f;
                dataModel.modelBase.toothValleySize = -1.48f;
                dataModel.modelBase.toothValleyAngleOffset = 2.48f;
                dataModel.modelBase.twistAngle = 4.93f;
            }
            else
            {
                dataModel.modelBase.gearRadius = 20f;
                dataModel.modelBase.gearThickness = 5f;
                dataModel.modelBase.toothCount = 10;
                dataModel.modelBase.toothLength = 6f;
                dataModel.modelBase.toothWidth = 0f;
                dataModel.modelBase.toothAngleOffset = 0f;
                dataModel.modelBase.toothSkew = 0f;
                dataModel.modelBase.toothValleySize = 0f;
                dataModel.modelBase.toothValleyAngleOffset = 0f;
                dataModel.modelBase.twistAngle = 0f;
            }
        }
        return dataModel;
    }

    #endregion

    #region KEYFRAME MANAGEMENT
    /// <summary>
    /// Inserts a keyframe for fTime at nIndex, which GetKeyframeIndex chooses so the list stays
    /// time-ordered. Past the end it copies the last keyframe, at 0 it copies the first, and in
    /// between it interpolates every field from the two neighbours, so the animation at fTime looks
    /// unchanged until a setter writes to it. Needs at least one existing keyframe.
    /// </summary>
    private void InsertKeyframe(float fTime, int nIndex)
    {
        if (nIndex >= modelBase.keyframes.Count)
        {
            modelBase.keyframes.Add(new DataKeyframe(modelBase.keyframes[nIndex - 1]));
            modelBase.keyframes[nIndex].time = fTime;
        }
        else if (nIndex == 0)
        {
            modelBase.keyframes.Insert(0, new DataKeyframe(modelBase.keyframes[0]));
            modelBase.keyframes[0].time = fTime;
        }
        else
        {
            // Fraction of the way from the previous keyframe to the next; with neighbours at times
            // 0 and 2 and fTime 0.5 this is 0.25, so positions 0 and 8 give 2.
            float fLerpFactor = (fTime - modelBase.keyframes[nIndex - 1].time) / (modelBase.keyframes[nIndex].time - modelBase.keyframes[nIndex - 1].time);
            DataKeyframe newKeyframe = new DataKeyframe();
            newKeyframe.time = fTime;
            newKeyframe.positionX = Mathf.Lerp(modelBase.keyframes[nIndex - 1].positionX, modelBase.keyframes[nIndex].positionX, fLerpFactor);
            newKeyframe.positionY = Mathf.Lerp(modelBase.keyframes[nIndex - 1].positionY, modelBase.keyframes[nIndex].positionY, fLerpFactor);
            newKeyframe.positionZ = Mathf.Lerp(modelBase.keyframes[nIndex - 1].positionZ, modelBase.keyframes[nIndex].positionZ, fLerpFactor);
            newKeyframe.rotation = Mathf.Lerp(modelBase.keyframes[nIndex - 1].rotation, modelBase.keyframes[nIndex].rotation, fLerpFactor);
            newKeyframe.scaleX = Mathf.Lerp(modelBase.keyframes[nIndex - 1].scaleX, modelBase.keyframes[nIndex].scaleX, fLerpFactor);
            newKeyframe.scaleY = Mathf.Lerp(modelBase.keyframes[nIndex - 1].scaleY, modelBase.keyframes[nIndex].scaleY, fLerpFactor);
            newKeyframe.scaleZ = Mathf.Lerp(modelBase.keyframes[nIndex - 1].scaleZ, modelBase.keyframes[nIndex].scaleZ, fLerpFactor);
            newKeyframe.shearX = Mathf.Lerp(modelBase.keyframes[nIndex - 1].shearX, modelBase.keyframes[nIndex].shearX, fLerpFactor);
            newKeyframe.shearY = Mathf.Lerp(modelBase.keyframes[nIndex - 1].shearY, modelBase.keyframes[nIndex].shearY, fLerpFactor);
            // Colors blend per channel through LerpColor, truncated to whole byte values.
            newKeyframe.colorPrimary = LerpColor(modelBase.keyframes[nIndex - 1].colorPrimary, modelBase.keyframes[nIndex].colorPrimary, fLerpFactor);
            newKeyframe.colorSecondary = LerpColor(modelBase.keyframes[nIndex - 1].colorSecondary, modelBase.keyframes[nIndex].colorSecondary, fLerpFactor);
            newKeyframe.colorOutline = LerpColor(modelBase.keyframes[nIndex - 1].colorOutline, modelBase.keyframes[nIndex].colorOutline, fLerpFactor);
            newKeyframe.colorGradient = LerpColor(modelBase.keyframes[nIndex - 1].colorGradient, modelBase.keyframes[nIndex].colorGradient, fLerpFactor);
            newKeyframe.colorTexGradient = LerpColor(modelBase.keyframes[nIndex - 1].colorTexGradient, modelBase.keyframes[nIndex].colorTexGradient, fLerpFactor);
            newKeyframe.texScaleX = Mathf.Lerp(modelBase.keyframes[nIndex - 1].texScaleX, modelBase.keyframes[nIndex].texScaleX, fLerpFactor);
            newKeyframe.texScaleY = Mathf.Lerp(modelBase.keyframes[nIndex - 1].texScaleY, modelBase.keyframes[nIndex].texScaleY, fLerpFactor);
            newKeyframe.texOffsetX = Mathf.Lerp(modelBase.keyframes[nIndex - 1].texOffsetX, modelBase.keyframes[nIndex].texOffsetX, fLerpFactor);
            newKeyframe.texOffsetY = Mathf.Lerp(modelBase.keyframes[nIndex - 1].texOffsetY, modelBase.keyframes[nIndex].texOffsetY, fLerpFactor);
            newKeyframe.gradRamp = Mathf.Lerp(modelBase.keyframes[nIndex - 1].gradRamp, modelBase.keyframes[nIndex].gradRamp, fLerpFactor);
            newKeyframe.gradTexRamp = Mathf.Lerp(modelBase.keyframes[nIndex - 1].gradTexRamp, modelBase.keyframes[nIndex].gradTexRamp, fLerpFactor);
            newKeyframe.outlineWidth = Mathf.Lerp(modelBase.keyframes[nIndex - 1].outlineWidth, modelBase.keyframes[nIndex].outlineWidth, fLerpFactor);
            newKeyframe.metallic = Mathf.Lerp(modelBase.keyframes[nIndex - 1].metallic, modelBase.keyframes[nIndex].metallic, fLerpFactor);
            newKeyframe.smoothness = Mathf.Lerp(modelBase.keyframes[nIndex - 1].smoothness, modelBase.keyframes[nIndex].smoothness, fLerpFactor);
            newKeyframe.normalStrength = Mathf.Lerp(modelBase.keyframes[nIndex - 1].normalStrength, modelBase.keyframes[nIndex].normalStrength, fLerpFactor);
            // The snap offset is reset to 0 rather than blended from the neighbours; the snap
            // angles below blend per Euler angle.
            newKeyframe.snapOffsetZ = 0;
            newKeyframe.snapRotationX = Mathf.Lerp(modelBase.keyframes[nIndex - 1].snapRotationX, modelBase.keyframes[nIndex].snapRotationX, fLerpFactor);
            newKeyframe.snapRotationY = Mathf.Lerp(modelBase.keyframes[nIndex - 1].snapRotationY, modelBase.keyframes[nIndex].snapRotationY, fLerpFactor);
            newKeyframe.snapRotationZ = Mathf.Lerp(modelBase.keyframes[nIndex - 1].snapRotationZ, modelBase.keyframes[nIndex].snapRotationZ, fLerpFactor);
            // Takes the count from the previous keyframe and indexes the next one the same way;
            // AddModifier and RemoveModifier change every keyframe together, which keeps the
            // counts equal.
            for (int i = 0; i < modelBase.keyframes[nIndex - 1].modifierParams.Count; ++i)
            {
                newKeyframe.modifierParams.Add(Mathf.Lerp(modelBase.keyframes[nIndex - 1].modifierParams[i], modelBase.keyframes[nIndex].modifierParams[i], fLerpFactor));
            }
            // Inserting at nIndex pushes the later keyframe to nIndex + 1, so nIndex now names the
            // new keyframe for the caller.
            modelBase.keyframes.Insert(nIndex, newKeyframe);
        }
    }

    /// <summary>
    /// Changes only the time stamp and does not reorder; call SortKeyframe afterwards, since
    /// GetKeyframeIndex stops at the first later keyframe and relies on ascending times.
    /// </summary>
    public void MoveKeyframe(int keyframeIndex, float ft)
    {
        if (modelBase.keyframes.Count > 0 && keyframeIndex < modelBase.keyframes.Count)
        {
            modelBase.keyframes[keyframeIndex].time = ft;
        }
    }

    public void SortKeyframe()
    {
        // Orders keyframes by ascending time with List.Sort, which is not stable, so keyframes
        // with equal times may swap places.
        modelBase.keyframes.Sort((DataKeyframe k1, DataKeyframe k2) => { return k1.time.CompareTo(k2.time); });
    }

    public void DeleteKeyframe(int keyframeIndex)
    {
        // Refuses to remove the last remaining keyframe, so lookups keep at least one keyframe to
        // clamp to.
        if (modelBase.keyframes.Count > 1 && keyframeIndex < modelBase.keyframes.Count)
        {
            modelBase.keyframes.RemoveAt(keyframeIndex);
        }
    }
    #endregion

    public void OutputDebug(float fTime)
    {
        // Logs one line per keyframe with its time, XY position, rotation, XY scale, shear and
        // primary color.
        for (int i = 0; i < modelBase.keyframes.Count; ++i)
        {
            Debug.Log("keyframe " + i + " at " + modelBase.keyframes[i].time + " pos " +
                modelBase.keyframes[i].positionX + "," + modelBase.keyframes[i].positionY +
                " rot " + modelBase.keyframes[i].rotation + " Scale " + modelBase.keyframes[i].scaleX + "," + modelBase.keyframes[i].scaleY +
                 " Shear " + modelBase.keyframes[i].shearX + "," + modelBase.keyframes[i].shearY +
                " Color" + SerializableColorToColor32(modelBase.keyframes[i].colorPrimary).ToString());
        }
    }

    public float GetShapeAnimationLength()
    {
        // The last keyframe's time equals the animation length only while keyframes are sorted;
        // with no base, list or keyframes the result is 0.
        if( modelBase != null && modelBase.keyframes != null && modelBase.keyframes.Count > 0 )
        {
            return modelBase.keyframes[modelBase.keyframes.Count - 1].time;
        }
        return 0f;
    }

    /// <summary>
    /// Finds where fTime falls among the time-ordered keyframes. Reading with keyframes at 0, 1 and
    /// 2: fTime 1.5 gives index 2 enclosed, blended with index 1; fTime 1 also gives index 2
    /// enclosed with a blend factor of 0; fTime -1 gives 0 and fTime 3 gives 2, neither enclosed. A
    /// read with no keyframes gives -1. Writing returns an existing keyframe within
    /// KEYFRAME_RESOLUTION, or inserts one and returns its index.
    /// </summary>
    public void GetKeyframeIndex(float fTime, bool bAddIfNotExisting, out int nIndex, out bool bEnclosed)
    {
        bEnclosed = false;
        for (int i = 0; i < modelBase.keyframes.Count; ++i)
        {
            // The closeness check runs before the ordering check, so a write just before a
            // keyframe, e.g. 0.95 against one at 1, reuses it instead of inserting.
            if (bAddIfNotExisting && Mathf.Abs(modelBase.keyframes[i].time - fTime) < KEYFRAME_RESOLUTION)
            {
                nIndex = i;
                return;
            }
            else if (fTime < modelBase.keyframes[i].time)
            {
                nIndex = i;
                // Index 0 means fTime is before the first keyframe, so there is no earlier
                // keyframe to blend from.
                if (nIndex != 0)
                {
                    bEnclosed = true;
                }
                // A write inserts at i, ahead of the later keyframe, and i then refers to the new
                // one.
                if (bAddIfNotExisting)
                {
                    InsertKeyframe(fTime, i);
                }
                return;
            }
        }
        // fTime is at or past the last keyframe: a write appends a copy of the last keyframe, a
        // read clamps to it.
        if (bAddIfNotExisting)
        {
            nIndex = modelBase.keyframes.Count;
            InsertKeyframe(fTime, modelBase.keyframes.Count);
        }
        else
        {
            nIndex = (modelBase.keyframes.Count - 1);
        }
    }

    /// <summary>
    /// Evaluates the shape at fTime and writes its colors, texture tiling, gradient bounds and
    /// surface values into the material's shader properties.
    /// </summary>
    public void SetComponentsToMaterial( Material material, float fTime )
    {
        Vector3 v3Position;
        float fRotation;
        Vector3 v3Scale;
        Matrix4x4 v3Shear;

        Color colorMain;
        Color colorSecondary;
        Color colorOutline;
        Color colorGradient;
        Color colorTexGradient;

        float fTexScaleX;
        float fTexScaleY;
        float fTexOffsetX;
        float fTexOffsetY;
        float fGradBound;
        float fGradTexBound;
        float fOutlineWidth;

        Vector3 snapRotation;

        float fMetallic;
        float fSmoothness;
        float fNormalStrength;

        GetComponents(fTime, out v3Position, out fRotation, out v3Scale, out v3Shear, out colorMain, out colorSecondary, out colorOutline, out colorGradient, out colorTexGradient, out fTexScaleX, out fTexScaleY, out fTexOffsetX, out fTexOffsetY, out fGradBound, out fGradTexBound, out fOutlineWidth, out snapRotation, out fMetallic, out fSmoothness, out fNormalStrength);

        material.SetColor("_Color", colorMain);
        material.SetColor("_Color2", colorSecondary);

        // Outline color and width are written only for a positive width; otherwise the material's
        // existing outline values are left as they are.
        if( fOutlineWidth > 0 )
        {
            material.SetColor("_OutlineColor", colorOutline);
            // The stored width goes to RuntimeEditor.ConvertRange with the bounds 0..1 and
            // 0..0.24.
            material.SetFloat("_Outline", RuntimeEditor.ConvertRange(0, 1, 0, 0.24f, fOutlineWidth));
        }

        material.SetColor("_Gradient", colorGradient);
        material.SetColor("_TexGradient", colorTexGradient);
        material.SetTextureScale("_MainTex", new Vector2(fTexScaleX, fTexScaleY));
        material.SetTextureOffset("_MainTex", new Vector2(fTexOffsetX, fTexOffsetY));        
        // Gradient ramps use the same ConvertRange call with an upper output bound of 5.
        material.SetFloat("_Bound", RuntimeEditor.ConvertRange(0, 1, 0, 5, fGradBound));
        material.SetFloat("_TexBound", RuntimeEditor.ConvertRange(0, 1, 0, 5, fGradTexBound));
        material.SetFloat("_Metallic", fMetallic);
        material.SetFloat("_Smoothness", fSmoothness);
        material.SetFloat("_Scale", fNormalStrength);

        // _GradStyle is 0.5 for no color, 0 for a two-color gradient and 1 for radial; orientation
        // is written only in the two-color case, 0 for horizontal and 1 otherwise. Any other
        // gradient type leaves these properties untouched.
        switch (modelBase.baseGradient)
        {
            case GradientType.GT_NO_COLOR:
                material.SetFloat("_GradStyle", 0.5f);
                break;
            case GradientType.GT_2_COLOR_GRADIENT:
                material.SetFloat("_GradStyle", 0);
                material.SetFloat("_GradOrientation", (modelBase.baseGradientOrientation == GradientOrientation.GO_HORIZONTAL) ? 0 : 1);
                break;
            case GradientType.GT_RADIAL:
                material.SetFloat("_GradStyle", 1);
                break;
        }

        // Same mapping for the texture gradient, written to the _Tex properties.
        switch (modelBase.textureGradient)
        {
            case GradientType.GT_NO_COLOR:
                material.SetFloat("_TexGradStyle", 0.5f);
                break;
            case GradientType.GT_2_COLOR_GRADIENT:
                material.SetFloat("_TexGradStyle", 0);
                material.SetFloat("_TexGradOrientation", (modelBase.textureGradientOrientation == GradientOrientation.GO_HORIZONTAL) ? 0 : 1);
                break;
            case GradientType.GT_RADIAL:
                material.SetFloat("_TexGradStyle", 1);
                break;
        }
    }

    /// <summary>
    /// Blends linearly between the enclosing keyframes, or returns the nearest end keyframe outside
    /// them; with no keyframes the lookup gives -1, the Count check skips indexing and (0,0,0)
    /// comes back.
    /// </summary>
    public Vector3 GetPosition(float fTime)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, false, out nKeyframeIndex, out bEnclosed);
        if (modelBase.keyframes.Count > 0)
        {
            if (bEnclosed)
            {                               
                float fLerpFactor = (fTime - modelBase.keyframes[nKeyframeIndex - 1].time) / (modelBase.keyframes[nKeyframeIndex].time - modelBase.keyframes[nKeyframeIndex - 1].time);
                return Vector3.Lerp(new Vector3(modelBase.keyframes[nKeyframeIndex - 1].positionX, modelBase.keyframes[nKeyframeIndex - 1].positionY, modelBase.keyframes[nKeyframeIndex - 1].positionZ),
                    new Vector3(modelBase.keyframes[nKeyframeIndex].positionX, modelBase.keyframes[nKeyframeIndex].positionY, modelBase.keyframes[nKeyframeIndex].positionZ), fLerpFactor);
            }
            else
            {
                return new Vector3(modelBase.keyframes[nKeyframeIndex].positionX, modelBase.keyframes[nKeyframeIndex].positionY, modelBase.keyframes[nKeyframeIndex].positionZ);
            }
        }
        return Vector3.zero;
    }

    public bool IsSnapRotationZero( float fTime )
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, false, out nKeyframeIndex, out bEnclosed);
        // Reads the keyframe the lookup returns without blending, so between two keyframes it is
        // the later one; at least one keyframe must exist.
        return modelBase.keyframes[nKeyframeIndex].snapRotationX == 0 && modelBase.keyframes[nKeyframeIndex].snapRotationY == 0 && modelBase.keyframes[nKeyframeIndex].snapRotationZ == 0;
    }

    /// <summary>
    /// Converts both neighbours' Euler angles to quaternions and slerps, which takes the shorter
    /// way round; 350 and 10 degrees about one axis meet at 0 halfway, not at 180.
    /// </summary>
    public Quaternion GetSnapRotation(float fTime)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, false, out nKeyframeIndex, out bEnclosed);
        if (modelBase.keyframes.Count > 0)
        {
            if (bEnclosed)
            {
                float fLerpFactor = (fTime - modelBase.keyframes[nKeyframeIndex - 1].time) / (modelBase.keyframes[nKeyframeIndex].time - modelBase.keyframes[nKeyframeIndex - 1].time);
                Quaternion from = Quaternion.Euler(new Vector3(modelBase.keyframes[nKeyframeIndex - 1].snapRotationX, modelBase.keyframes[nKeyframeIndex - 1].snapRotationY, modelBase.keyframes[nKeyframeIndex - 1].snapRotationZ));
                Quaternion to = Quaternion.Euler(new Vector3(modelBase.keyframes[nKeyframeIndex].snapRotationX, modelBase.keyframes[nKeyframeIndex].snapRotationY, modelBase.keyframes[nKeyframeIndex].snapRotationZ));
                return Quaternion.Slerp(from, to, fLerpFactor);
            }
            else
            {
                return Quaternion.Euler(new Vector3(modelBase.keyframes[nKeyframeIndex].snapRotationX, modelBase.keyframes[nKeyframeIndex].snapRotationY, modelBase.keyframes[nKeyframeIndex].snapRotationZ));
            }
        }
        return Quaternion.identity;
    }

    /// <summary>
    /// Rotation in degrees, blended linearly, so going from 350 to 10 passes through 180 rather
    /// than 0.
    /// </summary>
    public float GetRotation(float fTime)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, false, out nKeyframeIndex, out bEnclosed);
        if (modelBase.keyframes.Count > 0)
        {
            if (bEnclosed)
            {
                float fLerpFactor = (fTime - modelBase.keyframes[nKeyframeIndex - 1].time) / (modelBase.keyframes[nKeyframeIndex].time - modelBase.keyframes[nKeyframeIndex - 1].time);
                return Mathf.Lerp(modelBase.keyframes[nKeyframeIndex - 1].rotation, modelBase.keyframes[nKeyframeIndex].rotation, fLerpFactor);
            }
            else
            {
                return modelBase.keyframes[nKeyframeIndex].rotation;
            }
        }
        return 0;
    }

    /// <summary>
    /// Blends like GetPosition; with no keyframes the result is (0,0,0).
    /// </summary>
    public Vector3 GetScale(float fTime)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, false, out nKeyframeIndex, out bEnclosed);
        if (modelBase.keyframes.Count > 0)
        {
            if (bEnclosed)
            {
                float fLerpFactor = (fTime - modelBase.keyframes[nKeyframeIndex - 1].time) / (modelBase.keyframes[nKeyframeIndex].time - modelBase.keyframes[nKeyframeIndex - 1].time);
                return Vector3.Lerp(new Vector3(modelBase.keyframes[nKeyframeIndex - 1].scaleX, modelBase.keyframes[nKeyframeIndex - 1].scaleY, modelBase.keyframes[nKeyframeIndex - 1].scaleZ),
                    new Vector3(modelBase.keyframes[nKeyframeIndex].scaleX, modelBase.keyframes[nKeyframeIndex].scaleY, modelBase.keyframes[nKeyframeIndex].scaleZ), fLerpFactor);
            }
            else
            {
                return new Vector3(modelBase.keyframes[nKeyframeIndex].scaleX, modelBase.keyframes[nKeyframeIndex].scaleY, modelBase.keyframes[nKeyframeIndex].scaleZ);
            }
        }
        return Vector3.zero;
    }

    // this will be packed in a Vector3 for maker 
    public Vector2 GetShear(float fTime)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, false, out nKeyframeIndex, out bEnclosed);
        if (modelBase.keyframes.Count > 0)
        {
            if (bEnclosed)
            {
                float fLerpFactor = (fTime - modelBase.keyframes[nKeyframeIndex - 1].time) / (modelBase.keyframes[nKeyframeIndex].time - modelBase.keyframes[nKeyframeIndex - 1].time);
                return Vector2.Lerp(new Vector2(modelBase.keyframes[nKeyframeIndex - 1].shearX, modelBase.keyframes[nKeyframeIndex - 1].shearY),
                    new Vector2(modelBase.keyframes[nKeyframeIndex].shearX, modelBase.keyframes[nKeyframeIndex].shearY), fLerpFactor);
            }
            else
            {                
                return new Vector2(modelBase.keyframes[nKeyframeIndex].shearX, modelBase.keyframes[nKeyframeIndex].shearY);
            }
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Builds a 2D shear: x gains vShear.x times y and y gains vShear.y times x, so (0.5, 0) maps
    /// the point (0, 2) to (1, 2); z and translation stay as in identity.
    /// </summary>
    public Matrix4x4 GetShearMatrix( Vector2 vShear )
    {
        Matrix4x4 shearMatrix = Matrix4x4.identity;
        shearMatrix.m00 = 1;
        shearMatrix.m01 = vShear.x;
        shearMatrix.m10 = vShear.y;
        shearMatrix.m11 = 1;

        return shearMatrix;
    }

    /// <summary>
    /// The keyframe pair that governs fTime and the blend factor between them, as GetPosition
    /// works it out. Outside the keyframe range both are the clamped keyframe and the factor is 0.
    /// </summary>
    void GetBlendKeyframes(float fTime, out DataKeyframe from, out DataKeyframe to, out float fLerpFactor)
    {
        // Needs at least one keyframe, since with none the lookup index is -1.
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, false, out nKeyframeIndex, out bEnclosed);
        to = modelBase.keyframes[nKeyframeIndex];
        from = to;
        fLerpFactor = 0f;
        if (bEnclosed)
        {
            from = modelBase.keyframes[nKeyframeIndex - 1];
            // An enclosed read guarantees from.time <= fTime < to.time on sorted keyframes, so the
            // factor lies in [0, 1) and the divisor cannot be zero.
            fLerpFactor = (fTime - from.time) / (to.time - from.time);
        }
    }

    /// <summary>
    /// Position, rotation and scale at fTime, plus the shear as the matrix that is applied to the
    /// mesh vertices before the scale.
    /// </summary>
    public void GetTransformComponents(float fTime, out Vector3 vPosition, out float fRotation, out Vector3 vScale, out Matrix4x4 shearMatrix)
    {
        // Each getter runs its own keyframe lookup; shear comes back as a matrix so callers can
        // multiply it after the TRS matrix.
        vPosition = GetPosition(fTime);
        fRotation = GetRotation(fTime);
        vScale = GetScale(fTime);
        shearMatrix = GetShearMatrix(GetShear(fTime));
    }

    /// <summary>
    /// Every animated value of the shape at fTime, blended between the keyframes around it. The
    /// snap rotation comes back as Euler angles.
    /// </summary>
    public void GetComponents(float fTime, out Vector3 vPosition, out float fRotation, out Vector3 vScale, out Matrix4x4 shearMatrix,
        out Color colorMain, out Color colorSecondary, out Color colorOutline, out Color colorGradient, out Color colorTexGradient,
        out float fTexScaleX, out float fTexScaleY, out float fTexOffsetX, out float fTexOffsetY, out float fGradBound, out float fGradTexBound,
        out float fOutlineWidth, out Vector3 vSnapRotation, out float fMetallic, out float fSmoothness, out float fNormalStrength)
    {
        // Transform values and snap rotation use their own getters and the rest share one lookup
        // below, so a call scans the keyframes six times.
        GetTransformComponents(fTime, out vPosition, out fRotation, out vScale, out shearMatrix);
        vSnapRotation = GetSnapRotation(fTime).eulerAngles;

        DataKeyframe from;
        DataKeyframe to;
        float t;
        GetBlendKeyframes(fTime, out from, out to, out t);

        // Colors blend in byte space through LerpColor and then convert to Color via Color32.
        colorMain = SerializableColorToColor32(LerpColor(from.colorPrimary, to.colorPrimary, t));
        colorSecondary = SerializableColorToColor32(LerpColor(from.colorSecondary, to.colorSecondary, t));
        colorOutline = SerializableColorToColor32(LerpColor(from.colorOutline, to.colorOutline, t));
        colorGradient = SerializableColorToColor32(LerpColor(from.colorGradient, to.colorGradient, t));
        colorTexGradient = SerializableColorToColor32(LerpColor(from.colorTexGradient, to.colorTexGradient, t));

        fTexScaleX = Mathf.Lerp(from.texScaleX, to.texScaleX, t);
        fTexScaleY = Mathf.Lerp(from.texScaleY, to.texScaleY, t);
        fTexOffsetX = Mathf.Lerp(from.texOffsetX, to.texOffsetX, t);
        fTexOffsetY = Mathf.Lerp(from.texOffsetY, to.texOffsetY, t);
        fGradBound = Mathf.Lerp(from.gradRamp, to.gradRamp, t);
        fGradTexBound = Mathf.Lerp(from.gradTexRamp, to.gradTexRamp, t);
        fOutlineWidth = Mathf.Lerp(from.outlineWidth, to.outlineWidth, t);
        fMetallic = Mathf.Lerp(from.metallic, to.metallic, t);
        fSmoothness = Mathf.Lerp(from.smoothness, to.smoothness, t);
        fNormalStrength = Mathf.Lerp(from.normalStrength, to.normalStrength, t);
    }

    /// <summary>
    /// Composes TRS times shear, so a vertex is sheared first, then scaled, rotated and moved.
    /// Outside Maker3D the z position is forced to 0 and the z scale to 1, keeping shapes flat.
    /// Rotating about -forward is the same as rotating about +z by -fRotation.
    /// </summary>
    public Matrix4x4 GetMatrix( float fTime )
    {
        Vector3 vPosition;
        float fRotation;
        Vector3 vScale;
        Matrix4x4 shearMatrix;
        GetTransformComponents(fTime, out vPosition, out fRotation, out vScale, out shearMatrix );
        Matrix4x4 TRSMatrix = Matrix4x4.TRS(new Vector3(vPosition.x, vPosition.y, SocialManager.Instance.application == EnuApplication.Maker3D ? vPosition.z : 0f), Quaternion.AngleAxis(fRotation, -Vector3.forward), new Vector3(vScale.x, vScale.y,SocialManager.Instance.application == EnuApplication.Maker3D ? vScale.z : 1f));
        Matrix4x4 shapeMatrix = TRSMatrix * shearMatrix;
        return shapeMatrix;        
    }

    /// <summary>
    /// Splits a matrix laid out as GetMatrix builds it back into keyframe values at fTime. Position
    /// comes from the translation column and rotation from m10 and m11; undoing the rotation leaves
    /// scale times shear, whose diagonal is the scale, and undoing the scale leaves the shear
    /// terms. The first setter may insert a keyframe at a new time and the later ones reuse it.
    /// </summary>
    public void SetComponentsFromMatrix(float fTime, Matrix4x4 matrix)
    {
        Vector3 position = GetPositionFromMatrix(matrix);
        float rotation = GetRotationFromMatrix(matrix);
        Quaternion quat = Quaternion.AngleAxis(rotation, -Vector3.forward);
        Matrix4x4 rotMat = Matrix4x4.TRS(Vector3.zero, quat, Vector3.one).inverse;
        Matrix4x4 srMat = rotMat * matrix;
        Vector3 scale = GetScaleFromMatrix(srMat);
        Matrix4x4 shearMat = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, scale).inverse * srMat;
        Vector3 shear = GetShearFromMatrix(shearMat);
        SetPosition(fTime, position);
        SetRotation(fTime, rotation);
        SetScale(fTime, scale);        
        SetShear(fTime, shear);
    }

    static float GetRotationFromMatrix(Matrix4x4 matrix)
    {
        // 57.29578 is degrees per radian, and the sign flips because GetMatrix rotates about
        // -forward. For 30 degrees with equal x and y scale and no shear, m10/m11 is about -0.577,
        // Atan gives -30 and the result is 30. Atan's result lies strictly between -90 and 90
        // degrees.
        float rotation = -57.29578f * Mathf.Atan(matrix.m10 / matrix.m11);
        return rotation;
    }

    static Vector3 GetPositionFromMatrix(Matrix4x4 matrix)
    {
        float x = matrix.m03;
        float y = matrix.m13;
        float z = matrix.m23;
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// The diagonal equals the scale only once rotation has been divided out, as
    /// SetComponentsFromMatrix does first.
    /// </summary>
    static Vector3 GetScaleFromMatrix(Matrix4x4 m)
    {
        float x = m.m00;
        float y = m.m11;
        float z = m.m22;
        return new Vector3(x, y, z);
    }

    static Vector3 GetShearFromMatrix(Matrix4x4 m)
    {
        // Same layout as GetShearMatrix; the z component is 0 and is dropped when passed to
        // SetShear.
        return new Vector3(m.m01, m.m10, 0);
    }

    /// <summary>
    /// Offsets the position at fTime by vDelta and, unless moveChildren is false, has ShapeManager
    /// move every shape whose parent is this shape's ID by the same delta at the same time.
    /// </summary>
    public void Move(Vector3 vDelta, float fTime, bool moveChildren = true)
    {
        Vector3 vCurrentPosition = GetPosition(fTime);
        Vector3 vNewPosition = vCurrentPosition + new Vector3(vDelta.x, vDelta.y, vDelta.z);
        SetPosition(fTime, vNewPosition);

        // move all children too
        if (moveChildren)
        {
            ShapeManager.Instance.MoveAllShapesWithParent(modelBase.shapeID, vDelta, fTime);
        }
    }

    /// <summary>
    /// Orbits the position around vCenter with the same -forward axis GetMatrix uses and adds the
    /// angle to the stored rotation, so the shape turns as it orbits. With vCenter at the origin,
    /// position (1,0,0) and fRotation 90, the new position is (0,-1,0) and rotation grows by 90.
    /// </summary>
    public void Rotate(Vector3 vCenter, float fRotation, float fTime)
    {
        Vector3 vCurrentPosition = GetPosition(fTime);
        Vector3 vTempPosition = vCurrentPosition - vCenter;       
        Quaternion quat = Quaternion.AngleAxis(fRotation, -Vector3.forward);
        vTempPosition = quat * vTempPosition;
        Vector3 vNewPosition = vTempPosition + vCenter;
        SetPosition(fTime, vNewPosition);
        float fCurrentRotation = GetRotation(fTime);
        float fNewRotation = fCurrentRotation + fRotation;
        SetRotation(fTime, fNewRotation);
    }

    /// <summary>
    /// Local scaling multiplies the stored scale per axis, e.g. (2,1,1) by (1.5,1,1) gives (3,1,1),
    /// and leaves position alone. Otherwise the scale applies in world space around vCenter and the
    /// result is decomposed, so the position moves too: center at the origin, scale 2, a shape at
    /// (2,0,0) ends at (4,0,0).
    /// </summary>
    public void Scale(Vector3 vCenter, Vector3 vScale, bool bLocalScale, float fTime)
    {
        if (bLocalScale)
        {           
            Vector3 vCurrentScale = GetScale(fTime);
            vCurrentScale.Scale(vScale);           
            SetScale(fTime, vCurrentScale);            
        }
        else
        {
            Matrix4x4 shapeMat = GetMatrix(fTime);
            // Outside Maker3D GetMatrix has z position 0 and z scale 1 and this z scale is 1, so
            // those are the z values SetComponentsFromMatrix stores back.
            Matrix4x4 scaleMat = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(vScale.x, vScale.y,SocialManager.Instance.application == EnuApplication.Maker3D ? vScale.z : 1f));
            Matrix4x4 translationMat = Matrix4x4.TRS(vCenter, Quaternion.identity, new Vector3(1f, 1f, 1f));
            Matrix4x4 negTranslationMat = Matrix4x4.TRS(-vCenter, Quaternion.identity, new Vector3(1f, 1f, 1f));
            Matrix4x4 newMat = translationMat * scaleMat * negTranslationMat * shapeMat;
            SetComponentsFromMatrix(fTime, newMat);
        }
    }

    /// <summary>
    /// In Maker3D the shear is added to the stored shear and vCenter is not used. Elsewhere it is
    /// applied in world space around vCenter, flattened to z = 0, and the composed matrix is
    /// decomposed into new position, rotation, scale and shear.
    /// </summary>
    public void Shear(Vector3 vCenter, Vector2 vShear, float fTime)
    {
		if(SocialManager.Instance.application == EnuApplication.Maker3D)
		{
			Vector3 vCurrentShear = GetShear(fTime);
			
			Vector2 vNewShear = new Vector2(vCurrentShear.x + vShear.x, vCurrentShear.y + vShear.y);
			SetShear(fTime, (Vector2)vNewShear);
		}		
		else
		{
	        vCenter = new Vector3(vCenter.x, vCenter.y, 0);
	        Matrix4x4 shapeMat = GetMatrix(fTime);
	        Matrix4x4 translationMat = Matrix4x4.TRS(vCenter, Quaternion.identity, new Vector3(1f, 1f, 1f));
	        Matrix4x4 negTranslationMat = Matrix4x4.TRS(-vCenter, Quaternion.identity, new Vector3(1f, 1f, 1f));
	        Matrix4x4 shearMat = GetShearMatrix(vShear);
	        Matrix4x4 newMat = translationMat * shearMat * negTranslationMat * shapeMat;
	        SetComponentsFromMatrix(fTime, newMat);
		}
    }

    // returns the new scale factor - for ring extrusion
    public float Extrude(float extrudeDelta, float fTime)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);
        {
            // The height drops by SCALEFACTOR times extrudeDelta and is clamped to ShapeManager's
            // limits scaled by the same factor; with scaleZ 100 and delta 0.2 the new height is 90
            // and the return value 0.9, if 90 lies within the limits.
            float fNewScale = modelBase.keyframes[nKeyframeIndex].scaleZ - SCALEFACTOR * extrudeDelta;

            float fHeight = Mathf.Clamp(fNewScale,
                ShapeManager.Instance.minimumShapeHeight * SCALEFACTOR,
                ShapeManager.Instance.maximumShapeHeight * SCALEFACTOR);

            // Ratio taken before scaleZ is overwritten, so it compares the new height with the old
            // one.
            float fScaleFactor = fHeight / modelBase.keyframes[nKeyframeIndex].scaleZ;

            modelBase.keyframes[nKeyframeIndex].scaleZ = fHeight;
            return fScaleFactor;
        }
    }

    public void Raise(float fDelta, float fTime)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);
        // Adds fDelta to the z position of the keyframe at fTime, inserting one if needed; child
        // shapes are not moved.
        modelBase.keyframes[nKeyframeIndex].positionZ += fDelta;
    }

    public void SetPosition(float fTime, Vector3 vPosition )
    {
        int nKeyframeIndex;
        bool bEnclosed;
        // Like every setter below, it writes into the keyframe within KEYFRAME_RESOLUTION of fTime
        // or a new one interpolated from its neighbours, so fields not written keep the values the
        // animation already had there.
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);
        modelBase.keyframes[nKeyframeIndex].positionX = vPosition.x;
        modelBase.keyframes[nKeyframeIndex].positionY = vPosition.y;
        modelBase.keyframes[nKeyframeIndex].positionZ = vPosition.z;
    }

    void SetRotation(float fTime, float fNewRotation)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);
        modelBase.keyframes[nKeyframeIndex].rotation = fNewRotation;
    }

    void SetScale(float fTime, Vector3 vNewScale)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);
        modelBase.keyframes[nKeyframeIndex].scaleX = vNewScale.x;
        modelBase.keyframes[nKeyframeIndex].scaleY = vNewScale.y;
        modelBase.keyframes[nKeyframeIndex].scaleZ = vNewScale.z;
    }

    void SetShear(float fTime, Vector2 vShear)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);
        modelBase.keyframes[nKeyframeIndex].shearX = vShear.x;
        modelBase.keyframes[nKeyframeIndex].shearY = vShear.y;        
    }

    /// <summary>
    /// colorName uses the shader property names set in SetComponentsToMaterial; any other name
    /// stores nothing, though a keyframe may still have been inserted. The default fTime of 0 is
    /// the starting keyframe's time for shapes from CreateShape.
    /// </summary>
    public void SetColor(Color color, string colorName, float fTime = 0)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);

        Color32 col32 = color;
        switch (colorName)
        {
            case "_Color":
                modelBase.keyframes[nKeyframeIndex].colorPrimary = Color32ToSerializableColor(col32);
                break;
            case "_Color2":
                modelBase.keyframes[nKeyframeIndex].colorSecondary = Color32ToSerializableColor(col32);
                break;
            case "_OutlineColor":
                modelBase.keyframes[nKeyframeIndex].colorOutline = Color32ToSerializableColor(col32);
                break;
            case "_Gradient":
                modelBase.keyframes[nKeyframeIndex].colorGradient = Color32ToSerializableColor(col32);
                break;
            case "_TexGradient":
                modelBase.keyframes[nKeyframeIndex].colorTexGradient = Color32ToSerializableColor(col32);
                break;
        }
    }

    public void SetMetallic(float fValue, float fTime)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);
        modelBase.keyframes[nKeyframeIndex].metallic = fValue;

    }

    public void SetSmoothness(float fValue, float fTime)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);
        modelBase.keyframes[nKeyframeIndex].smoothness = fValue;
    }

    public void SetNormalStrength(float fValue, float fTime)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);
        modelBase.keyframes[nKeyframeIndex].normalStrength = fValue;
    }

    public void SetTextureScale(float fValueX, float fValueY, float fTime)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);
        modelBase.keyframes[nKeyframeIndex].texScaleX = fValueX;
        modelBase.keyframes[nKeyframeIndex].texScaleY = fValueY;
    }

    public void SetTextureOffset(float fValueX, float fValueY, float fTime)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);
        modelBase.keyframes[nKeyframeIndex].texOffsetX = fValueX;
        modelBase.keyframes[nKeyframeIndex].texOffsetY = fValueY;
    }

    public void SetGradRamp(float fValue, float fTime, string sColorTemp)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);
        // _Color and _Gradient set gradRamp, sent to _Bound, while _Color2 and _TexGradient set
        // gradTexRamp, sent to _TexBound; other names change nothing.
        if (sColorTemp == "_Color" || sColorTemp == "_Gradient")
        {
            modelBase.keyframes[nKeyframeIndex].gradRamp = fValue;
        }
        else if (sColorTemp == "_Color2" || sColorTemp == "_TexGradient")
        {
            modelBase.keyframes[nKeyframeIndex].gradTexRamp = fValue;
        }
    }

    public void SetOutlineWidth(float fValue, float fTime)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);
        modelBase.keyframes[nKeyframeIndex].outlineWidth = fValue;
    }

   
    #region SNAP
    /// <summary>
    /// Turning snapping off also clears the parent link with -1, the value CreateShape uses when no
    /// parent is given; turning it on leaves the parent unchanged.
    /// </summary>
    public bool ToggleSnapping()
    {
        modelBase.isSnapping = !modelBase.isSnapping;
        if (!modelBase.isSnapping)
        {
            modelBase.parentShapeID = -1;
        }
        return modelBase.isSnapping;
    }

    public void SetSnapRotation(Quaternion rotation, float fTime)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);
        // Stores the quaternion as Euler angles, which Unity gives in 0 to 360 degrees;
        // GetSnapRotation turns them back into a quaternion.
        modelBase.keyframes[nKeyframeIndex].snapRotationX = rotation.eulerAngles.x;
        modelBase.keyframes[nKeyframeIndex].snapRotationY = rotation.eulerAngles.y;
        modelBase.keyframes[nKeyframeIndex].snapRotationZ = rotation.eulerAngles.z;
    }
    #endregion

    #region MODIFIERS
    /// <summary>
    /// Ring and spherify take no per-keyframe parameters and every other type takes 3; these counts
    /// fix the offsets in each keyframe's flat modifierParams list.
    /// </summary>
    int GetNumParamsForModifier(ModifierType type)
    {
        int numberOfParams = 3;
        if (type == ModifierType.MT_RING || type == ModifierType.MT_SPHERIFY)
        {
            numberOfParams = 0;
        }
        return numberOfParams;
    }

    /// <summary>
    /// Appends the type and adds its zeros to the end of every keyframe's parameter list, keeping
    /// that layout in step with the modifier order. Adding the same type twice is not prevented.
    /// Returns the new modifier's position in the modifier list.
    /// </summary>
    public int AddModifier(ModifierType type)
    {
        modelBase.modifiers.Add(type);
        int numberOfParams = GetNumParamsForModifier(type);
        for (int i = 0; i < modelBase.keyframes.Count; ++i)
        {
            for (int j = 0; j < numberOfParams; ++j)
            {
                modelBase.keyframes[i].modifierParams.Add(0);
            }
        }
        return modelBase.modifiers.Count - 1;
    }

    /// <summary>
    /// Finds the first modifier of this type, summing the parameter counts before it as its offset:
    /// a 3-parameter modifier, then a ring, then the target gives 3 + 0 = 3. That range is cut from
    /// every keyframe, then the same first entry leaves the modifier list; an absent type changes
    /// nothing.
    /// </summary>
    public void RemoveModifier(ModifierType type)
    {
        int numberOfParams = GetNumParamsForModifier(type);
        int index = 0;
        for (int i = 0; i < modelBase.modifiers.Count; ++i)
        {
            if (modelBase.modifiers[i] == type)
            {
                for (int j = 0; j < modelBase.keyframes.Count; ++j)
                {
                    modelBase.keyframes[j].modifierParams.RemoveRange(index, numberOfParams);
                }
                break;
            }
            else
            {
                index += GetNumParamsForModifier(modelBase.modifiers[i]);
            }
        }
        modelBase.modifiers.Remove(type);
    }

    // NOTE : This is a GLOBAL MODIFIER it is not time based
    public void SetModifierParams(ModifierType type, List<float> modifierParams, float fTime = 0)
    {
        // fTime is not used: the same values go into every keyframe, so these parameters do not
        // animate. A count mismatch is logged as an error.
        int numberOfParams = GetNumParamsForModifier(type);
        if (numberOfParams != modifierParams.Count)
        {
            Debug.LogError("Parameter number mismatch - expected " + numberOfParams + " got " + modifierParams.Count);
        }
        int index = 0;
        for (int i = 0; i < modelBase.modifiers.Count; ++i)
        {
            if (modelBase.modifiers[i] == type)
            {
                for (int j = 0; j < modelBase.keyframes.Count; ++j)
                {
                    for (int k = 0; k < numberOfParams; ++k)
                    {
                        modelBase.keyframes[j].modifierParams[index + k] = modifierParams[k];
                    }
                }
                break;
            }
            else
            {
                index += GetNumParamsForModifier(modelBase.modifiers[i]);
            }
        }
    }

    public List<float> GetModifierParams(ModifierType type, float fTime = 0)
    {
        int nKeyframeIndex;
        bool bEnclosed;
        // Uses the write-mode lookup, so reading at a time with no keyframe within
        // KEYFRAME_RESOLUTION inserts an interpolated one.
        GetKeyframeIndex(fTime, true, out nKeyframeIndex, out bEnclosed);
        int nIndex = 0;
        for (int i = 0; i < modelBase.modifiers.Count && modelBase.modifiers[i] != type; ++i)
        {
            nIndex += GetNumParamsForModifier(modelBase.modifiers[i]);
        }
        // Offset found as in RemoveModifier; three values always come back, the count that
        // parameterized modifiers take.
        return modelBase.keyframes[nKeyframeIndex].modifierParams.GetRange(nIndex, 3);
    }    

    public bool GetRequiresSubdivision()
    {        
        // Text shapes never ask for subdivision; otherwise any modifier with parameters, meaning
        // anything but ring or spherify, does.
        if (!modelBase.isText)
        {
            for (int i = 0; i < modelBase.modifiers.Count; ++i)
            {
				if (modelBase.modifiers[i] != ModifierType.MT_RING && modelBase.modifiers[i] != ModifierType.MT_SPHERIFY)
                {
                    return true;
                }				
            }
        }
        return false;
    }

    public ModifierType GetCSGType()
    {
        // Returns the first ring or spherify in list order, or MT_NONE when the list holds
        // neither.
        for (int i = 0; i < modelBase.modifiers.Count; ++i)
        {
            if (modelBase.modifiers[i] == ModifierType.MT_RING || modelBase.modifiers[i] == ModifierType.MT_SPHERIFY)
            {
                return modelBase.modifiers[i];
            }
        }
        return ModifierType.MT_NONE;
    }
    #endregion
   
}
