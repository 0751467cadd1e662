// Stand-in for the Babylon exporter's entity classes: plain data written into a .babylon JSON file.
using System.Collections.Generic;

namespace BabylonExport.Entities
{
	public class BabylonTexture
	{
		public string name;
		public float level = 1f;
		public bool hasAlpha;
		public int coordinatesMode;
	}

	public class BabylonMaterial
	{
		public string name;
		public string id;
		public bool backFaceCulling = true;
		public float alpha = 1f;
	}

	public class BabylonPBRMaterial : BabylonMaterial
	{
		public string customType = "BABYLON.PBRMaterial";
		public BabylonTexture albedoTexture;
		public BabylonTexture reflectivityTexture;
		public float environmentIntensity = 1f;
		public bool useEmissiveAsIllumination;
		public bool useSpecularOverAlpha;
		public bool useRadianceOverAlpha;
	}

	public class BabylonMesh
	{
		public string name;
		public string id;
		public string materialId;
		public float[] position;
		public float[] rotationQuaternion;
		public float[] scaling;
		public float[] positions;
		public float[] normals;
		public float[] uvs;
		public float[] colors;
		public int[] indices;
		public bool isVisible = true;
		public bool isEnabled = true;
	}

	public class BabylonScene
	{
		public bool autoClear = true;
		public float[] clearColor = { 0.2f, 0.2f, 0.3f };
		public float[] ambientColor = { 0f, 0f, 0f };
		public float[] gravity = { 0f, -9.81f, 0f };
		public List<BabylonMaterial> materials = new List<BabylonMaterial>();
		public List<BabylonMesh> meshes = new List<BabylonMesh>();
	}
}
