// Stand-in for UnityEngine.SystemInfo: the stand-in phone; its unique id is kept in the data folder.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		/// <summary>Made once per data folder and kept in "&lt;persistentDataPath&gt;/device-id".</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "device-id");
				if (File.Exists(file)) return File.ReadAllText(file).Trim();
				string id = Guid.NewGuid().ToString("N");
				File.WriteAllText(file, id);
				return id;
			}
		}

		public static string deviceModel
		{
			get { return "Stand-in phone"; }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static string operatingSystem
		{
			get { return "Android (stand-in on " + RuntimeInformation.OSDescription + ")"; }
		}

		public static DeviceType deviceType
		{
			get { return DeviceType.Handheld; }
		}
	}
}
