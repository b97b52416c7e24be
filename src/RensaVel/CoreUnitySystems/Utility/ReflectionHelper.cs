using System;
using System.Reflection;

namespace RensaVel.CoreUnitySystems.Utility
{
	public static class ReflectionHelper
	{
		/// <summary>
		/// Finds a type by its full name (or assembly-qualified name) in every loaded assembly;
		/// null when none has it.
		/// </summary>
		public static Type GetTypeInAllAssemblies(string typeName)
		{
			if (string.IsNullOrEmpty(typeName))
			{
				return null;
			}

			Type type = Type.GetType(typeName);
			if (type != null)
			{
				return type;
			}

			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = assembly.GetType(typeName);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}
	}
}
