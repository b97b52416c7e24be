using UnityEngine;

/// <summary>
/// Holds the game's platform achievements and finds them by name.
/// </summary>
public class AchievementManager : MonoBehaviour
{
	public IncrementalAchievement[] IncrementalAchievements = new IncrementalAchievement[0];
	
	private static AchievementManager m_Instance = null;
	public static AchievementManager Instance { get { return m_Instance; } }
	
	void Awake()
	{
		m_Instance = this;
	}
	
	/// <summary>
	/// The achievement called name, or null when there is none.
	/// </summary>
	public IncrementalAchievement GetIncrementalAchievement( string name )
	{
		foreach( IncrementalAchievement a in IncrementalAchievements )
		{
			if( a.Name == name )
			{
				return a;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Sends every report made while signed out; called after signing in.
	/// </summary>
	public void ReportAllUnacknowledgedAchievements()
	{
		foreach( IncrementalAchievement a in IncrementalAchievements )
		{
			if( !a.IsAcknowledged )
			{
				a.Send();
			}
		}
	}
}
