// Stand-in for UnityEngine.Screen: the size EngineHost sets (portrait phone by default).
namespace UnityEngine
{
	public static class Screen
	{
		public static int width
		{
			get { return EngineHost.ScreenWidth; }
		}

		public static int height
		{
			get { return EngineHost.ScreenHeight; }
		}

		/// <summary>Dots per inch of the stand-in phone screen.</summary>
		public static float dpi
		{
			get { return 320f; }
		}
	}
}
