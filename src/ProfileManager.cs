/*
 * Keeps player progress in PlayerPrefs under keys built from a constant prefix, an underscore and
 * the current slot number, so each slot holds its own set. No value is cached: every getter reads
 * PlayerPrefs, and every counter method reads the current value, adds to it and writes it back.
 * Completed challenges are stored as one string of comma-terminated IDs. Instance is set in Awake,
 * and the slot is set to 0 in Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProfileManager : MonoBehaviour 
{
    // Singleton Local Reference (there should only be one instance in the scene)
    private  static ProfileManager m_Instance = null;
    public static ProfileManager Instance
    {
        get
        {
            return m_Instance;
        }
    }
    
    // local storage
    private int m_Slot; 

    // local persistence shortcuts
    private const string PREF_LEVEL = "PlayerLevel";
    private const string PREF_ROUNDS_PLAYED = "RoundsPlayed";
    private const string PREF_MONEY_EARNED = "MoneyEarned";
    private const string PREF_PRODUCTS_SCANNED = "ProductsScanned";
    private const string PREF_FRENZY_COUNT = "FrenzyCount";
    private const string PREF_COMPLETED_CHALLENGES = "CompletedChallenges";

	// Use this for initialization
	void Awake() 
    {
        m_Instance = this;
	}
	
    void Start()
    {
        Slot = 0;
    }

    /// <summary>
    /// Changing the slot only redirects later reads and writes to other keys; no data moves between
    /// slots.
    /// </summary>
    public int Slot
    {
        get
        {
            return m_Slot;
        }
        set
        {
            _setSlot(value);
        }
    }

    public int PlayerLevel
    {
        get
        {
			// A key that was never written reads as 0, as do the other counters.
			return _getInt(PREF_LEVEL, 0);
        }
    }

    public int RoundsPlayed
    {
        get
        {
			return _getInt(PREF_ROUNDS_PLAYED, 0);
        }
    }

    public int MoneyEarned
    {
        get
        {
			return _getInt(PREF_MONEY_EARNED, 0);
        }
    }

    public int ProductsScanned
    {
        get
        {
			return _getInt(PREF_PRODUCTS_SCANNED, 0);
        }
    }

    public int FrenzyCount
    {
        get
        {
            return _getInt(PREF_FRENZY_COUNT, 0);
        }
    }

    public string[] CompletedChallenges
    {
        get
        {
            // A stored "a,b," splits into a, b and an empty entry, and a missing key gives one
            // empty entry, so callers can see empty strings.
            return _getString(PREF_COMPLETED_CHALLENGES, string.Empty).Split(',');
        }
    }

    //
    // Called from Controller when Round Ends.  Update the current data set with 
    // stats generated this round.
    //
    public void RoundFinished(int score)
    {
        // Example: 3 rounds and 500 earned, then a score of 120, stores 4 and 620.
        int roundsPlayed = RoundsPlayed + 1;
        _setInt(PREF_ROUNDS_PLAYED, roundsPlayed);

        int moneyEarned = MoneyEarned + score;
        _setInt(PREF_MONEY_EARNED, moneyEarned);
    }
    
    public void ProductScanned(Product pr)
    {
        int productsScanned = ProductsScanned + 1;
        _setInt(PREF_PRODUCTS_SCANNED, productsScanned);
    }

    public void FrenzyStart()
    {
        int frenzyCount = FrenzyCount + 1;
        _setInt(PREF_FRENZY_COUNT, frenzyCount);
    }

    public void ChallengeCompleted(string challengeID)
    {
        // Rebuilds the whole string: a stored "a,b," plus "c" becomes "a,b,c,". Empty entries from
        // the split and an empty ID are dropped, but an ID that is already present is added again.
        List<string> cList = new List<string>(CompletedChallenges);
        cList.Add(challengeID);

        string final = string.Empty;
        foreach (string s in cList)
        {
            if ( s.Length > 0 )
                final += s + ",";
        }

        _setString(PREF_COMPLETED_CHALLENGES, final);
    }

    public void RevokeChallenge(string challengeID)
    {
        List<string> cList = new List<string>(CompletedChallenges);
        if ( cList.IndexOf(challengeID) >= 0 )
        {
            // Removes only the first occurrence, so an ID added twice is still listed once after
            // one revoke.
            cList.Remove(challengeID);
        }

        string final = string.Empty;
        foreach (string s in cList)
        {
            if (s.Length > 0)
                final += s + ",";
        }

        _setString(PREF_COMPLETED_CHALLENGES, final);
    }

    //
    // Called from the GameLogic Managerm when a player has reached the set threshold for
    // increasing their level.  Should only occur once per round (unless they are Level 1/2)
    //
    public void LevelUpPlayer()
    {
        int level = PlayerLevel + 1;
        _setInt(PREF_LEVEL, level);
    }

    public void SetPlayerLevel(int l)
    {
        _setInt(PREF_LEVEL, l);
    }

    //
    // This is a test functino to reset player progression back to fresh
    //
    public void ResetProgress()
    {
        // Resets only the current slot's keys; deleting the challenge key makes
        // CompletedChallenges return a single empty entry.
        _setInt(PREF_FRENZY_COUNT, 0);
        _setInt(PREF_MONEY_EARNED, 0);
        _setInt(PREF_ROUNDS_PLAYED, 0);
        _setInt(PREF_PRODUCTS_SCANNED, 0);
        _setInt(PREF_LEVEL, 0);
        _removeKey(PREF_COMPLETED_CHALLENGES);
    }

    private void _setSlot(int s)
    {
        m_Slot = s;
    }

    private string _getQualifiedName(string prefix)
    {
        // Example: PREF_LEVEL in slot 2 becomes "PlayerLevel_2".
        return prefix + "_" + m_Slot.ToString();
    }

    private int _getInt(string prefPrefix, int defaultVal)
    {
        string name = _getQualifiedName(prefPrefix);
        return PlayerPrefs.GetInt(name, defaultVal);
    }

    private string _getString(string prefPrefix, string defaultVal)
    {
        string name = _getQualifiedName(prefPrefix);
        return PlayerPrefs.GetString(name, defaultVal);
    }

    private void _setInt(string prefPrefix, int val)
    {
        string name = _getQualifiedName(prefPrefix);
        PlayerPrefs.SetInt(name, val);
    }

    private void _setString(string prefPrefix, string val)
    {
        string name = _getQualifiedName(prefPrefix);
        PlayerPrefs.SetString(name, val);
    }

    private void _removeKey(string prefPrefix)
    {
        string name = _getQualifiedName(prefPrefix);
        PlayerPrefs.DeleteKey(name);
    }
}
