// Stand-in for UnityEngine.Material and UnityEngine.Shader: named shaders and a bag of material properties.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		Shader(string shaderName)
		{
			name = shaderName;
		}

		/// <summary>The shader of that name; the same object for the same name.</summary>
		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader shader;
			lock (s_Shaders)
			{
				if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
				{
					shader = new Shader(name);
					s_Shaders[name] = shader;
				}
			}
			return shader;
		}

		/// <summary>Shader globals only matter to drawing, which nothing does here.</summary>
		public static void SetGlobalFloat(string propertyName, float value)
		{
		}

		public static void SetGlobalColor(string propertyName, Color color)
		{
		}
	}

	public class Material : Object
	{
		Shader m_Shader;
		Dictionary<string, object> m_Properties = new Dictionary<string, object>();
		/// <summary>The renderer whose own copy this is (Renderer.material), or null for a shared material.</summary>
		internal Renderer m_OwnerRenderer;

		public Material(Shader shader)
		{
			m_Shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			m_Properties = new Dictionary<string, object>(source.m_Properties);
			name = source.name;
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string propertyName, Color color) { m_Properties[propertyName] = color; }
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }

		public void SetTexture(string propertyName, Texture texture) { m_Properties[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }

		T Get<T>(string propertyName, T fallback)
		{
			object v;
			if (m_Properties.TryGetValue(propertyName, out v) && v is T) return (T)v;
			return fallback;
		}

		protected internal override Object CloneAsset()
		{
			Material copy = (Material)base.CloneAsset();
			copy.m_Properties = new Dictionary<string, object>(m_Properties);
			copy.m_OwnerRenderer = null;
			return copy;
		}
	}
}
