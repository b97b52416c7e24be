// Stand-in for UnityEngine.Mesh: vertex data kept as plain arrays (nothing is drawn).
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Vector2[] m_UV = new Vector2[0];
		Vector2[] m_UV2 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		int[] m_Triangles = new int[0];
		Bounds m_Bounds;
		/// <summary>The MeshFilter whose own copy this is (MeshFilter.mesh), or null for a shared mesh.</summary>
		internal MeshFilter m_OwnerFilter;

		public Mesh()
		{
		}

		// Like Unity, the getters hand out copies and the setters copy in.
		public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
		public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
		public Vector4[] tangents { get { return Copy(m_Tangents); } set { m_Tangents = Copy(value); } }
		public Vector2[] uv { get { return Copy(m_UV); } set { m_UV = Copy(value); } }
		public Vector2[] uv2 { get { return Copy(m_UV2); } set { m_UV2 = Copy(value); } }
		public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }
		public int[] triangles { get { return Copy(m_Triangles); } set { m_Triangles = Copy(value); } }

		public Color32[] colors32
		{
			get
			{
				Color32[] result = new Color32[m_Colors.Length];
				for (int i = 0; i < result.Length; i++) result[i] = m_Colors[i];
				return result;
			}
			set
			{
				m_Colors = new Color[value == null ? 0 : value.Length];
				for (int i = 0; i < m_Colors.Length; i++) m_Colors[i] = value[i];
			}
		}

		public int vertexCount { get { return m_Vertices.Length; } }

		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_UV = new Vector2[0];
			m_UV2 = new Vector2[0];
			m_Colors = new Color[0];
			m_Triangles = new int[0];
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
			m_Bounds = b;
		}

		/// <summary>Each vertex gets the normalized sum of the normals of the triangles that use it.</summary>
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			for (int t = 0; t + 2 < m_Triangles.Length; t += 3)
			{
				int a = m_Triangles[t], b = m_Triangles[t + 1], c = m_Triangles[t + 2];
				Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
				n[a] += face;
				n[b] += face;
				n[c] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}

		protected internal override Object CloneAsset()
		{
			Mesh copy = (Mesh)base.CloneAsset();
			copy.m_Vertices = Copy(m_Vertices);
			copy.m_Normals = Copy(m_Normals);
			copy.m_Tangents = Copy(m_Tangents);
			copy.m_UV = Copy(m_UV);
			copy.m_UV2 = Copy(m_UV2);
			copy.m_Colors = Copy(m_Colors);
			copy.m_Triangles = Copy(m_Triangles);
			copy.m_OwnerFilter = null;
			return copy;
		}

		static T[] Copy<T>(T[] source)
		{
			if (source == null) return new T[0];
			T[] result = new T[source.Length];
			Array.Copy(source, result, source.Length);
			return result;
		}
	}
}
