using System;
using System.Collections.Generic;
using System.Reflection;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// A configurable whose settings are its fields: Configure sets each field named in the
	/// system's "values" from the configuration.
	/// </summary>
	public class AutoConfigurable : IConfigurable
	{
		public virtual void Configure(IDictionary<string, object> dictionary)
		{
			AutoConfigureObject(this, dictionary);
		}

		public virtual void Reconfigure(IDictionary<string, object> dictionary)
		{
			Configure(dictionary);
		}

		/// <summary>
		/// Sets the fields of target (public or private, its own or inherited) named by the keys
		/// of dictionary["values"] to their values, converting numbers to the field's type. Keys
		/// without a field, and values that do not fit the field, are logged and left out.
		/// </summary>
		public static void AutoConfigureObject(object target, IDictionary<string, object> dictionary)
		{
			if (target == null || dictionary == null)
			{
				Logger.LogFatal(target, "AutoConfigureObject needs an object and its configuration", Logger.TagFlags.CORE | Logger.TagFlags.INIT);
				return;
			}

			object valuesObject;
			if (!dictionary.TryGetValue("values", out valuesObject) || valuesObject == null)
			{
				Logger.LogWarning(target, "Configuration has no values", Logger.TagFlags.CORE | Logger.TagFlags.INIT);
				return;
			}
			IDictionary<string, object> values = valuesObject.AsDic();
			if (values == null)
			{
				return;
			}

			foreach (KeyValuePair<string, object> entry in values)
			{
				FieldInfo field = FindField(target.GetType(), entry.Key);
				if (field == null)
				{
					Logger.LogWarning(target, "No field " + entry.Key + " to configure", Logger.TagFlags.CORE | Logger.TagFlags.INIT);
					continue;
				}

				object value;
				if (!TryConvert(entry.Value, field.FieldType, out value))
				{
					Logger.LogFatal(target, "Configuration value of " + entry.Key + " does not fit a " + field.FieldType.Name, Logger.TagFlags.CORE | Logger.TagFlags.INIT);
					continue;
				}
				field.SetValue(target, value);
			}
		}

		private static FieldInfo FindField(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo field = t.GetField(name, flags);
				if (field != null)
				{
					return field;
				}
			}
			return null;
		}

		private static bool TryConvert(object value, Type fieldType, out object result)
		{
			result = null;
			if (value == null)
			{
				return !fieldType.IsValueType;
			}
			if (fieldType.IsInstanceOfType(value))
			{
				result = value;
				return true;
			}
			bool wholeNumber = value is int || value is long;
			bool fitsField = fieldType == typeof(float) || fieldType == typeof(double)
				|| (wholeNumber && (fieldType == typeof(int) || fieldType == typeof(long)));
			if ((wholeNumber || value is double || value is float) && fitsField)
			{
				try
				{
					result = Convert.ChangeType(value, fieldType, System.Globalization.CultureInfo.InvariantCulture);
					return true;
				}
				catch (OverflowException)
				{
					return false;
				}
			}
			return false;
		}
	}
}
