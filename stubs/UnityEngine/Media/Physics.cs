// Stand-in for UnityEngine.Physics: plain box physics (gravity, resting on static boxes, trigger and collision enter).
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Physics
	{
		/// <summary>Boxes this close count as touching, so a body resting on a floor stays in contact with it.</summary>
		const float ContactTolerance = 1e-4f;

		static Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
		// Pairs of colliders overlapping after the last step, the lower instance id first.
		static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

		/// <summary>
		/// One physics step, run by the frame loop before Update: bodies that are not kinematic move by
		/// gravity and their velocities; a body's box overlapping a static (no body, or a kinematic one) non-trigger box is
		/// pushed out along the axis of least overlap and loses its velocity into it; then each pair of colliders that
		/// began to overlap in this step gets OnTriggerEnter(Collider) when either is a trigger, else
		/// OnCollisionEnter(Collision) when at least one side moves under physics.
		/// </summary>
		internal static void Simulate(float dt)
		{
			if (dt <= 0f) return;

			List<Rigidbody> bodies = new List<Rigidbody>();
			foreach (Rigidbody body in Object.AllLive<Rigidbody>())
			{
				if (body != null && body.gameObject.activeInHierarchy) bodies.Add(body);
			}
			foreach (Rigidbody body in bodies) body.Integrate(dt, s_Gravity);

			List<Collider> colliders = new List<Collider>();
			foreach (Collider c in Object.AllLive<Collider>())
			{
				if (c.IsLive) colliders.Add(c);
			}
			int n = colliders.Count;
			Rigidbody[] owner = new Rigidbody[n];
			Bounds[] box = new Bounds[n];
			for (int i = 0; i < n; i++)
			{
				owner[i] = colliders[i].attachedRigidbody;
				box[i] = colliders[i].bounds;
			}

			// Pairs that start to touch, with what each side is sent (velocities as they hit, before the push-out).
			HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
			List<PendingMessage> messages = new List<PendingMessage>();
			for (int i = 0; i < n; i++)
			{
				for (int j = i + 1; j < n; j++)
				{
					Rigidbody ra = owner[i], rb = owner[j];
					if (ra == rb) continue;
					if ((ra != null && !ra.detectCollisions) || (rb != null && !rb.detectCollisions)) continue;
					Collider a = colliders[i], b = colliders[j];
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && !Moves(ra) && !Moves(rb)) continue;
					Vector3 normal;
					float depth;
					if (!Overlap(box[i], box[j], ContactTolerance, out normal, out depth)) continue;

					(Collider, Collider) key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
					touching.Add(key);
					if (s_Touching.Contains(key)) continue;

					if (trigger)
					{
						messages.Add(new PendingMessage(a, "OnTriggerEnter", b));
						messages.Add(new PendingMessage(b, "OnTriggerEnter", a));
					}
					else
					{
						Vector3 va = Moves(ra) ? ra.velocity : Vector3.zero;
						Vector3 vb = Moves(rb) ? rb.velocity : Vector3.zero;
						messages.Add(new PendingMessage(a, "OnCollisionEnter", MakeCollision(normal, vb - va)));
						messages.Add(new PendingMessage(b, "OnCollisionEnter", MakeCollision(-normal, va - vb)));
					}
				}
			}
			s_Touching = touching;

			// The static box overlapping most is resolved first, so a body crossing the seam of two boxes at
			// one height is lifted onto them rather than pushed back by the edge of the second.
			for (int i = 0; i < n; i++)
			{
				if (!Moves(owner[i]) || colliders[i].isTrigger) continue;
				for (int pass = 0; pass < n; pass++)
				{
					Bounds self = colliders[i].bounds;
					int most = -1;
					float mostVolume = 0f;
					for (int j = 0; j < n; j++)
					{
						if (Moves(owner[j]) || colliders[j].isTrigger) continue;
						Vector3 size = Vector3.Min(self.max, box[j].max) - Vector3.Max(self.min, box[j].min);
						float volume = size.x > 0f && size.y > 0f && size.z > 0f ? size.x * size.y * size.z : 0f;
						if (volume > mostVolume)
						{
							mostVolume = volume;
							most = j;
						}
					}
					if (most < 0) break;
					Vector3 normal;
					float depth;
					Overlap(self, box[most], 0f, out normal, out depth);
					owner[i].PushOut(normal * depth);
				}
			}

			foreach (PendingMessage m in messages) m.Send();
		}

		/// <summary>The world-space box around a local box of that transform.</summary>
		internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
		{
			Vector3 half = size * 0.5f;
			Bounds result = new Bounds(t.TransformPoint(center - half), Vector3.zero);
			for (int corner = 1; corner < 8; corner++)
			{
				Vector3 offset = new Vector3((corner & 1) != 0 ? half.x : -half.x, (corner & 2) != 0 ? half.y : -half.y, (corner & 4) != 0 ? half.z : -half.z);
				result.Encapsulate(t.TransformPoint(center + offset));
			}
			return result;
		}

		static bool Moves(Rigidbody body)
		{
			return body != null && !body.isKinematic;
		}

		/// <summary>Whether the boxes overlap (or come within tolerance); the axis of least overlap, pointing from b toward a, and that overlap.</summary>
		static bool Overlap(Bounds a, Bounds b, float tolerance, out Vector3 normal, out float depth)
		{
			normal = Vector3.up;
			depth = float.MaxValue;
			Vector3 aMin = a.min, aMax = a.max, bMin = b.min, bMax = b.max;
			for (int axis = 0; axis < 3; axis++)
			{
				float overlap = Mathf.Min(aMax[axis], bMax[axis]) - Mathf.Max(aMin[axis], bMin[axis]);
				if (overlap < -tolerance || (tolerance == 0f && overlap <= 0f)) return false;
				if (overlap < depth)
				{
					depth = overlap;
					normal = Vector3.zero;
					normal[axis] = a.center[axis] >= b.center[axis] ? 1f : -1f;
				}
			}
			return true;
		}

		static Collision MakeCollision(Vector3 normal, Vector3 relativeVelocity)
		{
			Collision collision = new Collision();
			collision.m_RelativeVelocity = relativeVelocity;
			ContactPoint contact = new ContactPoint();
			contact.m_Normal = normal;
			collision.m_Contacts = new ContactPoint[] { contact };
			return collision;
		}

		/// <summary>A message for a collider's object, and for its rigidbody's object when that is another one.</summary>
		struct PendingMessage
		{
			readonly Collider m_Receiver;
			readonly string m_Name;
			readonly object m_Arg;

			public PendingMessage(Collider receiver, string name, object arg)
			{
				m_Receiver = receiver;
				m_Name = name;
				m_Arg = arg;
			}

			public void Send()
			{
				if (m_Receiver == null) return;
				GameObject self = m_Receiver.gameObject;
				Rigidbody body = m_Receiver.attachedRigidbody;
				GameObject bodyObject = body != null ? body.gameObject : null;
				if (self != null) self.SendMessage(m_Name, m_Arg, SendMessageOptions.DontRequireReceiver);
				if (bodyObject != null && bodyObject != self) bodyObject.SendMessage(m_Name, m_Arg, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
