/*
 * Records snapshots for an editor undo/redo history. UndoRedoState copies one shape object's
 * ViewShape identity, transform reference, z depth and a serialized byte copy of its data model,
 * and ExtractInformation later writes those values back onto the same object. DesignEditorState
 * groups one action: a type tag, a time, and either a list of shape snapshots or the hero part,
 * colour or whole-hero data that the action changed. Each constructor fills only the fields its
 * kind of action uses.
 */
using System.Collections.Generic;
using DataModel;
using UnityEngine;

public class UndoRedoState
{
    public string uniqueID;
    
    public Transform _transform;
    
    public GameObject UnDoObject;
    
    public float zValue;
    
    public byte[] bufferDataModelShape;
    
    /// <summary>
    /// A null G leaves every field at its default, and a G without a ViewShape sets only
    /// UnDoObject.
    /// </summary>
    public UndoRedoState(GameObject G)
    {
        if (G != null)
        {
            this.UnDoObject = G;
            Transform transform = G.transform;
            ViewShape component = G.GetComponent<ViewShape>();
            if (component != null)
            {
                this.uniqueID = component.uniqueId;
                this._transform = component._transform;
                this.zValue = G.transform.localPosition.z;
                // Serializing to bytes keeps the snapshot apart from later edits to the live data
                // model.
                this.bufferDataModelShape = component.dataModelShape.DoSerialize();
            }
        }
    }
    
    public DataModelShape GetDataModelShape()
    {
        // Each call builds a new model from the stored bytes, so a caller can change the result
        // without altering the snapshot.
        DataModelShape dataModelShape = new DataModelShape();
        dataModelShape.DoDeserialize(this.bufferDataModelShape);
        return dataModelShape;
    }
    
    public void ExtractInformation(bool meshChanged = false)
    {
        ViewShape component = this.UnDoObject.GetComponent<ViewShape>();
        component.uniqueId = this.uniqueID;
        // The transform is taken from the object itself, not from the saved _transform field.
        component._transform = this.UnDoObject.transform;
        component.zValue = this.zValue;
        // For a mesh change, the Bend modifier is removed and the renderer is turned back on
        // before the model is swapped. OnMeshChanged then rebuilds from the restored model instead
        // of evaluating it at the current time.
        if (meshChanged)
        {
            component.RemoveModifier(ModifierType.Bend);
            component.GetComponent<Renderer>().enabled = true;
        }
        DataModelShape dataModelShape = new DataModelShape();
        dataModelShape.DoDeserialize(this.bufferDataModelShape);
        component.dataModelShape = dataModelShape;
        float currentTime = ShapeManager.Instance.CurrentTime;
        if (meshChanged)
        {
            component.OnMeshChanged();
        }
        else
        {
            component.EvaluateShape(currentTime);
        }
    }
}

public class DesignEditorState
{
    public List<UndoRedoState> shapeStatesList = new List<UndoRedoState>();
    
    public EnuUndoRedoType actionType;
    
    public long modificationTime;
    
    public string parentUID = string.Empty;
    
    public MeshType meshType;
    
    public string addedPartName = string.Empty;
    
    public string removedPartName = string.Empty;
    
    public Color[] crepTargets;
    
    public Color[] hueTargets;
    
    public Color singleColour;
    
    public DataModelHero dataModelHero;
    
    public DesignEditorState(GameObject modifiedObject, EnuUndoRedoType type, long time)
    {
        this.actionType = type;
        this.modificationTime = time;
        this.shapeStatesList.Add(new UndoRedoState(modifiedObject));
    }
    
    public DesignEditorState(List<GameObject> modifiedObjects, EnuUndoRedoType type, long time, string parent_id = "")
    {
        this.actionType = type;
        this.modificationTime = time;
        this.parentUID = parent_id;
        foreach (GameObject modifiedObject in modifiedObjects)
        {
            this.shapeStatesList.Add(new UndoRedoState(modifiedObject));
        }
    }
    
    public DesignEditorState(MeshType meshType, string addedPartName, string removedPartName, long time)
    {
        this.actionType = EnuUndoRedoType.ChangeHeroPart;
        this.modificationTime = time;
        this.meshType = meshType;
        this.addedPartName = addedPartName;
        this.removedPartName = removedPartName;
    }
    
    public DesignEditorState(MeshType meshType, Color[] crepTargets, Color[] hueTargets, long time)
    {
        this.actionType = EnuUndoRedoType.ChangeHeroPresetColour;
        this.modificationTime = time;
        this.meshType = meshType;
        this.hueTargets = hueTargets;
        this.crepTargets = crepTargets;
    }
    
    public DesignEditorState(MeshType meshType, Color colour, long time)
    {
        // Any mesh type other than Tone is recorded as a shadow colour change.
        this.actionType = ((meshType != MeshType.Tone) ? EnuUndoRedoType.ChangeHeroShadowColour : EnuUndoRedoType.ChangeHeroToneColour);
        this.modificationTime = time;
        this.meshType = meshType;
        this.singleColour = colour;
    }
    
    public DesignEditorState(DataModelHero dataModelHero, long time)
    {
        this.actionType = EnuUndoRedoType.CompleteHeroChange;
        this.modificationTime = time;
        this.dataModelHero = dataModelHero;
    }
}
