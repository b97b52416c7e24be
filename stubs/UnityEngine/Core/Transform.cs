// Stand-in for UnityEngine.Transform: the hierarchy and local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_LocalPosition = Vector3.zero;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		Transform m_Parent;
		readonly List<Transform> m_Children = new List<Transform>();

		internal Transform()
		{
		}

		// ---- hierarchy ----

		/// <summary>Setting it keeps the world position, rotation and scale (Unity 4).</summary>
		public Transform parent
		{
			get { return m_Parent; }
			set { SetParentKeepWorld(value); }
		}

		void SetParentKeepWorld(Transform value)
		{
			if (value == m_Parent) return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool was = gameObject.activeInHierarchy;
			Relink(value);
			position = pos;
			rotation = rot;
			Vector3 parentScale = m_Parent != null ? m_Parent.lossyScale : Vector3.one;
			m_LocalScale = new Vector3(Divide(scale.x, parentScale.x), Divide(scale.y, parentScale.y), Divide(scale.z, parentScale.z));
			Runtime.OnActiveInHierarchyMaybeChanged(gameObject, was);
		}

		static float Divide(float a, float b)
		{
			return b != 0f ? a / b : a;
		}

		internal void Relink(Transform newParent)
		{
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = newParent;
			if (m_Parent != null) m_Parent.m_Children.Add(this);
		}

		internal List<Transform> ChildrenSnapshot()
		{
			return new List<Transform>(m_Children);
		}

		public int childCount
		{
			get { return m_Children.Count; }
		}

		/// <summary>
		/// An index outside 0 to childCount - 1 throws the list's ArgumentOutOfRangeException in
		/// this stub, whereas Unity throws a UnityException saying the transform child is out of
		/// bounds.
		/// </summary>
		public Transform GetChild(int index)
		{
			return m_Children[index];
		}

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < m_Children.Count; i++) yield return m_Children[i];
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_Parent != null) t = t.m_Parent;
				return t;
			}
		}

		/// <summary>A child by name, or a path "a/b" of children; inactive ones too.</summary>
		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.m_Children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null) return null;
				current = next;
			}
			return current;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		// ---- local values ----

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set { m_LocalRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set { m_LocalScale = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_LocalRotation.eulerAngles; }
			set { m_LocalRotation = Quaternion.Euler(value); }
		}

		// ---- world values ----

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
				return m_Parent != null ? m_Parent.localToWorldMatrix * local : local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		public Vector3 position
		{
			get { return m_Parent != null ? m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition) : m_LocalPosition; }
			set { m_LocalPosition = m_Parent != null ? m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value) : value; }
		}

		public Quaternion rotation
		{
			get { return m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation; }
			set { m_LocalRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get
			{
				if (m_Parent == null) return m_LocalScale;
				Vector3 p = m_Parent.lossyScale;
				return new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z);
			}
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		// ---- conversions ----

		public Vector3 TransformPoint(Vector3 position)
		{
			return localToWorldMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 TransformPoint(float x, float y, float z)
		{
			return TransformPoint(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			return worldToLocalMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		// ---- movement ----

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
			else rotation = q * rotation;
		}

		public void Rotate(Vector3 axis, float angle)
		{
			Rotate(axis, angle, Space.Self);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Vector3 worldAxis = relativeTo == Space.Self ? TransformDirection(axis) : axis;
			rotation = Quaternion.AngleAxis(angle, worldAxis) * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
	}
}
