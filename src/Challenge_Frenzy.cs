/*
 * A challenge met by a number of frenzies, counted within one round for OneRound scope or against
 * the profile's lifetime frenzy count for the cumulative scopes. OnChallengeActivated fixes the
 * target m_FinalCount, OnFrenzyStart counts frenzies and tests the target, and OnGameReset clears
 * the per-round count.
 */
using UnityEngine;


public class Challenge_Frenzy : Challenge
{
	//=========================================================================
	// XML TUNALBES
	//=========================================================================
	public int Count = 3;
	
	
	//=========================================================================
	private int m_FinalCount;
	/// <summary>
	/// Frenzies this round; cleared by OnGameReset.
	/// </summary>
	private int m_Frenzies;
	/// <summary>
	/// Time of the last frenzy, used for the three-second toast window.
	/// </summary>
	private float m_FrenzyTimestamp;
	
	
	//=========================================================================
	public override bool ShouldShowProgress
	{
		get
		{
			return (Scope != ChallengeScope.OneRound);	
		}
	}
	
	
	//=========================================================================
	public override string LocalisedDescription
	{
		get
		{
			if (Scope == ChallengeScope.OneRound)
				return string.Format(RensaVel.Localization.LocUtil.Localize("{CHALLENGE_ONE_ROUND_FRENZY_DESC}"), m_FinalCount);
			
			return string.Format(RensaVel.Localization.LocUtil.Localize("{CHALLENGE_ALLTIME_FRENZY_DESC}"), m_FinalCount);
		}
	}
	
	
	//=========================================================================
	public override string LocalisedProgress
	{
		get
		{
			// Clamped to at least 1. Example: a target of 10 with a lifetime count of 12 shows 1
			// rather than -2.
			int remaining = Mathf.Max(m_FinalCount - ProfileManager.Instance.FrenzyCount, 1);
			return string.Format(RensaVel.Localization.LocUtil.Localize("{CHALLENGE_ALLTIME_FRENZY_PROGRESS}"), remaining);
		}
	}
	
	
	
	//=========================================================================
	public override void OnGameReset()
	{
		m_Frenzies = 0;	
	}
	
	
	//=========================================================================
	public override bool OnFrenzyStart()
	{
		m_Frenzies++;
		m_FrenzyTimestamp = Time.timeSinceLevelLoad;
		
		if (Scope == ChallengeScope.OneRound)
			return (m_Frenzies >= m_FinalCount);
		
		
		// The cumulative scopes compare the lifetime count, so m_Frenzies plays no part here.
		return (ProfileManager.Instance.FrenzyCount >= m_FinalCount);
	}
	
	
	//=========================================================================
	public override bool WantsToShowProgressToast()
	{
		return (Scope == ChallengeScope.OneRound && m_Frenzies > 0 && (Time.timeSinceLevelLoad - m_FrenzyTimestamp) < 3.0f);
	}
	
	
	//=========================================================================
	public override string LocalizedProgressToast
	{
		get 
		{
			return string.Format(RensaVel.Localization.LocUtil.Localize("{CHALLENGE_TOAST_FRENZY_COUNT}"), Count, Count - m_Frenzies);
		}
	}	

	
	//=========================================================================
	public override void OnChallengeActivated()
	{
		base.OnChallengeActivated();
		
		switch (Scope)
		{
			case ChallengeScope.OneRound:
			m_FinalCount = Count;
			break;
			case ChallengeScope.CumulativeSinceActivated:
			if (PlayerPrefs.HasKey(PrefSaveKey))
				m_FinalCount = PlayerPrefs.GetInt(PrefSaveKey);
			else
			{
				// The target is fixed relative to the lifetime count at first activation and
				// stored under PrefSaveKey, so later activations reuse it. Example: a lifetime
				// count of 7 and Count 3 give a stored target of 10.
				m_FinalCount = ProfileManager.Instance.FrenzyCount + Count;
				
				PlayerPrefs.SetInt(PrefSaveKey, m_FinalCount);	
			}
			break;
			case ChallengeScope.CumulativeLifetime:
			m_FinalCount = Count;
			break;
		}
	}
}
