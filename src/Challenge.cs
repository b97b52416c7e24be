using UnityEngine;


/// <summary>
/// Base of every goal. The tiers under ChallengeManager hold these components; ChallengeManager
/// fans the game events out to the active ones, and a true return means the goal is now met.
/// </summary>
public class Challenge : MonoBehaviour
{
	/// <summary>
	/// The preferred kind of goal per slot: ChallengeManager casts slot 0..2 straight onto these
	/// values, so the order is the slot order.
	/// </summary>
	public enum ChallengeFlavor
	{
		Grind,
		Skill,
		Shopping,
	}
	
	/// <summary>
	/// OneRound counts within a round; CumulativeSinceActivated counts from the profile total at
	/// first activation (the target is kept under PrefSaveKey); CumulativeLifetime counts the
	/// profile total.
	/// </summary>
	public enum ChallengeScope
	{
		OneRound,
		CumulativeSinceActivated,
		CumulativeLifetime,
	}
	
	
	//=========================================================================
	// TUNABLES
	//=========================================================================
	/// <summary>
	/// Stored in the profile's completed list, so it must be unique across all tiers.
	/// </summary>
	public string ID = string.Empty;
	public ChallengeFlavor ChallengeType = ChallengeFlavor.Grind;
	public ChallengeScope Scope = ChallengeScope.OneRound;
	
	/// <summary>
	/// Set by ChallengeManager, from the profile on load and when an event reports the goal met.
	/// </summary>
	[System.NonSerialized]
	public bool Completed = false;
	
	
	//=========================================================================
	/// <summary>
	/// PlayerPrefs key for what a goal keeps across sessions, e.g. "Challenge_FRENZY_5".
	/// </summary>
	public string PrefSaveKey
	{
		get { return "Challenge_" + ID; }
	}
	
	
	//=========================================================================
	public virtual bool ShouldShowProgress
	{
		get { return false; }
	}
	
	public virtual string LocalisedDescription
	{
		get { return string.Empty; }
	}
	
	public virtual string LocalisedProgress
	{
		get { return string.Empty; }
	}
	
	public virtual string LocalizedProgressToast
	{
		get { return LocalisedDescription; }
	}
	
	
	//=========================================================================
	// EVENTS
	//=========================================================================
	public virtual void OnGameReset()
	{
	}
	
	public virtual bool OnProductSpawned(Product p)
	{
		return false;
	}
	
	public virtual bool OnProductScanned(Product p)
	{
		return false;
	}
	
	public virtual bool OnRoundEnded(int score)
	{
		return false;
	}
	
	public virtual bool OnFrenzyStart()
	{
		return false;
	}
	
	public virtual bool OnFrenzyEnd()
	{
		return false;
	}
	
	public virtual bool WantsToShowProgressToast()
	{
		return false;
	}
	
	
	//=========================================================================
	/// <summary>
	/// Called when the goal takes a slot. A newly active goal starts with its round counters at
	/// zero; subclasses call this first and then set their targets.
	/// </summary>
	public virtual void OnChallengeActivated()
	{
		OnGameReset();
	}
	
	
	//=========================================================================
	/// <summary>
	/// An active goal may change a product's spawn window and weight; the default leaves them.
	/// </summary>
	public virtual void ProductSpawnOverrideCheck(string productName, ref float startTime, ref float endTime, ref int weight)
	{
	}
}
