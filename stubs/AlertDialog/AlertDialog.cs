// Stand-in for the device's alert dialog Java plug-in (com.cytera.alertdialog.AlertDialog): it shows the dialogs it
// is asked for one at a time, in order, and sends the player's answer (host/'s `alert ok|cancel`) back to the
// named GameObject's method as a UnitySendMessage, "OK" or "CANCEL".
using System.Collections.Generic;
using UnityEngine;

namespace AlertDialog
{
	[AndroidJavaStandIn("com.cytera.alertdialog.AlertDialog")]
	public class AlertDialog
	{
		class Dialog
		{
			public string GameObjectName;
			public string MethodName;
			public string Message;
		}

		static readonly List<Dialog> s_Dialogs = new List<Dialog>();

		/// <summary>The text of the dialog now shown, or null.</summary>
		public static string Pending
		{
			get { return s_Dialogs.Count > 0 ? s_Dialogs[0].Message : null; }
		}

		/// <summary>Shows the dialog (after any already shown); an empty cancelText shows only OK.</summary>
		public static void ShowAlert(string gameObjectName, string methodName, string message, string okText, string cancelText)
		{
			Debug.Log("Alert: " + message + " [" + okText + (string.IsNullOrEmpty(cancelText) ? "" : " / " + cancelText) + "]");
			Dialog dialog = new Dialog();
			dialog.GameObjectName = gameObjectName;
			dialog.MethodName = methodName;
			dialog.Message = message;
			s_Dialogs.Add(dialog);
		}

		/// <summary>The player answers the dialog now shown.</summary>
		public static void Answer(bool ok)
		{
			Dialog dialog = s_Dialogs[0];
			s_Dialogs.RemoveAt(0);
			Debug.Log("Alert answered: " + (ok ? "ok" : "cancel"));
			MainThreadQueue.UnitySendMessage(dialog.GameObjectName, dialog.MethodName, ok ? "OK" : "CANCEL");
		}

		/// <summary>A new launch of the app shows no dialog.</summary>
		public static void Clear()
		{
			s_Dialogs.Clear();
		}
	}
}
