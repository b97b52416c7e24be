namespace RensaVel.CoreUnitySystems.Utility.DesignPatterns
{
	/// <summary>
	/// The one shared instance of T, created on first use.
	/// </summary>
	public static class Singleton<T> where T : class, new()
	{
		private static T m_instance = null;
		private static object m_lock = new object();

		public static T Instance
		{
			get
			{
				lock (m_lock)
				{
					if (m_instance == null)
					{
						m_instance = new T();
					}
					return m_instance;
				}
			}
		}
	}
}
