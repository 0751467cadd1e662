// Stand-in for the Unity-to-Babylon exporter: turns Unity meshes into a .babylon JSON scene file.
using System.Collections.Generic;
using System.IO;
using BabylonExport.Entities;
using Newtonsoft.Json;
using UnityEngine;

namespace Unity3D2Babylon
{
	public class ExportationOptions
	{
	}

	public class SceneBuilder
	{
		public string OutputPath { get; private set; }
		public string SceneName { get; private set; }

		readonly BabylonScene babylonScene = new BabylonScene();
		readonly List<BabylonMaterial> materials = new List<BabylonMaterial>();

		/// <summary>
		/// The exportationOptions argument is ignored in this stub; the real exporter keeps it and
		/// applies its settings during export.
		/// </summary>
		public SceneBuilder(string outputPath, string sceneName, ExportationOptions exportationOptions)
		{
			OutputPath = outputPath;
			SceneName = sceneName;
		}

		public void AddMaterial(BabylonMaterial material)
		{
			materials.Add(material);
		}

		// Moves the added materials into the scene.
		public void StoreMaterials()
		{
			babylonScene.materials.AddRange(materials);
			materials.Clear();
		}

		// Adds the mesh with its world placement; it uses the last material added, if any.
		public void ConvertUnityMeshToBabylon(Mesh mesh, Transform transform, GameObject gameObject, float progress)
		{
			// The progress argument goes unused here, whereas the real exporter reports it as
			// export progress.
			BabylonMesh babylonMesh = new BabylonMesh();
			babylonMesh.name = gameObject.name;
			babylonMesh.id = System.Guid.NewGuid().ToString();
			Vector3 position = transform.position;
			Quaternion rotation = transform.rotation;
			Vector3 scale = transform.lossyScale;
			babylonMesh.position = new[] { position.x, position.y, position.z };
			babylonMesh.rotationQuaternion = new[] { rotation.x, rotation.y, rotation.z, rotation.w };
			babylonMesh.scaling = new[] { scale.x, scale.y, scale.z };

			List<float> values = new List<float>();
			foreach (Vector3 v in mesh.vertices)
				values.AddRange(new[] { v.x, v.y, v.z });
			babylonMesh.positions = values.ToArray();

			values.Clear();
			foreach (Vector3 n in mesh.normals)
				values.AddRange(new[] { n.x, n.y, n.z });
			babylonMesh.normals = values.Count > 0 ? values.ToArray() : null;

			values.Clear();
			foreach (Vector2 uv in mesh.uv)
				values.AddRange(new[] { uv.x, uv.y });
			babylonMesh.uvs = values.Count > 0 ? values.ToArray() : null;

			values.Clear();
			foreach (Color c in mesh.colors)
				values.AddRange(new[] { c.r, c.g, c.b, c.a });
			babylonMesh.colors = values.Count > 0 ? values.ToArray() : null;

			babylonMesh.indices = (int[])mesh.triangles.Clone();

			// The real exporter takes a mesh's material from its renderer; this stub links the
			// most recently added material instead.
			List<BabylonMaterial> known = materials.Count > 0 ? materials : babylonScene.materials;
			if (known.Count > 0)
				babylonMesh.materialId = known[known.Count - 1].id;
			babylonScene.meshes.Add(babylonMesh);
		}

		// Writes <OutputPath>/<SceneName>.babylon.
		public void WriteToBabylonFile()
		{
			Directory.CreateDirectory(OutputPath);
			JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
			File.WriteAllText(Path.Combine(OutputPath, SceneName + ".babylon"), JsonConvert.SerializeObject(babylonScene, settings));
		}
	}
}
