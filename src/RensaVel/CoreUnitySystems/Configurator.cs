using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using RensaVel.CoreUnitySystems.Utility;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// The game's configuration: a JSON file in Resources listing its systems,
	/// { "systems": [ { "system": "Full.Type.Name", "enabled": true, "values": { ... } }, ... ] },
	/// plus the add-on systems the AddOnManager's discoverer finds.
	/// </summary>
	public class Configurator
	{
		/// <summary>
		/// One system of the configuration: its type, whether it is enabled and its description
		/// (the whole entry, whose "values" hold its settings).
		/// </summary>
		public class ConfigurableSystem
		{
			private Type mSystemType;
			private bool mEnabled;
			private IDictionary<string, object> mDescription;

			public ConfigurableSystem(Type systemType, bool enabled, IDictionary<string, object> description)
			{
				mSystemType = systemType;
				mEnabled = enabled;
				mDescription = description;
			}

			public Type SystemType
			{
				get { return mSystemType; }
			}

			public bool Enabled
			{
				get { return mEnabled; }
			}

			public IDictionary<string, object> Description
			{
				get { return mDescription; }
			}
		}

		public const string DefaultConfigurationFile = "ApplicationConfig.txt";

		private List<ConfigurableSystem> mSystems;

		public Configurator(string configurationFile)
		{
			mSystems = DiscoverConfigurableSystem(configurationFile);

			List<ConfigurableSystem> addOns = AddOnManager.ConfigurableAddOnDiscoverer(this);
			foreach (ConfigurableSystem addOn in addOns)
			{
				if (FindSystem(addOn.SystemType) == null)
				{
					mSystems.Add(addOn);
				}
			}
			Logger.LogInfo(this, "Configuration " + configurationFile + " has " + mSystems.Count + " systems", Logger.TagFlags.CORE | Logger.TagFlags.INIT);
		}

		/// <summary>
		/// True when the system has an entry marked "enabled": true; a missing entry counts as
		/// disabled.
		/// </summary>
		public bool IsSystemEnabled(Type systemType)
		{
			ConfigurableSystem system = FindSystem(systemType);
			return system != null && system.Enabled;
		}

		/// <summary>
		/// The system's entry (with its "values"), or null when the configuration has none.
		/// </summary>
		public IDictionary<string, object> GetDictionaryForSystem(Type systemType)
		{
			ConfigurableSystem system = FindSystem(systemType);
			return system != null ? system.Description : null;
		}

		/// <summary>
		/// Reads the systems of the configuration file with this name (e.g. ApplicationConfig.txt,
		/// loaded from Resources without its extension). A missing file gives an empty list;
		/// entries whose type is not found are logged and left out.
		/// </summary>
		public List<ConfigurableSystem> DiscoverConfigurableSystem(string fileSuffix)
		{
			List<ConfigurableSystem> systems = new List<ConfigurableSystem>();

			TextAsset asset = Resources.Load(Path.ChangeExtension(fileSuffix, null)) as TextAsset;
			if (asset == null)
			{
				Logger.LogDebug(this, "No configuration file " + fileSuffix, Logger.TagFlags.CORE | Logger.TagFlags.INIT);
				return systems;
			}

			IDictionary<string, object> root = Json.parse(asset.text).AsDic();
			ArrayList entries = root["systems"] as ArrayList;
			foreach (object entryObject in entries)
			{
				IDictionary<string, object> entry = entryObject.AsDic();
				string typeName = entry["system"] as string;
				Type systemType = ReflectionHelper.GetTypeInAllAssemblies(typeName);
				if (systemType == null)
				{
					Logger.LogWarning(this, "Configured system " + typeName + " not found", Logger.TagFlags.CORE | Logger.TagFlags.INIT);
					continue;
				}

				object enabled;
				entry.TryGetValue("enabled", out enabled);
				systems.Add(new ConfigurableSystem(systemType, enabled is bool && (bool)enabled, entry));
			}
			return systems;
		}

		private ConfigurableSystem FindSystem(Type systemType)
		{
			if (mSystems == null)
			{
				return null;
			}
			return mSystems.Find(delegate(ConfigurableSystem system) { return system.SystemType == systemType; });
		}
	}
}
