// Stand-in for UnityEngine (engine): renderers, meshes, materials, shaders, textures; values kept, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PrimitiveType
	{
		Sphere, Capsule, Cylinder, Cube, Plane, Quad
	}

	public enum TextureFormat
	{
		RGBA32 = 4, PVRTC_RGBA4 = 33
	}

	public enum TextureWrapMode
	{
		Repeat, Clamp
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;
		Material[] m_Materials = new Material[0];
		bool m_Instanced;

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value ?? new Material[0]; m_Instanced = false; }
		}

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { sharedMaterials = new Material[] { value }; }
		}

		// Like Unity, the first read gives this renderer its own copies of the shared materials.
		public Material[] materials
		{
			get
			{
				if (!m_Instanced)
				{
					for (int i = 0; i < m_Materials.Length; i++)
					{
						if (m_Materials[i] != null)
						{
							m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
						}
					}
					m_Instanced = true;
				}
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; m_Instanced = true; }
		}

		public Material material
		{
			get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
			set { materials = new Material[] { value }; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Bounds localBounds;
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh;

		/// <summary>
		/// Unity's mesh getter gives the filter its own copy of the shared mesh on first access;
		/// this stub reads and writes the shared mesh itself.
		/// </summary>
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public sealed class Mesh : Object
	{
		/// <summary>
		/// Empty here; Unity fills this mesh with the combined geometry.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine)
		{
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public Matrix4x4 transform;
	}

	public sealed class Shader : Object
	{
		static Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();

		/// <summary>
		/// Any name yields a shader here, one kept per name; Unity gives null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader s;
			if (!s_Found.TryGetValue(name, out s) || s == null)
			{
				s_Found[name] = s = new Shader { name = name };
			}
			return s;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		Dictionary<string, object> m_Values = new Dictionary<string, object>();

		// The shader's name is read from the source text (Shader "Name" { ... }).
		public Material(string contents)
		{
			int a = contents.IndexOf('"');
			int b = a < 0 ? -1 : contents.IndexOf('"', a + 1);
			shader = new Shader { name = b > a ? contents.Substring(a + 1, b - a - 1) : "" };
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_Values = new Dictionary<string, object>(source.m_Values);
		}

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		/// <summary>
		/// True only for properties set on this material, where Unity asks the material's shader.
		/// </summary>
		public bool HasProperty(string propertyName) { return m_Values.ContainsKey(propertyName); }
		public void SetColor(string propertyName, Color color) { m_Values[propertyName] = color; }
		public Color GetColor(string propertyName) { object v; return m_Values.TryGetValue(propertyName, out v) ? (Color)v : new Color(0f, 0f, 0f, 0f); }
		public void SetFloat(string propertyName, float value) { m_Values[propertyName] = value; }
		public float GetFloat(string propertyName) { object v; return m_Values.TryGetValue(propertyName, out v) ? (float)v : 0f; }
		public void SetTexture(string propertyName, Texture texture) { m_Values[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { object v; m_Values.TryGetValue(propertyName, out v); return v as Texture; }
		public bool SetPass(int pass) { return true; }
	}

	public class Texture : Object
	{
		public TextureWrapMode wrapMode;

		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
		}

		// Takes the size from a PNG's IHDR chunk; anything else is refused.
		public bool LoadImage(byte[] data)
		{
			byte[] head = { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 };
			if (data == null || data.Length < 24)
			{
				return false;
			}
			for (int i = 0; i < head.Length; i++)
			{
				if (data[i] != head[i])
				{
					return false;
				}
			}
			width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			return true;
		}
	}

	public struct CharacterInfo
	{
	}

	public sealed class Font : Object
	{
		public CharacterInfo[] characterInfo;
	}

	/// <summary>
	/// Every call is empty in this stub; in Unity these calls draw immediately.
	/// </summary>
	public static class GL
	{
		public const int QUADS = 7;

		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadPixelMatrix() { }
		public static void Viewport(Rect pixelRect) { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex3(float x, float y, float z) { }
	}

	public static class Gizmos
	{
		public static Color color;

		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public sealed class ParticleSystem : Component
	{
		public float emissionRate = 10f;
		public bool enableEmission = true;
		bool m_Playing;

		public bool isPlaying { get { return m_Playing; } }

		public void Play(bool withChildren = true) { m_Playing = true; }
		public void Clear(bool withChildren = true) { }
	}
}
