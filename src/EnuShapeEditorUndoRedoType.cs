/// <summary>
/// The kind of change an undo state of the shape (curve) editor records.
/// </summary>
public enum EnuShapeEditorUndoRedoType
{
	NodePosition,
	PointTypeChange,
	ShapeTypeChange,
	VertexCountChange
}
