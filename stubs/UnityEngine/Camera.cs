// Stand-in for the Unity engine: Camera (settings holder with real screen/viewport/world conversions; nothing is rendered).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static readonly List<Camera> cameras = new List<Camera>();
		float? aspectOverride;

		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public int cullingMask { get; set; } = -1;
		public float depth { get; set; }
		public RenderTexture targetTexture { get; set; }

		internal override void OnAttach() => cameras.Add(this);
		internal override void OnDetach() => cameras.Remove(this);

		static bool Live(Camera c) => c && c.enabled && c.gameObject.activeInHierarchy;

		/// <summary>The first enabled camera tagged MainCamera, else the first enabled camera.</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in cameras)
					if (Live(c) && c.gameObject.tag == "MainCamera") return c;
				// Unlike Unity, whose Camera.main gives null when no enabled camera is tagged
				// MainCamera, this stub then falls back to the first live camera of any tag.
				foreach (Camera c in cameras)
					if (Live(c)) return c;
				return null;
			}
		}


		public Rect pixelRect
		{
			get
			{
				Rect r = rect;
				return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height);
			}
			set => rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height);
		}

		/// <summary>
		/// Setting aspect keeps that value from then on, because this stub has no ResetAspect,
		/// which Unity offers to return to the screen-derived ratio.
		/// </summary>
		public float aspect
		{
			get
			{
				if (aspectOverride.HasValue) return aspectOverride.Value;
				Rect p = pixelRect;
				return p.height > 0f ? p.width / p.height : 1f;
			}
			set => aspectOverride = value;
		}

		/// <summary>
		/// Render does nothing here, while Unity's Render draws the camera's view into its target.
		/// </summary>
		public void Render() { }

		// Half extents of the view at distance z (camera space, +z forward).
		void HalfExtents(float z, out float hx, out float hy)
		{
			hy = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
			hx = hy * aspect;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 v = Quaternion.Inverse(t.rotation) * (position - t.position);
			HalfExtents(v.z, out float hx, out float hy);
			if (!orthographic && Math.Abs(v.z) < 1e-12f) return new Vector3(0.5f, 0.5f, 0f);
			if (!orthographic && v.z < 0f) { hx = -hx; hy = -hy; }
			return new Vector3(0.5f + 0.5f * v.x / Math.Abs(hx), 0.5f + 0.5f * v.y / Math.Abs(hy), v.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Transform t = transform;
			HalfExtents(position.z, out float hx, out float hy);
			Vector3 v = new Vector3((position.x * 2f - 1f) * hx, (position.y * 2f - 1f) * hy, position.z);
			return t.position + t.rotation * v;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

		/// <summary>
		/// Private here, while Unity's Camera.ViewportPointToRay is public.
		/// </summary>
		Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return orthographic ? new Ray(near, transform.forward) : new Ray(near, near - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
	}
}
