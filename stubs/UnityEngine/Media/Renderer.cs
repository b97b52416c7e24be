// Stand-in for UnityEngine.Renderer, MeshRenderer and MeshFilter: what is to be drawn, kept as data.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_Material;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }

		/// <summary>Like Unity: the first access replaces a shared material with a copy owned by this renderer, which later accesses return;
		/// a material assigned here that no other renderer owns is used as it is.</summary>
		public Material material
		{
			get
			{
				Material m = m_Material;
				if (m == null || m.m_OwnerRenderer == this) return m;
				Material copy = new Material(m);
				copy.name = m.name + " (Instance)";
				copy.m_OwnerRenderer = this;
				m_Material = copy;
				return copy;
			}
			set
			{
				m_Material = value;
				if (value != null && value.m_OwnerRenderer == null) value.m_OwnerRenderer = this;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

		/// <summary>Like Unity: the first read replaces a shared mesh with a copy of its own; a mesh assigned here is used as it is.</summary>
		public Mesh mesh
		{
			get
			{
				if (m_Mesh != null && m_Mesh.m_OwnerFilter != this)
				{
					Mesh copy = (Mesh)Object.Instantiate(m_Mesh);
					copy.name = m_Mesh.name + " Instance";
					copy.m_OwnerFilter = this;
					m_Mesh = copy;
				}
				return m_Mesh;
			}
			set
			{
				m_Mesh = value;
				if (value != null && value.m_OwnerFilter == null) value.m_OwnerFilter = this;
			}
		}
	}
}
