using System;
using System.Collections.Generic;
using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// What the game knows of the device and the build: the store it was built for and its
	/// version (both from configuration), the device id, and the device's alert dialog.
	/// </summary>
	public class EnvironmentManager : MonoBehaviour, IConfigurable
	{
		public enum ALERT_OPTION
		{
			OK,
			CANCEL
		}

		public delegate void ShowAlertDelegate(ALERT_OPTION alertOption);

		public const string STORE_GOOGLE = "Google";
		public const string STORE_AMAZON = "Amazon";

		/// <summary>
		/// The store this build is for, "Google" or "Amazon".
		/// </summary>
		public string mStore = string.Empty;
		public string mBundleVersion = "0.0";

		/// <summary>
		/// Raised with true when headphones are plugged in and false when they are taken out.
		/// </summary>
		public static event Action<bool> HeadphonesConnectedEvent;

		private static EnvironmentManager m_instance = null;

		/// <summary>The answers awaited for the dialogs shown, in order.</summary>
		private Queue<ShowAlertDelegate> mAlertDelegates = new Queue<ShowAlertDelegate>();

		public static EnvironmentManager Instance
		{
			get { return m_instance; }
		}

		public static string Store
		{
			get { return m_instance != null ? m_instance.mStore : string.Empty; }
		}

		public static bool IsGoogle
		{
			get { return Store == STORE_GOOGLE; }
		}

		public static bool IsAmazon
		{
			get { return Store == STORE_AMAZON; }
		}

		public static string UDID
		{
			get { return SystemInfo.deviceUniqueIdentifier; }
		}

		public static Version BundleVersion
		{
			get { return new Version(m_instance != null ? m_instance.mBundleVersion : "0.0"); }
		}

		void Awake()
		{
			m_instance = this;
		}

		void OnDestroy()
		{
			if (m_instance == this)
			{
				m_instance = null;
			}
		}

		public void Configure(IDictionary<string, object> dictionary)
		{
			AutoConfigurable.AutoConfigureObject(this, dictionary);
			Logger.LogInfo(this, "Store = " + mStore + ", version = " + mBundleVersion + ", device = " + UDID, Logger.TagFlags.INIT);
		}

		public void Reconfigure(IDictionary<string, object> dictionary)
		{
			Configure(dictionary);
		}

		/// <summary>
		/// Shows the device's dialog with the message and its buttons (an empty cancelText shows
		/// only OK) through the native plug-in; the player's answer comes later, through
		/// OnAlertDismissed, to onDismissed. Dialogs are answered in the order they were shown.
		/// </summary>
		public void ShowAlert(ShowAlertDelegate onDismissed, string message, string okText, string cancelText)
		{
			mAlertDelegates.Enqueue(onDismissed);
			using (AndroidJavaClass alertDialog = new AndroidJavaClass("com.cytera.alertdialog.AlertDialog"))
			{
				alertDialog.CallStatic("ShowAlert", name, "OnAlertDismissed", message, okText, cancelText);
			}
		}

		/// <summary>
		/// The native side's message when the player answers the dialog: "OK" or "CANCEL".
		/// </summary>
		public void OnAlertDismissed(string option)
		{
			ShowAlertDelegate onDismissed = mAlertDelegates.Dequeue();
			if (onDismissed != null)
			{
				onDismissed(option == "OK" ? ALERT_OPTION.OK : ALERT_OPTION.CANCEL);
			}
		}

		/// <summary>
		/// The native side's message when headphones are plugged in ("1") or taken out ("0").
		/// </summary>
		public void OnHeadphonesConnected(string connected)
		{
			if (HeadphonesConnectedEvent != null)
			{
				HeadphonesConnectedEvent(connected == "1");
			}
		}
	}
}
