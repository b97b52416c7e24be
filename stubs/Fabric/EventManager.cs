// Stand-in for the Fabric audio middleware's EventManager: no sound, it keeps which events play and the switches set, and logs each call.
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

		readonly HashSet<string> m_Active = new HashSet<string>();
		readonly Dictionary<string, string> m_Switches = new Dictionary<string, string>();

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
			return m_Active.Contains(eventName);
		}

		public void SetParameter(string eventName, string parameterName, float value, GameObject parentGameObject)
		{
			Debug.Log("Fabric: SetParameter " + eventName + " " + parameterName + "=" + value.ToString(CultureInfo.InvariantCulture) + On(parentGameObject));
		}

		void Post(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject)
		{
			switch (eventAction)
			{
			case EventAction.PlaySound:
				m_Active.Add(eventName);
				break;
			case EventAction.StopSound:
				m_Active.Remove(eventName);
				break;
			case EventAction.SetSwitch:
				m_Switches[eventName] = (string)parameter;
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
