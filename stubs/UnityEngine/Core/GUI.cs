// Stand-in for UnityEngine.GUI (immediate-mode debug UI): nothing is drawn and OnGUI is never called,
// so no button is ever pressed.
namespace UnityEngine
{
	public static class GUI
	{
		public static Color color { get; set; } = Color.white;

		public static bool Button(Rect position, string text)
		{
			return false;
		}
	}
}
