// Stand-in for the Fabric audio middleware's EventManager: no sound, it keeps which events play, the switches, pitches, volumes, parameters and mixer presets set, and logs each call.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Fabric
{
	public enum EventAction
	{
		PlaySound,
		StopSound,
		PauseSound,
		UnpauseSound,
		SetVolume,
		SetPitch,
		SetSwitch,
		AddPreset,
		RemovePreset
	}

	/// <summary>
	/// The component the scene holds. An event plays from the moment it is posted (or PlaySound) until StopSound;
	/// a paused event still counts as active. Events are kept by name: the GameObject a call names is logged.
	/// </summary>
	public class EventManager : MonoBehaviour
	{
		static EventManager s_Instance;

		readonly Dictionary<string, bool> m_Active = new Dictionary<string, bool>();	// event name -> paused
		readonly Dictionary<string, string> m_Switches = new Dictionary<string, string>();
		readonly Dictionary<string, float> m_Pitches = new Dictionary<string, float>();
		readonly Dictionary<string, float> m_Volumes = new Dictionary<string, float>();
		readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();
		readonly List<string> m_Presets = new List<string>();

		public static EventManager Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = Object.FindObjectOfType(typeof(EventManager)) as EventManager;
				}
				return s_Instance;
			}
		}

		void Awake()
		{
			s_Instance = this;
		}

		void OnDestroy()
		{
			if (s_Instance == this)
			{
				s_Instance = null;
			}
		}

		public void PostEvent(string eventName)
		{
			Post(eventName, EventAction.PlaySound, null, null);
		}

		public void PostEvent(string eventName, GameObject parentGameObject)
		{
			Post(eventName, EventAction.PlaySound, null, parentGameObject);
		}

		public void PostEvent(string eventName, EventAction eventAction)
		{
			Post(eventName, eventAction, null, null);
		}

		public void PostEvent(string eventName, EventAction eventAction, GameObject parentGameObject)
		{
			Post(eventName, eventAction, null, parentGameObject);
		}

		public void PostEvent(string eventName, EventAction eventAction, object parameter)
		{
			Post(eventName, eventAction, parameter, null);
		}

		public void PostEvent(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject)
		{
			Post(eventName, eventAction, parameter, parentGameObject);
		}

		public bool IsEventActive(string eventName, GameObject parentGameObject)
		{
			return m_Active.ContainsKey(eventName);
		}

		public void SetParameter(string eventName, string parameterName, float value, GameObject parentGameObject)
		{
			m_Parameters[eventName + "/" + parameterName] = value;
			Debug.Log("Fabric: SetParameter " + eventName + " " + parameterName + "=" + value.ToString(CultureInfo.InvariantCulture) + On(parentGameObject));
		}

		// What the stand-in keeps, for tests and the log.

		public bool IsEventPaused(string eventName)
		{
			bool paused;
			return m_Active.TryGetValue(eventName, out paused) && paused;
		}

		public string GetSwitch(string eventName)
		{
			string value;
			return m_Switches.TryGetValue(eventName, out value) ? value : null;
		}

		public float GetPitch(string eventName)
		{
			float value;
			return m_Pitches.TryGetValue(eventName, out value) ? value : 1.0f;
		}

		public float GetVolume(string eventName)
		{
			float value;
			return m_Volumes.TryGetValue(eventName, out value) ? value : 1.0f;
		}

		public float GetParameter(string eventName, string parameterName)
		{
			float value;
			return m_Parameters.TryGetValue(eventName + "/" + parameterName, out value) ? value : 0.0f;
		}

		public bool IsPresetActive(string presetName)
		{
			return m_Presets.Contains(presetName);
		}

		void Post(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject)
		{
			switch (eventAction)
			{
			case EventAction.PlaySound:
				m_Active[eventName] = false;
				break;
			case EventAction.StopSound:
				m_Active.Remove(eventName);
				break;
			case EventAction.PauseSound:
				if (m_Active.ContainsKey(eventName))
				{
					m_Active[eventName] = true;
				}
				break;
			case EventAction.UnpauseSound:
				if (m_Active.ContainsKey(eventName))
				{
					m_Active[eventName] = false;
				}
				break;
			case EventAction.SetVolume:
				m_Volumes[eventName] = System.Convert.ToSingle(parameter, CultureInfo.InvariantCulture);
				break;
			case EventAction.SetPitch:
				m_Pitches[eventName] = System.Convert.ToSingle(parameter, CultureInfo.InvariantCulture);
				break;
			case EventAction.SetSwitch:
				m_Switches[eventName] = (string)parameter;
				break;
			case EventAction.AddPreset:
				if (!m_Presets.Contains((string)parameter))
				{
					m_Presets.Add((string)parameter);
				}
				break;
			case EventAction.RemovePreset:
				m_Presets.Remove((string)parameter);
				break;
			}
			string shown = parameter == null ? "" : " " + System.Convert.ToString(parameter, CultureInfo.InvariantCulture);
			if (eventAction == EventAction.PlaySound && m_Switches.ContainsKey(eventName))
			{
				shown += " (switch " + m_Switches[eventName] + ")";
			}
			Debug.Log("Fabric: " + eventAction + " " + eventName + shown + On(parentGameObject));
		}

		static string On(GameObject parentGameObject)
		{
			return parentGameObject == null ? "" : " on " + parentGameObject.name;
		}
	}
}
