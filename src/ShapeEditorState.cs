/*
 * Pairs a shape editor undo/redo action type with the mesh data it concerns.
 */
using UnityEngine;

public class ShapeEditorState
{
    public EnuShapeEditorUndoRedoType actionType;
    
    public DataModelMesh shapeData;
    
    public ShapeEditorState(DataModelMesh meshData, EnuShapeEditorUndoRedoType type)
    {
        this.actionType = type;
        this.shapeData = meshData;
    }
}
