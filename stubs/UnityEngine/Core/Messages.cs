// Stand-in for the engine's message calls: SendMessage, lifecycle methods, Invoke and StartCoroutine by
// name, all found by reflection (private and inherited methods too), cached per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags k_Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<(Type, string), MethodInfo[]> s_Methods = new Dictionary<(Type, string), MethodInfo[]>();

		/// <summary>The methods of that name with no or one parameter, most derived first.</summary>
		static MethodInfo[] Methods(Type type, string name)
		{
			MethodInfo[] found;
			if (s_Methods.TryGetValue((type, name), out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(k_Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1) continue;
					// An override is found once, where it is declared last.
					if (list.Exists(o => o.GetBaseDefinition() == m.GetBaseDefinition())) continue;
					list.Add(m);
				}
			}
			found = list.ToArray();
			s_Methods[(type, name)] = found;
			return found;
		}

		/// <summary>The method to call with that value, and its arguments; null when none fits.</summary>
		static MethodInfo Pick(Type type, string name, object value, out object[] args, out bool exists)
		{
			MethodInfo[] methods = Methods(type, name);
			exists = methods.Length > 0;
			args = null;
			if (value != null)
			{
				foreach (MethodInfo m in methods)
				{
					ParameterInfo[] p = m.GetParameters();
					if (p.Length == 1 && p[0].ParameterType.IsInstanceOfType(value))
					{
						args = new object[] { value };
						return m;
					}
				}
				// A number for a parameter of another number type (StartCoroutine("BlurSequence", 1) to a float).
				foreach (MethodInfo m in methods)
				{
					ParameterInfo[] p = m.GetParameters();
					if (p.Length == 1 && IsNumber(p[0].ParameterType) && IsNumber(value.GetType()))
					{
						args = new object[] { Convert.ChangeType(value, p[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) };
						return m;
					}
				}
			}
			foreach (MethodInfo m in methods)
			{
				if (m.GetParameters().Length == 0)
				{
					args = new object[0];
					return m;
				}
			}
			if (value == null)
			{
				foreach (MethodInfo m in methods)
				{
					Type p = m.GetParameters()[0].ParameterType;
					if (!p.IsValueType)
					{
						args = new object[] { null };
						return m;
					}
				}
			}
			return null;
		}

		static bool IsNumber(Type t)
		{
			return t.IsPrimitive && t != typeof(bool) && t != typeof(char) && t != typeof(IntPtr) && t != typeof(UIntPtr);
		}

		/// <summary>Calls the method on the behaviour; exceptions are logged. Returns the result.</summary>
		internal static object Invoke(MonoBehaviour target, MethodInfo method, object[] args)
		{
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		/// <summary>Calls the method on one behaviour if it has it; true when it had a method of that name.</summary>
		internal static bool Call(MonoBehaviour target, string methodName, object value, out object result)
		{
			object[] args;
			bool exists;
			result = null;
			MethodInfo m = Pick(target.GetType(), methodName, value, out args, out exists);
			if (m == null)
			{
				if (exists) Debug.LogError("Failed to call function " + methodName + " of class " + target.GetType().Name + ": no overload takes " + (value == null ? "null" : value.GetType().Name));
				return exists;
			}
			result = Invoke(target, m, args);
			return true;
		}

		/// <summary>SendMessage on one GameObject: every behaviour that has the method, none if the object is inactive.</summary>
		internal static bool Send(GameObject go, string methodName, object value)
		{
			if (go == null || !go.activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed) continue;
				object result;
				if (Call(mb, methodName, value, out result)) received = true;
			}
			return received;
		}

		internal static void CheckReceiver(bool received, string methodName, SendMessageOptions options)
		{
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		/// <summary>StartCoroutine(name[, value]): calls the method and returns the IEnumerator it made.</summary>
		internal static IEnumerator CallForCoroutine(MonoBehaviour target, string methodName, object value)
		{
			if (!Coroutines.CanStart(target)) return null;
			object result;
			if (!Call(target, methodName, value, out result))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return result as IEnumerator;
		}

		// ---- lifecycle ----

		internal enum Event
		{
			Awake,
			OnEnable,
			Start,
			Update,
			LateUpdate,
			FixedUpdate,
			OnDisable,
			OnDestroy,
			OnGUI,
			Count
		}

		static readonly Dictionary<Type, MethodInfo[]> s_Lifecycle = new Dictionary<Type, MethodInfo[]>();

		/// <summary>The method of that name without parameters, or null.</summary>
		static MethodInfo WithoutParameters(Type type, string name)
		{
			foreach (MethodInfo m in Methods(type, name))
			{
				if (m.GetParameters().Length == 0) return m;
			}
			return null;
		}

		static MethodInfo[] Lifecycle(Type type)
		{
			MethodInfo[] found;
			if (s_Lifecycle.TryGetValue(type, out found)) return found;
			found = new MethodInfo[(int)Event.Count];
			for (int i = 0; i < found.Length; i++) found[i] = WithoutParameters(type, ((Event)i).ToString());
			s_Lifecycle[type] = found;
			return found;
		}

		/// <summary>Runs a lifecycle method if the behaviour has it; Start may be a coroutine.</summary>
		internal static void Run(MonoBehaviour target, Event e)
		{
			MethodInfo m = Lifecycle(target.GetType())[(int)e];
			if (m == null) return;
			object result = Invoke(target, m, null);
			IEnumerator routine = result as IEnumerator;
			if (routine != null && e == Event.Start) Coroutines.Start(target, routine, null);
		}

		/// <summary>Invoke(name, time): a method without parameters.</summary>
		internal static void CallByName(MonoBehaviour target, string methodName)
		{
			MethodInfo m = WithoutParameters(target.GetType(), methodName);
			if (m != null)
			{
				Invoke(target, m, null);
				return;
			}
			Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + methodName + " couldn't be called.");
		}
	}
}
