// Stand-in for the Unity engine: material holder keeping its shader, properties and keywords (nothing is rendered).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<string, Color> m_Colors = new Dictionary<string, Color> { { "_Color", Color.white } };
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector4> m_TexST = new Dictionary<string, Vector4>();	// (scale.x, scale.y, offset.x, offset.y)
		HashSet<string> m_Keywords = new HashSet<string>();
		int m_RenderQueue = -1;
		int m_Owner;	// Instantiate copies the object shallowly: a copy takes its own tables before writing

		void Own()
		{
			if (m_Owner == GetInstanceID()) return;
			m_Owner = GetInstanceID();
			m_Colors = new Dictionary<string, Color>(m_Colors);
			m_Floats = new Dictionary<string, float>(m_Floats);
			m_Vectors = new Dictionary<string, Vector4>(m_Vectors);
			m_Textures = new Dictionary<string, Texture>(m_Textures);
			m_TexST = new Dictionary<string, Vector4>(m_TexST);
			m_Keywords = new HashSet<string>(m_Keywords);
		}

		public Material(Shader shader) { this.shader = shader; m_Owner = GetInstanceID(); }

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_Colors = new Dictionary<string, Color>(source.m_Colors);
			m_Floats = new Dictionary<string, float>(source.m_Floats);
			m_Vectors = new Dictionary<string, Vector4>(source.m_Vectors);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			m_TexST = new Dictionary<string, Vector4>(source.m_TexST);
			m_Keywords = new HashSet<string>(source.m_Keywords);
			m_RenderQueue = source.m_RenderQueue;
			m_Owner = GetInstanceID();
		}

		/// <summary>
		/// The stub only stores the shader and never reads it. When no queue is set, renderQueue
		/// below always gives 2000, while Unity returns the shader's own queue, such as 3000 for a
		/// transparent shader.
		/// </summary>
		public Shader shader { get; set; }

		// -1 means "the shader's queue" (Geometry)
		public int renderQueue { get { return m_RenderQueue >= 0 ? m_RenderQueue : 2000; } set { m_RenderQueue = value; } }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		public void SetColor(string name, Color value) { Own(); m_Colors[name] = value; }
		public Color GetColor(string name) { Color c; return m_Colors.TryGetValue(name, out c) ? c : new Color(); }
		public void SetFloat(string name, float value) { Own(); m_Floats[name] = value; }
		public float GetFloat(string name) { float f; return m_Floats.TryGetValue(name, out f) ? f : 0f; }
		public void SetInt(string name, int value) { Own(); m_Floats[name] = value; }
		public int GetInt(string name) => (int)GetFloat(name);
		public void SetVector(string name, Vector4 value) { Own(); m_Vectors[name] = value; }
		public Vector4 GetVector(string name) { Vector4 v; return m_Vectors.TryGetValue(name, out v) ? v : Vector4.zero; }
		public void SetTexture(string name, Texture value) { Own(); m_Textures[name] = value; }
		public Texture GetTexture(string name) { Texture t; return m_Textures.TryGetValue(name, out t) ? t : null; }

		Vector4 TexST(string name) { Vector4 st; return m_TexST.TryGetValue(name, out st) ? st : new Vector4(1f, 1f, 0f, 0f); }
		public Vector2 GetTextureScale(string name) { Vector4 st = TexST(name); return new Vector2(st.x, st.y); }
		public Vector2 GetTextureOffset(string name) { Vector4 st = TexST(name); return new Vector2(st.z, st.w); }
		public void SetTextureScale(string name, Vector2 scale) { Own(); Vector4 st = TexST(name); m_TexST[name] = new Vector4(scale.x, scale.y, st.z, st.w); }
		public void SetTextureOffset(string name, Vector2 offset) { Own(); Vector4 st = TexST(name); m_TexST[name] = new Vector4(st.x, st.y, offset.x, offset.y); }

		public void EnableKeyword(string keyword) { Own(); m_Keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { Own(); m_Keywords.Remove(keyword); }
	}
}
