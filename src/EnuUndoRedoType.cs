/// <summary>
/// The kind of change an undo state of the design editor records.
/// </summary>
public enum EnuUndoRedoType
{
	NewType,
	NewDrawnShape,
	DeleteType,
	Move,
	Rotate,
	Scale,
	ZChange,
	ColorChange,
	TextureChange,
	OutlineThickness,
	ShapeChange,
	BooleanChange,
	TextChange,
	ChangeHeroPart,
	ChangeHeroPresetColour,
	ChangeHeroSkinColour,
	ChangeHeroHairColour,
	ChangeHeroShadowColour,
	ChangeHeroToneColour,
	CompleteHeroChange
}
