using System.Collections.Generic;
using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// The analytics system made at start-up when the configuration enables it; the game sends
	/// its events to the analytics SDK's shared instance (GameAnalytics).
	/// </summary>
	public class AnalyticsManager : MonoBehaviour, IConfigurable
	{
		private static AnalyticsManager m_instance = null;

		public static AnalyticsManager Instance
		{
			get { return m_instance; }
		}

		public void Configure(IDictionary<string, object> dictionary)
		{
			AutoConfigurable.AutoConfigureObject(this, dictionary);
		}

		public void Reconfigure(IDictionary<string, object> dictionary)
		{
			Configure(dictionary);
		}

		public void Initialize()
		{
			m_instance = this;
			DontDestroyOnLoad(gameObject);
			Logger.LogInfo(this, "Analytics initialized, player " + EnvironmentManager.UDID, Logger.TagFlags.INIT);
		}
	}
}
