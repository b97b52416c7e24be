// Stand-in for the A/B testing Java plug-in (com.ct.abtestingunity.ABTestingUnity): logs what it is asked; at
// Initialize it takes the values the A/B service holds for this app from its data file (content -> key -> value),
// answers the named init callback, and then answers each Get*Result from them (the caller's default for a key it
// does not hold).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace ABTesting
{
	[AndroidJavaStandIn("com.ct.abtestingunity.ABTestingUnity")]
	public class ABTestingUnity
	{
		static ABTestingUnity s_Instance;
		static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

		/// <summary>The file of the service's values that Initialize reads.</summary>
		public static string DataFilePath = Path.Combine(System.AppContext.BaseDirectory, "ABTesting", "ABTestData.json");

		public static ABTestingUnity getInstance()
		{
			if (s_Instance == null)
			{
				s_Instance = new ABTestingUnity();
			}
			return s_Instance;
		}

		/// <summary>Answers the named method on the named GameObject: "0" when it has a user and an app id, else "1".</summary>
		public static void Initialize(string userId, string appId, string secret, string callbackGameObjectName, string callbackMethodName, int useIntegration, string app)
		{
			Record("Initialize user " + userId + " app id " + appId + " integration " + useIntegration + " app " + app);
			string result = string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(appId) ? "1" : "0";
			s_Values.Clear();
			if (result == "0")
			{
				using (JsonDocument data = JsonDocument.Parse(File.ReadAllText(DataFilePath)))
				{
					foreach (JsonProperty content in data.RootElement.EnumerateObject())
					{
						foreach (JsonProperty key in content.Value.EnumerateObject())
						{
							s_Values[content.Name + "/" + key.Name] = key.Value.ValueKind == JsonValueKind.Number ? (object)key.Value.GetDouble() : key.Value.GetString();
						}
					}
				}
			}
			MainThreadQueue.UnitySendMessage(callbackGameObjectName, callbackMethodName, result);
		}

		public void SetDebugLog(int on)
		{
			Record("SetDebugLog " + on);
		}

		public int GetIntResult(string content, string key, int defaultValue)
		{
			int result = Find(content, key, out object value) ? System.Convert.ToInt32(value, CultureInfo.InvariantCulture) : defaultValue;
			Record("GetIntResult " + content + " " + key + " " + defaultValue + " -> " + result);
			return result;
		}

		public float GetFloatResult(string content, string key, float defaultValue)
		{
			float result = Find(content, key, out object value) ? System.Convert.ToSingle(value, CultureInfo.InvariantCulture) : defaultValue;
			Record("GetFloatResult " + content + " " + key + " " + defaultValue.ToString(CultureInfo.InvariantCulture) + " -> " + result.ToString(CultureInfo.InvariantCulture));
			return result;
		}

		public string GetStringResult(string content, string key, string defaultValue)
		{
			string result = Find(content, key, out object value) ? System.Convert.ToString(value, CultureInfo.InvariantCulture) : defaultValue;
			Record("GetStringResult " + content + " " + key + " " + defaultValue + " -> " + result);
			return result;
		}

		public void FlushLog()
		{
			Record("FlushLog");
		}

		static bool Find(string content, string key, out object value)
		{
			return s_Values.TryGetValue(content + "/" + key, out value);
		}

		static void Record(string call)
		{
			Debug.Log("ABTestingUnity: " + call);
		}
	}
}
