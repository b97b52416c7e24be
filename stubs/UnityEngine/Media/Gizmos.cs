// Stand-in for UnityEngine.Gizmos: editor-only drawing, which has nowhere to go here.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}
}
