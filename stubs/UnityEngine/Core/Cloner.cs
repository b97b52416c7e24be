// Stand-in for Object.Instantiate: clones a GameObject hierarchy with its components, copying their
// serialized fields as Unity's serialization would, and remapping references inside the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags k_Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		/// <summary>
		/// Nested serializable classes are copied only 7 levels deep here, and deeper values become
		/// null; Unity's serializer allows a depth of 10.
		/// </summary>
		const int k_MaxDepth = 7;

		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject go = original as GameObject;
			Component component = original as Component;
			if (component != null) go = component.gameObject;
			if (go == null)
			{
				Object asset = original.CloneAsset();
				asset.name = original.name + "(Clone)";
				return asset;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			Runtime.BeginDefer();
			GameObject clone;
			try
			{
				clone = CloneObjects(go, null, map);
				clone.name = go.name + "(Clone)";
				Transform t = clone.transform;
				t.m_LocalPosition = place ? position : go.transform.position;
				t.m_LocalRotation = place ? rotation : go.transform.rotation;
				foreach (KeyValuePair<Object, Object> pair in map)
				{
					Component from = pair.Key as Component;
					if (from != null && !(from is Transform)) CopyFields(from, (Component)pair.Value, map, 0);
				}
			}
			finally
			{
				Runtime.EndDefer();
			}
			return component != null ? map[component] : clone;
		}

		/// <summary>The GameObjects and components of the hierarchy, created without their fields yet.</summary>
		static GameObject CloneObjects(GameObject original, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject clone = new GameObject(original.name);
			clone.tag = original.tag;
			clone.layer = original.layer;
			if (!original.activeSelf) clone.SetActive(false);
			Transform from = original.transform;
			Transform to = clone.transform;
			to.Relink(parent);
			to.m_LocalPosition = from.m_LocalPosition;
			to.m_LocalRotation = from.m_LocalRotation;
			to.m_LocalScale = from.m_LocalScale;
			map[original] = clone;
			map[from] = to;
			foreach (Component c in original.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				Behaviour b = c as Behaviour;
				if (b != null) ((Behaviour)copy).m_Enabled = b.m_Enabled;
				clone.Attach(copy);
				map[c] = copy;
				Runtime.OnComponentAdded(copy);
			}
			foreach (Transform child in from.ChildrenSnapshot())
			{
				CloneObjects(child.gameObject, to, map);
			}
			return clone;
		}

		/// <summary>
		/// The fields Unity would serialize: for scripts and their [Serializable] classes the public or
		/// [SerializeField] ones, for the engine's own types all of them; never static, const, readonly or
		/// [NonSerialized]; only of types Unity serializes.
		/// </summary>
		static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] found;
			if (s_Fields.TryGetValue(type, out found)) return found;
			List<FieldInfo> list = new List<FieldInfo>();
			bool engine = type.Assembly == typeof(Object).Assembly;
			for (Type t = type; t != null && !IsBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(k_Fields))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (!IsSerializable(f.FieldType, 0)) continue;
					list.Add(f);
				}
			}
			found = list.ToArray();
			s_Fields[type] = found;
			return found;
		}

		static bool IsBase(Type t)
		{
			return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object)
				|| t == typeof(object) || t == typeof(ValueType);
		}

		static bool IsSerializable(Type type, int depth)
		{
			if (depth > 1) return false;
			if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(type)) return true;
			if (type.IsArray) return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType(), depth + 1);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(type.GetGenericArguments()[0], depth + 1);
			if (type.IsGenericType || type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type)) return false;
			if (type.Assembly == typeof(Object).Assembly) return type.IsValueType || type.IsPublic || IsMarkedSerializable(type);
			return IsMarkedSerializable(type);
		}

		static bool IsMarkedSerializable(Type type)
		{
			return type.IsDefined(typeof(SerializableAttribute), false);
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType()))
			{
				f.SetValue(to, CloneValue(f.GetValue(from), map, depth));
			}
		}

		static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null) return null;
			Object obj = value as Object;
			if (obj != null)
			{
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string) return value;
			if (type.IsValueType && type.Assembly == typeof(Object).Assembly) return value;
			if (type.IsArray)
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++) copy.SetValue(CloneValue(source.GetValue(i), map, depth), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) copy.Add(CloneValue(item, map, depth));
				return copy;
			}
			if (depth >= k_MaxDepth) return null;
			// A serializable class or struct: a new one with its serialized fields copied.
			object clone = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
				? (type.IsValueType ? value : RuntimeHelpers.GetUninitializedObject(type))
				: Activator.CreateInstance(type, true);
			CopyFields(value, clone, map, depth + 1);
			return clone;
		}
	}
}
