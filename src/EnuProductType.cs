/// <summary>
/// What the product creator (the server-side renderer and exporter) makes from a request.
/// </summary>
public enum EnuProductType
{
	NoProduct,
	Avatar,
	STLFile,
	ImportedMesh,
	Voxels,
	BabylonScene,
	BabylonMesh,
	BabylonMeshFromDesign,
	GeneratorManager
}
