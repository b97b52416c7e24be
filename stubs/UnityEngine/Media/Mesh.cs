// Stand-in for UnityEngine.Mesh: vertex data kept as plain arrays (nothing is drawn).
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Vector2[] m_UV = new Vector2[0];
		Color[] m_Colors = new Color[0];
		int[] m_Triangles = new int[0];
		/// <summary>The MeshFilter whose own copy this is (MeshFilter.mesh), or null for a shared mesh.</summary>
		internal MeshFilter m_OwnerFilter;

		public Mesh()
		{
		}

		// Like Unity, the getters hand out copies and the setters copy in.
		public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
		public Vector4[] tangents { get { return Copy(m_Tangents); } set { m_Tangents = Copy(value); } }
		public Vector2[] uv { get { return Copy(m_UV); } set { m_UV = Copy(value); } }
		public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }
		public int[] triangles { get { return Copy(m_Triangles); } set { m_Triangles = Copy(value); } }

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_UV = new Vector2[0];
			m_Colors = new Color[0];
			m_Triangles = new int[0];
		}

		/// <summary>Bounds and normals are for drawing and culling, which nothing does here, so there is nothing to recalculate.</summary>
		public void RecalculateBounds()
		{
		}

		public void RecalculateNormals()
		{
		}

		protected internal override Object CloneAsset()
		{
			Mesh copy = (Mesh)base.CloneAsset();
			copy.m_Vertices = Copy(m_Vertices);
			copy.m_Tangents = Copy(m_Tangents);
			copy.m_UV = Copy(m_UV);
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
