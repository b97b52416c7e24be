// Stand-in for the share Java plug-in (com.cytera.sharehelper.ShareHelper): keeps and logs each share it is asked for.
using System.Collections.Generic;
using UnityEngine;

namespace Share
{
	[AndroidJavaStandIn("com.cytera.sharehelper.ShareHelper")]
	public class ShareHelper
	{
		public class Shared
		{
			public string AppName;
			public string Text;
			public string Url;
			public string CallToAction;
		}

		/// <summary>Every share asked for, in order.</summary>
		public static readonly List<Shared> Shares = new List<Shared>();

		static ShareHelper s_Instance;

		public static ShareHelper GetInstance()
		{
			if (s_Instance == null)
			{
				s_Instance = new ShareHelper();
			}
			return s_Instance;
		}

		public void Share(string appname, string text, string url, string call_to_action)
		{
			Shared s = new Shared();
			s.AppName = appname;
			s.Text = text;
			s.Url = url;
			s.CallToAction = call_to_action;
			Shares.Add(s);
			Debug.Log("ShareHelper plug-in: share from " + appname + ": " + text + " " + url + " [" + call_to_action + "]");
		}
	}
}
