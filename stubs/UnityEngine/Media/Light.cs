// Stand-in for UnityEngine.Light: its settings as data (nothing is lit).
namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
	}
}
