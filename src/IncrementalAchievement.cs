using UnityEngine;
using RensaVel.CoreUnitySystems;

/// <summary>
/// A stepped platform achievement, known to the game by Name (e.g. "LV_3") and to the platform by
/// AchievementId. What was last reported is kept in PlayerPrefs; a report made while signed out
/// stays unacknowledged until AchievementManager sends it after the next sign-in.
/// </summary>
[System.Serializable]
public class IncrementalAchievement
{
	public string Name = string.Empty;
	public string AchievementId = string.Empty;
	
	private string StepsKey { get { return "Achievement_" + Name + "_Steps"; } }
	private string UnlockedKey { get { return "Achievement_" + Name + "_Unlocked"; } }
	private string AcknowledgedKey { get { return "Achievement_" + Name + "_Acknowledged"; } }
	
	/// <summary>
	/// Unlocks it outright.
	/// </summary>
	public void ReportAchievement()
	{
		PlayerPrefs.SetInt( UnlockedKey, 1 );
		PlayerPrefs.SetInt( AcknowledgedKey, 0 );
		Send();
	}
	
	/// <summary>
	/// Sets its steps; steps never go back down.
	/// </summary>
	public void ReportAchievement( int steps )
	{
		if( steps > PlayerPrefs.GetInt( StepsKey, 0 ) )
		{
			PlayerPrefs.SetInt( StepsKey, steps );
			PlayerPrefs.SetInt( AcknowledgedKey, 0 );
		}
		Send();
	}
	
	public bool IsAcknowledged
	{
		get { return PlayerPrefs.GetInt( AcknowledgedKey, 1 ) == 1; }
	}
	
	/// <summary>
	/// Hands what is kept to the platform if signed in, and then counts it as acknowledged.
	/// </summary>
	public void Send()
	{
		GooglePlayGameServicesManager gpgs = GooglePlayGameServicesManager.Instance;
		if( gpgs == null || !gpgs.IsSignedIn() || IsAcknowledged )
		{
			return;
		}
		
		if( PlayerPrefs.GetInt( UnlockedKey, 0 ) == 1 )
		{
			gpgs.UnlockAchievement( AchievementId );
		}
		else
		{
			gpgs.SetCurrentStepsForAchievement( AchievementId, PlayerPrefs.GetInt( StepsKey, 0 ) );
		}
		
		PlayerPrefs.SetInt( AcknowledgedKey, 1 );
	}
}
