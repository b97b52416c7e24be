// Stand-in for UnityEngine.Collider, BoxCollider and RaycastHit: box shapes in world space for the plain physics.
namespace UnityEngine
{
	public abstract class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		/// <summary>The Rigidbody on this object or the nearest parent, as in Unity.</summary>
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null) return body;
				}
				return null;
			}
		}

		/// <summary>The world-space box around the collider.</summary>
		public abstract Bounds bounds { get; }

		/// <summary>The nearest hit of the ray on this collider within maxDistance (a ray starting inside misses, as in Unity).</summary>
		public abstract bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance);

		internal bool IsLive
		{
			get { return this != null && enabled && gameObject.activeInHierarchy; }
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get { return Physics.WorldBounds(transform, center, size); }
		}

		/// <summary>The ray is taken into the box's local space (scale included), hit against the box there, and the hit taken back.</summary>
		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Transform t = transform;
			Vector3 origin = t.InverseTransformPoint(ray.origin);
			Vector3 dir = t.InverseTransformPoint(ray.origin + ray.direction) - origin;
			Vector3 min = center - size * 0.5f;
			Vector3 max = center + size * 0.5f;

			float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
			int nearAxis = -1;
			for (int axis = 0; axis < 3; axis++)
			{
				float o = origin[axis], d = dir[axis];
				if (Mathf.Abs(d) < 1e-12f)
				{
					if (o < min[axis] || o > max[axis]) return false;
					continue;
				}
				float t1 = (min[axis] - o) / d;
				float t2 = (max[axis] - o) / d;
				if (t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
				}
				if (t1 > tNear)
				{
					tNear = t1;
					nearAxis = axis;
				}
				if (t2 < tFar) tFar = t2;
				if (tNear > tFar) return false;
			}
			if (nearAxis < 0 || tNear < 0f || tNear > maxDistance) return false;

			hitInfo.m_Point = ray.GetPoint(tNear);
			return true;
		}
	}

	public struct RaycastHit
	{
		internal Vector3 m_Point;

		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
	}
}
