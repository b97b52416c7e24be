// Stand-in for the e-mail Java plug-in (com.cytera.emailmanager.EmailManager): keeps and logs each e-mail it is handed and answers OnEmailDone on the callback GameObject.
using System.Collections.Generic;
using UnityEngine;

namespace Email
{
	[AndroidJavaStandIn("com.cytera.emailmanager.EmailManager")]
	public class EmailManager
	{
		public class Message
		{
			public string To;
			public string Subject;
			public string Body;
		}

		/// <summary>Result code the caller reads as success (EmailManager.RESULT_SUCCESSFUL).</summary>
		public const string RESULT_SUCCESSFUL = "0";

		/// <summary>Every e-mail handed over, in order.</summary>
		public static readonly List<Message> Sent = new List<Message>();

		static EmailManager s_Instance;
		static string s_CallbackGameObjectName = string.Empty;

		public static EmailManager GetInstance()
		{
			if (s_Instance == null)
			{
				s_Instance = new EmailManager();
			}
			return s_Instance;
		}

		public static void SetCallbackGameObjectName(string callbackGameObjectName)
		{
			s_CallbackGameObjectName = callbackGameObjectName;
		}

		/// <summary>The e-mail is kept in Sent; the mail composer closes having sent it.</summary>
		public void SendEmail(string to, string subject, string body)
		{
			Message e = new Message();
			e.To = to;
			e.Subject = subject;
			e.Body = body;
			Sent.Add(e);
			Debug.Log("EmailManager plug-in: e-mail to " + to + ", subject " + subject + ", body " + body);
			MainThreadQueue.UnitySendMessage(s_CallbackGameObjectName, "OnEmailDone", RESULT_SUCCESSFUL);
		}
	}
}
