/// <summary>
/// The module a design belongs to. Stored as an int in DataModelDesign.designType and sent by the
/// server as "Type" and as a challenge's "module": 1 Shaper, 2 Doodler, 3 Avatar (Character) and
/// 4 Voxel (Blocker) are the ids of the offline tutorial challenges. 0 is a design with no type
/// set, which is handled as a Shaper design. NoModule (10) is the gallery's "any module" filter.
/// </summary>
public enum EnuDesignType
{
	None = 0,
	Default = None,
	Shaper = 1,
	Doodler = 2,
	Avatar = 3,
	Voxel = 4,
	Hero = 5,
	ToyDesigner = 6,
	Gears = 7,
	Competition = 8,
	Curator = 9,
	NoModule = 10,
	Normal = 11,
	SketchBook = 12,
	Maker3D = 13,
	EnuAction = 14
}
