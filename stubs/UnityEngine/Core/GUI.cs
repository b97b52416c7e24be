// Stand-in for UnityEngine.GUI (immediate-mode debug UI): nothing is drawn. OnGUI runs once a frame after
// LateUpdate; a Button is pressed in the frame in which a touch began inside its Rect (GUI's origin is top
// left, y down). The buttons of the last OnGUI pass are kept, so that the host can show them.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		internal static readonly List<KeyValuePair<string, Rect>> s_Buttons = new List<KeyValuePair<string, Rect>>();

		public static Color color { get; set; } = Color.white;

		public static bool Button(Rect position, string text)
		{
			s_Buttons.Add(new KeyValuePair<string, Rect>(text, position));
			foreach (Touch t in Input.touches)
			{
				if (t.phase == TouchPhase.Began && position.Contains(new Vector3(t.position.x, Screen.height - t.position.y, 0f))) return true;
			}
			return false;
		}
	}
}
