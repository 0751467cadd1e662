// Stand-in for the Vectrosity plugin: lines kept as point lists on their own object; there is no renderer, so drawing does nothing.
using UnityEngine;

namespace Vectrosity
{
	public enum LineType { Continuous, Discrete }

	public class VectorLine
	{
		private static Camera vectorCamera;

		public string name;
		public Vector3[] points3;
		public Vector2[] points2;
		public float lineWidth;
		public LineType lineType;
		public Color color = Color.white;
		public GameObject vectorObject;
		private bool _active = true;

		public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType)
		{
			this.name = name;
			points3 = points;
			lineWidth = width;
			this.lineType = lineType;
			vectorObject = NewObject(name, material);
		}

		public VectorLine(string name, Vector2[] points, Material material, float width, LineType lineType)
		{
			this.name = name;
			points2 = points;
			lineWidth = width;
			this.lineType = lineType;
			vectorObject = NewObject(name, material);
		}

		private static GameObject NewObject(string name, Material material)
		{
			GameObject go = new GameObject("Vector " + name);
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			go.AddComponent<MeshRenderer>().material = material != null ? new Material(material) : new Material(Shader.Find("Unlit/Color"));
			return go;
		}

		public bool active
		{
			get { return _active; }
			set
			{
				_active = value;
				if (vectorObject != null)
				{
					vectorObject.SetActive(value);
				}
			}
		}

		public void Draw3D()
		{
		}

		public void Draw()
		{
		}

		// Sets the camera for 3D lines and makes the separate camera 2D lines use, which it returns.
		public static Camera SetCamera(Camera camera)
		{
			GameObject go = new GameObject("VectorCam");
			vectorCamera = go.AddComponent<Camera>();
			if (camera != null)
			{
				go.transform.position = camera.transform.position;
				go.transform.rotation = camera.transform.rotation;
			}
			return vectorCamera;
		}

		public static Camera GetCamera()
		{
			return vectorCamera;
		}

		// Makes and draws a screen-space line through the points.
		public static VectorLine SetLine(Color color, params Vector2[] points)
		{
			VectorLine line = new VectorLine("Line", points, null, 1f, LineType.Continuous);
			line.color = color;
			line.Draw();
			return line;
		}
	}
}
