using UnityEngine;
using RensaVel.CoreUnitySystems;

/// <summary>
/// Sits beside HighScoreManager and hands scores to the platform leaderboards, one leaderboard per
/// difficulty (LeaderboardIds is indexed by GameLogicManager.Difficulty). Scores are only posted
/// while signed in.
/// </summary>
public class LeaderboardManager : MonoBehaviour
{
	public string[] LeaderboardIds = new string[3];
	
	public void PostScore( int score )
	{
		GooglePlayGameServicesManager gpgs = GooglePlayGameServicesManager.Instance;
		if( gpgs == null || !gpgs.IsSignedIn() )
		{
			return;
		}
		
		int difficulty = (int)GameLogicManager.Instance.DifficultySetting;
		if( difficulty < LeaderboardIds.Length && !string.IsNullOrEmpty( LeaderboardIds[difficulty] ) )
		{
			gpgs.SubmitScore( LeaderboardIds[difficulty], score );
		}
	}
	
	/// <summary>
	/// Shows the leaderboards, or asks the player to sign in first.
	/// </summary>
	public void ShowLeaderboards()
	{
		GooglePlayGameServicesManager gpgs = GooglePlayGameServicesManager.Instance;
		if( gpgs == null )
		{
			return;
		}
		
		if( gpgs.IsSignedIn() )
		{
			gpgs.ShowAllLeaderboards();
		}
		else
		{
			gpgs.BeginUserInitiatedSignIn();
		}
	}
}
