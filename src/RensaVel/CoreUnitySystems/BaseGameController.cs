using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RensaVel.CoreUnitySystems.FSM;
using RensaVel.CoreUnitySystems.Utility;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// Starts the game: in Awake it reads the configuration and sets up the EnvironmentManager;
	/// in Start it runs the init actions the configuration names (mInitActions, in order) and,
	/// once all have completed, begins the screens' state machine. It also lends itself to
	/// framework code that needs a MonoBehaviour to run coroutines on.
	/// </summary>
	public class BaseGameController : MonoBehaviour, IConfigurable
	{
		/// <summary>
		/// The configuration file in Resources.
		/// </summary>
		public string ConfigurationFile = Configurator.DefaultConfigurationFile;

		/// <summary>
		/// The state machine to begin when start-up is complete.
		/// </summary>
		public StateMachine StateMachineRef = null;

		/// <summary>
		/// Names of the init action types to run, from the configuration.
		/// </summary>
		public ArrayList mInitActions = null;

		private static BaseGameController m_instance = null;

		private Configurator mConfigurator = null;
		private InitManager mInitManager = null;

		public static BaseGameController Instance
		{
			get { return m_instance; }
		}

		public Configurator Configurator
		{
			get { return mConfigurator; }
		}

		public InitManager InitManager
		{
			get { return mInitManager; }
		}

		protected virtual void Awake()
		{
			m_instance = this;

			mConfigurator = new Configurator(ConfigurationFile);

			EnvironmentManager environment = gameObject.AddComponent<EnvironmentManager>();
			IDictionary<string, object> environmentDescription = mConfigurator.GetDictionaryForSystem(typeof(EnvironmentManager));
			if (environmentDescription != null)
			{
				environment.Configure(environmentDescription);
			}
			else
			{
				Logger.LogFatal(this, "No configuration for EnvironmentManager", Logger.TagFlags.INIT);
			}

			IDictionary<string, object> description = mConfigurator.GetDictionaryForSystem(typeof(BaseGameController));
			if (description != null)
			{
				Configure(description);
			}
			else
			{
				Logger.LogFatal(this, "No configuration for BaseGameController", Logger.TagFlags.INIT);
			}

			mInitManager = new InitManager(mConfigurator, this);
			if (mInitActions != null)
			{
				foreach (object actionName in mInitActions)
				{
					Type actionType = ReflectionHelper.GetTypeInAllAssemblies(actionName as string);
					InitAction action = actionType != null ? Activator.CreateInstance(actionType) as InitAction : null;
					if (action != null)
					{
						mInitManager.AddInitAction(action);
					}
					else
					{
						Logger.LogFatal(this, "Init action " + actionName + " not found", Logger.TagFlags.INIT);
					}
				}
			}
		}

		protected virtual void Start()
		{
			StartCoroutine(StartUp());
		}

		private IEnumerator StartUp()
		{
			yield return StartCoroutine(mInitManager.PerformActions());

			if (StateMachineRef != null)
			{
				StateMachineRef.Begin();
			}
			else
			{
				Logger.LogWarning(this, "Start-up complete, no state machine to begin", Logger.TagFlags.INIT);
			}
		}

		protected virtual void OnDestroy()
		{
			if (m_instance == this)
			{
				m_instance = null;
			}
		}

		public void Configure(IDictionary<string, object> dictionary)
		{
			AutoConfigurable.AutoConfigureObject(this, dictionary);
		}

		public void Reconfigure(IDictionary<string, object> dictionary)
		{
			Configure(dictionary);
		}
	}
}
