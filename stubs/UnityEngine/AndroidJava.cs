// Stand-in for Unity's Android bridge (AndroidJavaClass/AndroidJavaObject): a Java class name is
// dispatched to the C# class in stubs/ that carries [AndroidJavaStandIn("<java class>")]; static calls
// go to its public static methods, object calls to the instance's public methods.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AndroidJavaStandInAttribute : Attribute
	{
		public string JavaClassName { get; private set; }
		public AndroidJavaStandInAttribute(string javaClassName) { JavaClassName = javaClassName; }
	}

	public class AndroidJavaObject : IDisposable
	{
		protected object m_Target;
		protected Type m_Type;

		protected AndroidJavaObject() { }

		internal static AndroidJavaObject Wrap(object target)
		{
			if (target == null) return null;
			AndroidJavaObject o = new AndroidJavaObject();
			o.m_Target = target;
			o.m_Type = target.GetType();
			return o;
		}

		internal static Type FindStandIn(string className)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (Type t in types)
				{
					AndroidJavaStandInAttribute attr = t.GetCustomAttribute<AndroidJavaStandInAttribute>();
					if (attr != null && attr.JavaClassName == className) return t;
				}
			}
			// Unity throws an AndroidJavaException here; this stub throws a plain Exception.
			throw new Exception("java.lang.ClassNotFoundException: " + className);
		}

		protected static object Invoke(Type type, object target, string methodName, object[] args)
		{
			args = args ?? new object[0];
			BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			// Only the name and argument count pick the method, so the first overload with that
			// count wins; Unity picks the Java method by a signature built from the argument
			// types.
			MethodInfo method = type.GetMethods(flags).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
			if (method == null)
				throw new Exception("java.lang.NoSuchMethodError: " + type.Name + "." + methodName);
			ParameterInfo[] ps = method.GetParameters();
			object[] converted = new object[args.Length];
			for (int i = 0; i < args.Length; i++)
				converted[i] = args[i] == null || ps[i].ParameterType.IsInstanceOfType(args[i]) ? args[i] : System.Convert.ChangeType(args[i], ps[i].ParameterType);
			return method.Invoke(target, converted);
		}

		protected static T ConvertResult<T>(object result)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)Wrap(result);
			if (result == null) return default(T);
			return (T)System.Convert.ChangeType(result, typeof(T));
		}

		public void Call(string methodName, params object[] args) { Invoke(m_Type, m_Target, methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return ConvertResult<T>(Invoke(m_Type, m_Target, methodName, args)); }
		public void CallStatic(string methodName, params object[] args) { Invoke(m_Type, null, methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return ConvertResult<T>(Invoke(m_Type, null, methodName, args)); }
		/// <summary>
		/// Does nothing; Unity's Dispose releases the Java reference the object holds.
		/// </summary>
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
			m_Type = FindStandIn(className);
		}
	}
}
