// Stand-in for UnityEngine.GameObject: components, active state, tag/layer, Find and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		readonly Transform m_Transform;
		bool m_ActiveSelf = true;
		string m_Tag = "Untagged";
		int m_Layer;
		internal bool m_DontDestroyOnLoad;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			m_Transform = new Transform();
			Attach(m_Transform);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		/// <summary>The object itself.</summary>
		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.parent)
				{
					if (!t.gameObject.m_ActiveSelf) return false;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			Runtime.OnActiveInHierarchyMaybeChanged(this, was);
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is stored here, unlike Unity, which throws when the tag is not defined in
			// the project.
			set { m_Tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return m_Tag == tag;
		}

		public int layer
		{
			get { return m_Layer; }
			// No range check here, unlike Unity, which rejects layers outside 0 to 31.
			set { m_Layer = value; }
		}

		// ---- components ----

		internal void Attach(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			Runtime.OnComponentAdded(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
			}
			return null;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		/// <summary>By the class name of the component.</summary>
		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
			{
				if (c.GetType().Name == type && !c.m_Destroyed) return c;
			}
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed) found.Add(c);
			}
			return found.ToArray();
		}

		public T[] GetComponents<T>() where T : Component
		{
			return ToArray<T>(GetComponents(typeof(T)));
		}

		/// <summary>Depth first over this object and its children, active ones only.</summary>
		public Component GetComponentInChildren(Type type)
		{
			if (!activeInHierarchy) return null;
			Component c = GetComponent(type);
			if (c != null) return c;
			foreach (Transform child in m_Transform.ChildrenSnapshot())
			{
				c = child.gameObject.GetComponentInChildren(type);
				if (c != null) return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			return (T)GetComponentInChildren(typeof(T));
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, found);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			return ToArray<T>(GetComponentsInChildren(typeof(T), includeInactive));
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return GetComponentsInChildren<T>(false);
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy) return;
			found.AddRange(GetComponents(type));
			foreach (Transform child in m_Transform.ChildrenSnapshot())
			{
				child.gameObject.CollectInChildren(type, includeInactive, found);
			}
		}

		static T[] ToArray<T>(Component[] components) where T : Component
		{
			T[] result = new T[components.Length];
			for (int i = 0; i < components.Length; i++) result[i] = (T)components[i];
			return result;
		}

		// Unity 4 shortcut properties.
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }

		// ---- messages ----

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Messages.Send(this, methodName, value);
			Messages.CheckReceiver(received, methodName, options);
		}

		// ---- Find ----

		/// <summary>An active GameObject by name, or by a path "a/b/c" ("/a/b" starts at a root).</summary>
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			int slash = name.IndexOf('/');
			if (slash < 0)
			{
				foreach (GameObject go in AllLive<GameObject>())
				{
					if (go.name == name && go.activeInHierarchy) return go;
				}
				return null;
			}
			bool fromRoot = slash == 0;
			string path = fromRoot ? name.Substring(1) : name;
			slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			string rest = slash < 0 ? null : path.Substring(slash + 1);
			foreach (GameObject go in AllLive<GameObject>())
			{
				if (go.name != first) continue;
				if (fromRoot && go.transform.parent != null) continue;
				Transform found = rest == null ? go.transform : go.transform.Find(rest);
				if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in AllLive<GameObject>())
			{
				if (go.m_Tag == tag && go.activeInHierarchy) return go;
			}
			return null;
		}
	}
}
