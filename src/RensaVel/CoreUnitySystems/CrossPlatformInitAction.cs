using System;
using System.Collections.Generic;
using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// An init action that creates the implementation of a system for the platform it runs on:
	/// the type added for Application.platform and the build's store tag ("Google", "Amazon"),
	/// else the one added for the platform alone, else the default type.
	/// </summary>
	public abstract class CrossPlatformInitAction : InitAction
	{
		private class PlatformType
		{
			public RuntimePlatform Platform;
			public string Tag;
			public Type SystemType;
		}

		private Type mDefaultType;
		private bool mCreateGameObject;
		private bool mIgnorePlatformTags;
		private List<PlatformType> mTypes = new List<PlatformType>();
		private object mInstance = null;

		/// <summary>
		/// createGameObject: the type is a component, made on a new GameObject named after it;
		/// otherwise a plain object. ignorePlatformTags: entries with a store tag are not used.
		/// </summary>
		protected CrossPlatformInitAction(Type defaultType, bool createGameObject, bool ignorePlatformTags)
		{
			mDefaultType = defaultType;
			mCreateGameObject = createGameObject;
			mIgnorePlatformTags = ignorePlatformTags;
		}

		public void AddType(RuntimePlatform platform, Type type)
		{
			AddType(platform, null, type);
		}

		public void AddType(RuntimePlatform platform, string tag, Type type)
		{
			PlatformType entry = new PlatformType();
			entry.Platform = platform;
			entry.Tag = tag;
			entry.SystemType = type;
			mTypes.Add(entry);
		}

		/// <summary>
		/// The object CreateInstance made, or null before.
		/// </summary>
		public object Instance
		{
			get { return mInstance; }
		}

		/// <summary>
		/// Creates the implementation for this platform and, when it is IConfigurable, configures
		/// it from its own type's configuration or else the default type's.
		/// </summary>
		public void CreateInstance()
		{
			Type type = ChooseType();

			if (mCreateGameObject)
			{
				GameObject systemObject = new GameObject(type.Name);
				mInstance = systemObject.AddComponent(type);
			}
			else
			{
				mInstance = Activator.CreateInstance(type);
			}
			Logger.LogInfo(this, "Created " + type.Name + " for " + Application.platform + " " + EnvironmentManager.Store, Logger.TagFlags.INIT);

			IConfigurable configurable = mInstance as IConfigurable;
			if (configurable != null)
			{
				IDictionary<string, object> description = Configurator.GetDictionaryForSystem(type);
				if (description == null)
				{
					description = Configurator.GetDictionaryForSystem(mDefaultType);
				}
				if (description != null)
				{
					configurable.Configure(description);
				}
				else
				{
					Logger.LogWarning(this, "No configuration for " + type.Name, Logger.TagFlags.INIT);
				}
			}
		}

		private Type ChooseType()
		{
			RuntimePlatform platform = Application.platform;
			string store = EnvironmentManager.Store;

			if (!mIgnorePlatformTags)
			{
				foreach (PlatformType entry in mTypes)
				{
					if (entry.Platform == platform && entry.Tag != null && entry.Tag == store)
					{
						return entry.SystemType;
					}
				}
			}
			foreach (PlatformType entry in mTypes)
			{
				if (entry.Platform == platform && entry.Tag == null)
				{
					return entry.SystemType;
				}
			}
			return mDefaultType;
		}
	}
}
