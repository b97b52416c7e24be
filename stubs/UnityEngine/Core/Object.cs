// Stand-in for UnityEngine.Object: identity, "== null" once destroyed, the registry of live objects,
// Instantiate, Destroy and the Find functions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextInstanceID;
		static readonly List<Object> s_Live = new List<Object>();
		static readonly object s_Lock = new object();

		int m_InstanceID;
		string m_Name = "";
		internal bool m_Destroyed;

		public Object()
		{
			TakeIdentity();
		}

		void TakeIdentity()
		{
			lock (s_Lock)
			{
				m_InstanceID = ++s_NextInstanceID;
				m_Destroyed = false;
				s_Live.Add(this);
			}
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value; }

		public int GetInstanceID()
		{
			return m_InstanceID;
		}

		/// <summary>The copy Instantiate makes of an object that is not part of a GameObject (Material, Texture2D, ...).</summary>
		protected internal virtual Object CloneAsset()
		{
			Object clone = (Object)MemberwiseClone();
			clone.TakeIdentity();
			return clone;
		}

		static bool IsNull(Object o)
		{
			return (object)o == null || o.m_Destroyed;
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x);
			bool yNull = IsNull(y);
			if (xNull || yNull) return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null) return false;
			return this == o;
		}

		public override int GetHashCode()
		{
			return m_InstanceID;
		}

		public override string ToString()
		{
			if (m_Destroyed) return "null";
			return name + " (" + GetType().FullName + ")";
		}

		// ---- registry ----

		/// <summary>Every live (not destroyed) instance of T, active or not.</summary>
		internal static IEnumerable<T> AllLive<T>() where T : Object
		{
			int count = s_Live.Count;
			for (int i = 0; i < count && i < s_Live.Count; i++)
			{
				T t = s_Live[i] as T;
				if (t != null && !t.m_Destroyed) yield return t;
			}
		}

		/// <summary>Drops destroyed objects from the registry (end of frame).</summary>
		internal static void CompactRegistry()
		{
			lock (s_Lock)
			{
				s_Live.RemoveAll(o => o.m_Destroyed);
			}
		}

		/// <summary>Marks every object destroyed and empties the registry (EngineHost.Reset).</summary>
		internal static void ClearRegistry()
		{
			lock (s_Lock)
			{
				foreach (Object o in s_Live) o.m_Destroyed = true;
				s_Live.Clear();
			}
		}

		// ---- Instantiate / Destroy ----

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, true, position, rotation);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0.0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Runtime.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			// allowDestroyingAssets is ignored here, unlike Unity, which refuses to destroy an
			// asset unless it is true.
			Runtime.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target)) return;
			GameObject go = target as GameObject;
			Component c = target as Component;
			if (c != null) go = c.gameObject;
			if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		// ---- Find ----

		/// <summary>Live objects of a type; GameObjects and components only when active in the hierarchy.</summary>
		static List<Object> FindAll(Type type, bool firstOnly)
		{
			List<Object> found = new List<Object>();
			foreach (Object o in AllLive<Object>())
			{
				if (!type.IsInstanceOfType(o)) continue;
				GameObject go = o as GameObject;
				Component c = o as Component;
				if (c != null) go = c.gameObject;
				if (go != null && !go.activeInHierarchy) continue;
				found.Add(o);
				if (firstOnly) break;
			}
			return found;
		}

		public static Object FindObjectOfType(Type type)
		{
			List<Object> found = FindAll(type, true);
			return found.Count > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = FindAll(type, false);
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}
	}
}
