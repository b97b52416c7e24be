/*
 * Runs the player's challenge goals. It collects Challenge components from numbered tier children
 * and keeps up to three uncompleted ones from the current tier active in slots. Game events
 * (spawns, scans, round end, frenzies) are forwarded to each active slot. A true result from a
 * slot's handler marks that slot completed and opens a three-second window, which the UI polls
 * through ShouldBeShowingCompletedPrompt. Completions reach ProfileManager through
 * RecordCompletedChallenges, OnGameQuit revokes them, and GetNewChallenge swaps completed slots
 * for fresh ones. The player's level indexes the tier list directly, so level 0 uses Tier_1, and
 * Instance stays null until Awake runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;


public class ChallengeManager : MonoBehaviour
{
	//=========================================================================
	private List<Challenge[]> m_TierChallengeList = new List<Challenge[]>();
	
	/// <summary>
	/// Three slots; a null slot means no challenge could be assigned, and the loops below skip it.
	/// </summary>
	private Challenge[] m_ActiveChallenges = new Challenge[3];
	
	/// <summary>
	/// Slot index of the latest completion while its three-second prompt window is open, otherwise
	/// -1.
	/// </summary>
	private int m_RecentlyCompletedChallenge = -1;
	
	
	//=========================================================================
	private static ChallengeManager m_Instance = null;
	public static ChallengeManager Instance { get { return m_Instance; }}
	

	//=========================================================================
	void Awake()
	{
		m_Instance = this;
	}
	
	
	//=========================================================================
	void Start()
	{
		Initialize();
	}
	
	
	//=========================================================================
	public void Initialize()
	{
		// Scans Tier_1, Tier_2 and so on, stopping at the first missing number, so children Tier_1
		// and Tier_3 with no Tier_2 load only Tier_1.
		string tier_root = "Tier_";
		int tier_idx = 1;
		
		while (true)
		{
			string tier_name = tier_root + tier_idx.ToString();
			Transform tier_t = transform.FindChild(tier_name);
			
			if (tier_t != null)
			{				
				m_TierChallengeList.Add(tier_t.GetComponents<Challenge>());
				tier_idx++;
			}
			else
				break;				
		}
		
		// Completed flags are loaded inside ResetChallenges before slots are filled, because
		// _refreshChallenge skips completed challenges.
		ResetChallenges();	
	}
	
	
	//=========================================================================
	public void ResetChallenges()
	{
		// Clear out active challenges
		for (int i = 0; i < m_ActiveChallenges.Length; i++)
		{
			// Slots are emptied first so the duplicate check in _refreshChallenge does not see
			// entries left from a previous fill.
			m_ActiveChallenges[i] = null;	
		}		
		
		_loadChallengesFromProfile();
		
		for (int i = 0; i < m_ActiveChallenges.Length; i++)
		{
			_refreshChallenge(i);	
		}	
	}
	
	
	//=========================================================================
	// Revoke any challenges that don't pass-through
	public void OnGameQuit()
	{	
		for (int j = 0; j < m_ActiveChallenges.Length; j++)
		{
			if (m_ActiveChallenges[j] == null)
				continue;
			
			// Clearing the in-memory flag means ChallengeWasCompleted and GetNewChallenge
			// afterwards treat the slot as not completed.
			m_ActiveChallenges[j].Completed = false;
			ProfileManager.Instance.RevokeChallenge(m_ActiveChallenges[j].ID);
		}
	}
	
	
	//=========================================================================
	// Record the ones that completed
	public void RecordCompletedChallenges()
	{
		for (int j = 0; j < m_ActiveChallenges.Length; j++)
		{
			if (m_ActiveChallenges[j] == null)
				continue;
			
			// Only the profile is told here; the slots keep their challenges until GetNewChallenge
			// replaces them.
			if (m_ActiveChallenges[j].Completed)
				ProfileManager.Instance.ChallengeCompleted(m_ActiveChallenges[j].ID);
		}
	}
	
	
	//=========================================================================
	public void OnGameReset()
	{
		for (int i = 0; i < m_ActiveChallenges.Length; i++)
		{
			if (m_ActiveChallenges[i] == null)
				continue;
			
			// Completed is cleared before the challenge resets its own per-round counters, so
			// RecordCompletedChallenges has to run before a reset for this round's completions to
			// reach the profile.
			m_ActiveChallenges[i].Completed = false;
			m_ActiveChallenges[i].OnGameReset();
		}		
	}
	
	
	//=========================================================================
	public void OnProductSpawned(Product p)
	{
		for (int i = 0; i < m_ActiveChallenges.Length; i++)
		{
			if (m_ActiveChallenges[i] == null)
				continue;
			
			// A handler may keep returning true on later events; _completedChallenge ignores slots
			// that are already completed, so the prompt starts once per completion.
			if (m_ActiveChallenges[i].OnProductSpawned(p))
				_completedChallenge(i);
		}		
	}
	
	
	//=========================================================================
	public void OnProductScanned(Product p)
	{
		for (int i = 0; i < m_ActiveChallenges.Length; i++)
		{
			if (m_ActiveChallenges[i] == null)
				continue;
			
			if (m_ActiveChallenges[i].OnProductScanned(p))
				_completedChallenge(i);
		}		
	}
	
	
	//=========================================================================
	public void OnRoundEnded(int score)
	{
		for (int i = 0; i < m_ActiveChallenges.Length; i++)
		{
			if (m_ActiveChallenges[i] == null)
				continue;
			
			if (m_ActiveChallenges[i].OnRoundEnded(score))
				_completedChallenge(i);
		}			
	}
	
	
	//=========================================================================
	public void OnFrenzyStart()
	{
		for (int i = 0; i < m_ActiveChallenges.Length; i++)
		{
			if (m_ActiveChallenges[i] == null)
				continue;
			
			if (m_ActiveChallenges[i].OnFrenzyStart())
				_completedChallenge(i);
		}		
	}
	
	
	//=========================================================================
	public void OnFrenzyEnd()
	{
		for (int i = 0; i < m_ActiveChallenges.Length; i++)
		{
			if (m_ActiveChallenges[i] == null)
				continue;
			
			if (m_ActiveChallenges[i].OnFrenzyEnd())
				_completedChallenge(i);
		}		
	}
	
	
	//=========================================================================
	// Mark the challenge as completed.
	// Show the completed prompt for the most recent one.
	private void _completedChallenge(int idx)
	{
		// Only the first transition to completed touches the timer. Stopping by name before
		// starting means a second completion within three seconds restarts the full window, and
		// the prompt switches to the newer slot.
		if (!m_ActiveChallenges[idx].Completed)
		{
			m_ActiveChallenges[idx].Completed = true;
			
			m_RecentlyCompletedChallenge = idx;
			StopCoroutine("ShowCompletedTimer");
			StartCoroutine("ShowCompletedTimer");
		}		
	}
	
	
	//=========================================================================
	IEnumerator ShowCompletedTimer()
	{
		yield return new WaitForSeconds(3.0f);
		m_RecentlyCompletedChallenge = -1;
	}
	
	
	//=========================================================================
	public bool ShouldBeShowingCompletedPrompt(out int index)
	{
		index = m_RecentlyCompletedChallenge;
		return (m_RecentlyCompletedChallenge >= 0);			
	}
	
	
	//=========================================================================
	public bool ShouldBeShowingProgressToast(out int index)
	{
		index = -1;
		
			for (int i = 0; i < m_ActiveChallenges.Length; i++)
			{
				// The first uncompleted slot whose challenge wants a toast wins, so lower slot
				// indices take priority.
				if (m_ActiveChallenges[i] != null && !m_ActiveChallenges[i].Completed &&
					m_ActiveChallenges[i].WantsToShowProgressToast())
				{
					index = i;
					return true;	
				}
			}
		
		return false;	
	}
	

	//=========================================================================
	public bool ChallengeWasCompleted()
	{
		for (int i = 0; i < m_ActiveChallenges.Length; i++)
		{
			if (m_ActiveChallenges[i] == null)
				continue;
			
			if (m_ActiveChallenges[i].Completed)
				return true;
		}	

		return false;
	}


	//=========================================================================
	public Challenge GetActiveChallenge(int i)
	{
		// Out-of-range indices return null instead of throwing, so a UI with more than three rows
		// gets empty entries.
		if (i >= 0 && i < m_ActiveChallenges.Length)
		{		
			return m_ActiveChallenges[i];
		}
		
		return null;
	}
	
	
	//=========================================================================
	public void GetNewChallenge()
	{
		for (int i = 0; i < m_ActiveChallenges.Length; i++)
		{
			if (m_ActiveChallenges[i] == null)
				continue;
			
			if (m_ActiveChallenges[i].Completed)
			{
				// The ID is read before _refreshChallenge overwrites the slot.
				string type = m_ActiveChallenges[i].ID;				
				GameAnalytics.Log(GameAnalytics.AnalyticsType.GAME_ACTION,								
								"context", "goals",
								"action", "complete_goal",
								"type", type,
								"level", ProfileManager.Instance.PlayerLevel);
				
				
				_refreshChallenge(i);
			}
		}
	}
	
	
	//=========================================================================
	public void CheckCompletionStatus(out int completeCount, out bool allChallengesCompleted, out bool playerAtMaxLevel)
	{
		// Starts true, so when the level has no tier the result is all completed with a count of
		// 0. Example: with three tiers and level 3 the loop is skipped and playerAtMaxLevel
		// becomes true; a negative level gives true and false.
		allChallengesCompleted = true;
		playerAtMaxLevel = false;
		completeCount = 0;
		
		int playerLevel = ProfileManager.Instance.PlayerLevel;
		
		if (playerLevel >= 0 && playerLevel < m_TierChallengeList.Count)
		{
			foreach (Challenge c in m_TierChallengeList[playerLevel])
			{
				if (c.Completed == false)
				{
					allChallengesCompleted = false;
				}
				else
				{
					completeCount++;
				}
			}
		}
		
		if (allChallengesCompleted)
		{
			playerAtMaxLevel = (playerLevel >= m_TierChallengeList.Count);
		}
	}
	
	
	//=========================================================================
	public void ProductSpawnOverrideCheck(string productName, ref float startTime, ref float endTime, ref int weight)
	{
		for (int i = 0; i < m_ActiveChallenges.Length; i++)
		{
			if (m_ActiveChallenges[i] == null)
				continue;
			
			// Each active challenge may adjust the ref values in slot order, so a later slot sees
			// edits made by an earlier one.
			m_ActiveChallenges[i].ProductSpawnOverrideCheck(productName, ref startTime, ref endTime, ref weight);
		}	
	}
	
	
	//=========================================================================
	// PRIVATE
	//=========================================================================
	private Challenge _refreshChallenge(int i)
	{
		// Each slot prefers its own flavor.
		Challenge.ChallengeFlavor flavor = Challenge.ChallengeFlavor.Grind;
		// The slot index doubles as the flavor: slots 0, 1 and 2 ask for the enum members with
		// values 0, 1 and 2.
		if (i >= 0 && i < 3)
		{
			flavor = (Challenge.ChallengeFlavor)(i);
		}
		
		int playerLevel = ProfileManager.Instance.PlayerLevel;
		if (playerLevel >= 0 && playerLevel < m_TierChallengeList.Count)
		{			
			// Okay this is ugly.
			for (int v = 0; v < 2; v++)
			{
				foreach (Challenge c in m_TierChallengeList[playerLevel])
				{
					// You can't have duplicates. So skip over already present.
					bool contained = false;
					for (int j = 0; j < m_ActiveChallenges.Length; j++)
					{
						// The slot's own current occupant is part of this check, so a
						// still-uncompleted occupant is never picked again for the same slot.
						if (m_ActiveChallenges[j] == c)
						{
							contained = true;
							break;
						}	
					}	
					
					if (contained)
						continue;

					if (c.Completed == false)
					{
						// Ooookay, first time we're looking through the list, match challenge types
						if (v == 0)
						{
							if (c.ChallengeType == flavor)
							{
								m_ActiveChallenges[i] = c;
								c.OnChallengeActivated();
								return c;							
							}
						}
						else
						{
							m_ActiveChallenges[i] = c;
							c.OnChallengeActivated();
							return c;
						}
					}		
				}
			}
		}
		
		// Out of options.
		m_ActiveChallenges[i] = null;
		// Reached when the level has no tier, or when every challenge in it is completed or
		// already active.
		return null;
	}
	
	
	//=========================================================================
	private void _loadChallengesFromProfile()
	{
		// Only sets flags to true; challenges whose IDs are absent keep the flag they already had.
		// All tiers are checked, not just the current one.
		string[] complete = ProfileManager.Instance.CompletedChallenges;
		
		for (int i = 0; i < m_TierChallengeList.Count; i++)
		{
			foreach (Challenge c in m_TierChallengeList[i])
			{
				foreach (string s in complete)
				{
					if (c.ID == s)
					{
						c.Completed = true;
						break;	
					}
				}
			}
		}
	}
	
	
	//=========================================================================
	private void _logChallenges()
	{
		// Builds a numbered list of the three slots, printing (null) for empty ones, and writes it
		// to the Unity console.
		string output = "-- ACTIVE CHALLENGES --\n";
		
		for (int i = 0; i < m_ActiveChallenges.Length; i++)
		{
			output += (i + 1).ToString() + ". ";
			
			if (m_ActiveChallenges[i] == null)
				output += "(null)\n";
			else
				output += ((m_ActiveChallenges[i]).LocalisedDescription + "\n");
		}	
		
		Debug.Log(output);
	}
}
