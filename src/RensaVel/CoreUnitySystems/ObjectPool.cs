namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// A pool of plain objects. The game makes none; only IObjectPoolFullStrategy names the type.
	/// </summary>
	public class ObjectPool<T> where T : class, new()
	{
	}
}
