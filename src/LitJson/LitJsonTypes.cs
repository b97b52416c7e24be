/*
 * Shared LitJson types: parse-state conditions, exporter and importer delegates, ignore flags and
 * reflection metadata for each member.
 */
using System;
using System.Reflection;

namespace LitJson
{
	internal enum Condition
	{
		InArray,
		InObject,
		NotAProperty,
		Property,
		Value
	}

	internal delegate void ExporterFunc(object obj, JsonWriter writer);
	public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

	internal delegate object ImporterFunc(object input);
	public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

	/// <summary>
	/// The flags combine, so Serializing | Deserializing (value 3) ignores the member both ways.
	/// Never is zero, with no bits set.
	/// </summary>
	[Flags]
	public enum JsonIgnoreWhen
	{
		Never = 0,
		Serializing = 1,
		Deserializing = 2
	}

	internal struct PropertyMetadata
	{
		public MemberInfo Info;
		public bool IsField;
		public Type Type;
		public JsonIgnoreWhen Ignore;
	}

	public delegate IJsonWrapper WrapperFactory();
}
