// Stand-in for the Unity engine's rendering assets and components (Material, Shader, Texture, Sprite, Renderers, Mesh, TextMesh, Light, Skybox, Gizmos): they hold their values and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

		// Every shader is at hand here; the same name gives the same shader, as in the engine.
		public static Shader Find(string name)
		{
			lock (found)
			{
				if (!found.TryGetValue(name, out Shader s)) found[name] = s = new Shader { name = name };
				return s;
			}
		}
	}

	public class Material : Object
	{
		// One named property of the material; a [Serializable] class so that Instantiate copies it.
		[Serializable]
		public class Property
		{
			public string name;
			public bool hasFloat, hasColor, hasTexture, hasOffset;
			public float floatValue;
			public Color colorValue;
			public Texture textureValue;
			public Vector2 offsetValue;
		}

		[SerializeField] Shader shaderValue;
		[SerializeField] List<Property> properties = new List<Property>();

		public Material(Shader shader) { shaderValue = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			shaderValue = source.shaderValue;
			name = source.name;
			foreach (Property p in source.properties)
				properties.Add(new Property { name = p.name, hasFloat = p.hasFloat, hasColor = p.hasColor, hasTexture = p.hasTexture, hasOffset = p.hasOffset, floatValue = p.floatValue, colorValue = p.colorValue, textureValue = p.textureValue, offsetValue = p.offsetValue });
		}
		Material() { }

		Property Find(string n) => properties.FirstOrDefault(p => p.name == n);
		Property Get(string n)
		{
			Property p = Find(n);
			if (p == null) properties.Add(p = new Property { name = n });
			return p;
		}

		public Shader shader { get { return shaderValue; } set { shaderValue = value; } }
		/// <summary>
		/// HasProperty is true here only for a name that has been set or copied from a source
		/// material, whereas Unity answers true for any property the shader declares, set or not.
		/// </summary>
		public bool HasProperty(string n) => Find(n) != null;

		public void SetFloat(string n, float value) { Property p = Get(n); p.floatValue = value; p.hasFloat = true; }
		public float GetFloat(string n) { Property p = Find(n); return p != null && p.hasFloat ? p.floatValue : 0f; }
		public void SetColor(string n, Color value) { Property p = Get(n); p.colorValue = value; p.hasColor = true; }
		// A colour never set reads as the shader default: white for the main colour, clear otherwise.
		public Color GetColor(string n) { Property p = Find(n); return p != null && p.hasColor ? p.colorValue : n == "_Color" ? Color.white : Color.clear; }
		public void SetTexture(string n, Texture value) { Property p = Get(n); p.textureValue = value; p.hasTexture = true; }
		public Texture GetTexture(string n) { Property p = Find(n); return p != null && p.hasTexture ? p.textureValue : null; }
		public void SetTextureOffset(string n, Vector2 offset) { Property p = Get(n); p.offsetValue = offset; p.hasOffset = true; }
		public Vector2 GetTextureOffset(string n) { Property p = Find(n); return p != null && p.hasOffset ? p.offsetValue : Vector2.zero; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
	}

	public class Texture : Object
	{
		[SerializeField] int widthValue, heightValue;
		public int width { get { return widthValue; } protected set { widthValue = value; } }
		public int height { get { return heightValue; } protected set { heightValue = value; } }
	}

	public class Texture2D : Texture
	{
		/// <summary>
		/// Only the width and height are kept; Unity's constructor also allocates pixel data, which
		/// this stub does not hold.
		/// </summary>
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		Texture2D() { }
	}

	public class Sprite : Object
	{
		[SerializeField] Texture2D textureValue;
		[SerializeField] Rect rectValue;
		[SerializeField] Vector2 pivotValue;
		public Texture2D texture => textureValue;
		public Rect rect => rectValue;
		public Vector2 pivot => pivotValue;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { textureValue = texture, rectValue = rect, pivotValue = pivot, name = texture != null ? texture.name : "" };
		}
	}

	public class Renderer : Component
	{
		[SerializeField] Material[] shared = new Material[0];
		[SerializeField] bool enabledValue = true;
		[SerializeField] string sortingLayer = "Default";
		// The material copies this renderer made for itself (renderer.material / materials); not copied by Instantiate.
		[NonSerialized] readonly List<Material> owned = new List<Material>();

		public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
		public string sortingLayerName { get { return sortingLayer; } set { sortingLayer = value ?? "Default"; } }

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
		}
		public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = value != null ? (Material[])value.Clone() : new Material[0]; } }

		// The first use of material(s) gives this renderer its own copies of the shared materials, as the engine does.
		Material Own(int i)
		{
			Material m = shared[i];
			if (m == null || owned.Contains(m)) return m;
			Material copy = new Material(m);
			copy.name = m.name + " (Instance)";
			owned.Add(copy);
			return shared[i] = copy;
		}
		public Material material => shared.Length > 0 ? Own(0) : null;
		public Material[] materials
		{
			get { for (int i = 0; i < shared.Length; i++) Own(i); return (Material[])shared.Clone(); }
			set { shared = value != null ? (Material[])value.Clone() : new Material[0]; }
		}
	}

	public class MeshRenderer : Renderer { }
	public class TrailRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] positions = new Vector3[2];
		[SerializeField] Color startColor = Color.white, endColor = Color.white;

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
			positions[index] = position;
		}
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}

	public class Mesh : Object
	{
		[SerializeField] Vector3[] verticesValue = new Vector3[0];
		public Vector3[] vertices { get { return (Vector3[])verticesValue.Clone(); } set { verticesValue = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public class Light : Behaviour { }

	public class Skybox : Behaviour
	{
		public Material material;
	}

	// Gizmos are drawn in the editor's scene view only; the colour is held and nothing is drawn.
	public static class Gizmos
	{
		public static Color color = Color.white;
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}
