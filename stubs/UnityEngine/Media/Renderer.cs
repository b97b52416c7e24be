// Stand-in for UnityEngine.Renderer, MeshRenderer, MeshFilter and LineRenderer: what is to be drawn, kept as data.
namespace UnityEngine
{
	public class Renderer : Component
	{
		// Replaced, never changed in place, so a copied renderer that shares the array does not change this one.
		Material[] m_Materials = new Material[0];

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				Material[] materials = m_Materials.Length == 0 ? new Material[1] : (Material[])m_Materials.Clone();
				materials[0] = value;
				m_Materials = materials;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		/// <summary>Like Unity: the first access replaces a shared material with a copy owned by this renderer, which later accesses return;
		/// a material assigned here that no other renderer owns is used as it is.</summary>
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0) return null;
				return Instanced(0);
			}
			set
			{
				sharedMaterial = value;
				if (value != null && value.m_OwnerRenderer == null) value.m_OwnerRenderer = this;
			}
		}

		public Material[] materials
		{
			get
			{
				Material[] result = new Material[m_Materials.Length];
				for (int i = 0; i < result.Length; i++) result[i] = Instanced(i);
				return result;
			}
			set
			{
				sharedMaterials = value;
				foreach (Material m in m_Materials)
				{
					if (m != null && m.m_OwnerRenderer == null) m.m_OwnerRenderer = this;
				}
			}
		}

		/// <summary>World-space box around the mesh of this object's MeshFilter (or, for a LineRenderer, its points).</summary>
		public virtual Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				if (filter == null || filter.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds local = filter.sharedMesh.bounds;
				return Physics.WorldBounds(transform, local.center, local.size);
			}
		}

		Material Instanced(int i)
		{
			Material m = m_Materials[i];
			if (m == null || m.m_OwnerRenderer == this) return m;
			Material copy = new Material(m);
			copy.name = m.name + " (Instance)";
			copy.m_OwnerRenderer = this;
			Material[] materials = (Material[])m_Materials.Clone();
			materials[i] = copy;
			m_Materials = materials;
			return copy;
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

	public sealed class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];

		public bool useWorldSpace { get; set; } = true;
		public float startWidth { get; private set; } = 1f;
		public float endWidth { get; private set; } = 1f;
		public Color startColor { get; private set; } = Color.white;
		public Color endColor { get; private set; } = Color.white;
		public int positionCount { get { return m_Positions.Length; } }

		public void SetVertexCount(int count)
		{
			Vector3[] positions = new Vector3[count];
			System.Array.Copy(m_Positions, positions, Mathf.Min(count, m_Positions.Length));
			m_Positions = positions;
		}

		public void SetPosition(int index, Vector3 position)
		{
			m_Positions[index] = position;
		}

		public Vector3 GetPosition(int index)
		{
			return m_Positions[index];
		}

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}

		public void SetColors(Color start, Color end)
		{
			startColor = start;
			endColor = end;
		}

		public override Bounds bounds
		{
			get
			{
				if (m_Positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
				Vector3 first = useWorldSpace ? m_Positions[0] : transform.TransformPoint(m_Positions[0]);
				Bounds b = new Bounds(first, Vector3.zero);
				for (int i = 1; i < m_Positions.Length; i++) b.Encapsulate(useWorldSpace ? m_Positions[i] : transform.TransformPoint(m_Positions[i]));
				return b;
			}
		}
	}
}
