// Stand-in for the analytics SDK (Cytera.ELVOFENAnalytics): keeps every event in order and writes it to the log.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Cytera.ELVOFENAnalytics
{
	public class ELVOFENAnalytics
	{
		public class AnalyticsEvent
		{
			/// <summary>"LogGameAction" or "LogAnalyticsEventWithContext".</summary>
			public string Method;
			/// <summary>The context given with the event; null for a game action.</summary>
			public string Context;
			public Dictionary<string, object> Data;
		}

		/// <summary>Every event logged, in order.</summary>
		public static readonly List<AnalyticsEvent> Events = new List<AnalyticsEvent>();

		static readonly ELVOFENAnalytics s_SharedAnalytics = new ELVOFENAnalytics();

		public static ELVOFENAnalytics SharedAnalytics { get { return s_SharedAnalytics; } }

		public void LogGameAction(Dictionary<string, object> data)
		{
			Keep("LogGameAction", null, data);
		}

		public void LogAnalyticsEventWithContext(string context, Dictionary<string, object> data)
		{
			Keep("LogAnalyticsEventWithContext", context, data);
		}

		static void Keep(string method, string context, Dictionary<string, object> data)
		{
			AnalyticsEvent e = new AnalyticsEvent();
			e.Method = method;
			e.Context = context;
			e.Data = new Dictionary<string, object>(data);
			Events.Add(e);
			StringBuilder line = new StringBuilder("ELVOFENAnalytics: ").Append(method);
			if (context != null)
			{
				line.Append(" [").Append(context).Append(']');
			}
			foreach (KeyValuePair<string, object> entry in e.Data)
			{
				line.Append(' ').Append(entry.Key).Append('=').Append(System.Convert.ToString(entry.Value, CultureInfo.InvariantCulture));
			}
			Debug.Log(line.ToString());
		}
	}
}
