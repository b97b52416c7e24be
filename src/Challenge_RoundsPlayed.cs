/*
 * A challenge met when the profile's RoundsPlayed reaches m_FinalRounds, which
 * OnChallengeActivated sets from Scope. The check runs at each round end.
 */
using UnityEngine;
using RensaVel.Localization;

public class Challenge_RoundsPlayed : Challenge
{
	//=========================================================================
	// TUNABLES
	//=========================================================================	
	public int Rounds = 10;
	
	//=========================================================================
	private int m_FinalRounds;	
	
	
	//=========================================================================
	public override bool ShouldShowProgress
	{
		get { return true;	}
	}
	
	
	//=========================================================================
	public override string LocalisedDescription
	{
		get
		{
			// Since activation the target counts the rounds played before it; the player is asked for Rounds more.
			return string.Format(LocUtil.Localize("{CHALLENGE_ROUNDS_PLAYED_DESC}"), (Scope == ChallengeScope.CumulativeSinceActivated) ? Rounds : m_FinalRounds);
		}
	}
	
	
	//=========================================================================
	public override string LocalisedProgress
	{
		get
		{
			// Clamped to at least 1, as in the frenzy challenge.
			int remaining = Mathf.Max(m_FinalRounds - ProfileManager.Instance.RoundsPlayed, 1);
			return string.Format(LocUtil.Localize("{CHALLENGE_ROUNDS_PLAYED_PROGRESS}"), remaining);	
		}
	}
	
	
	//=========================================================================
	public override bool OnRoundEnded(int score)
	{
		// With OneRound scope the target is 0, so any non-negative RoundsPlayed completes it at
		// the first round end.
		return (ProfileManager.Instance.RoundsPlayed >= m_FinalRounds);
	}
	
	
	//=========================================================================
	public override void OnChallengeActivated()
	{
		base.OnChallengeActivated();
		
		switch (Scope)
		{
			case ChallengeScope.OneRound:
			m_FinalRounds = 0;
			break;
			case ChallengeScope.CumulativeSinceActivated:
			if (PlayerPrefs.HasKey(PrefSaveKey))
				m_FinalRounds = PlayerPrefs.GetInt(PrefSaveKey);
			else
			{
				// Fixed at first activation and stored under PrefSaveKey. Example: 25 rounds
				// played and Rounds 10 give a target of 35, which the description shows as 10.
				m_FinalRounds = ProfileManager.Instance.RoundsPlayed + Rounds;
				PlayerPrefs.SetInt(PrefSaveKey, m_FinalRounds);	
			}
			break;
			case ChallengeScope.CumulativeLifetime:
			m_FinalRounds = Rounds;
			break;
		}
	}
}
