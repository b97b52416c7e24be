/*
 * Keeps a ten-slot score table for each difficulty, mirrored in PlayerPrefs under keys built from
 * the difficulty name and slot index, with an optional PNG per slot in the persistent data folder
 * named by the same key plus ".png". Awake publishes the instance, and Start builds an empty list
 * for every Difficulty value before loading saved ones, so the other methods rely on Start having
 * run. Recording a score shifts lower entries and their PNG files down one slot, then saves, and
 * returns the slot so a picture can be written there with saveTextureForPlace.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class HighScoreManager : MonoBehaviour
{
	public const int MAX_SCORES = 10;
	/// <summary>
	/// Filled with the difficulty name and slot index, so slot 3 of a difficulty named X gives
	/// "Scores_X_3".
	/// </summary>
	private const string PREF_FORMAT_SCORE = "Scores_{0}_{1}";
	
	/// <summary>
	/// Set in Awake; if several managers exist, the last one to wake is the one returned.
	/// </summary>
	private static HighScoreManager m_Instance = null;
	public static HighScoreManager Instance { get{return m_Instance;} }
	
	private class ScoreList
	{
		public int[] SCORES = new int[MAX_SCORES];
		
		public ScoreList()
		{
			for (int i=0; i<MAX_SCORES; i++)
			{
				SCORES[i] = 0;
			}
		}
	}
	
	/// <summary>
	/// One reusable texture per slot, so a texture handed out for a slot is overwritten by the next
	/// load for that same slot.
	/// </summary>
	private static Texture2D[] m_PlaceTextures;
	
	private Dictionary<GameLogicManager.Difficulty, ScoreList> m_ScoreLists = new Dictionary<GameLogicManager.Difficulty, ScoreList>();
	
	void Awake()
	{
		m_Instance = this;
	}
	
	// Use this for initialization
	void Start ()
	{
		foreach(GameLogicManager.Difficulty d in Enum.GetValues(typeof(GameLogicManager.Difficulty)))
		{
			// Every Difficulty value gets a list here, so the dictionary lookups in the other
			// methods find a key.
			m_ScoreLists[d] = new ScoreList();
		}
		
		m_PlaceTextures = new Texture2D[MAX_SCORES];
		for (int i=0; i<MAX_SCORES; i++)
		{
			// A small placeholder; LoadImage later resizes it to the dimensions of the loaded PNG.
			m_PlaceTextures[i] = new Texture2D(4,4,TextureFormat.ARGB32,false);
		}
		
		_loadScores();
		
	}
	
	private void _loadScores()
	{
		foreach (GameLogicManager.Difficulty diff in Enum.GetValues(typeof(GameLogicManager.Difficulty)))
		{
			ScoreList sl = m_ScoreLists[diff];
			if (sl != null)
			{
				for (int i=0; i<HighScoreManager.MAX_SCORES; i++)
				{	
					string prefName = string.Format(PREF_FORMAT_SCORE, diff.ToString(), i.ToString());
					// Slots with no saved key keep their zero.
					if (PlayerPrefs.HasKey(prefName))
					{
						sl.SCORES[i] = PlayerPrefs.GetInt(prefName);
					}
				}
			}
		}
		
		_logScores();
	}
	
	private void _saveScores()
	{
		foreach (GameLogicManager.Difficulty diff in Enum.GetValues(typeof(GameLogicManager.Difficulty)))
		{
			ScoreList sl = m_ScoreLists[diff];
			if (sl != null)
			{
				for (int i=0; i<HighScoreManager.MAX_SCORES; i++)
				{	
					// Zero entries are never written, so a key once stored is removed only by
					// ResetScores.
					if (sl.SCORES[i] > 0)
					{
						string prefName = string.Format(PREF_FORMAT_SCORE, diff.ToString(), i.ToString());
						PlayerPrefs.SetInt(prefName, sl.SCORES[i]);
					}
				}
			}
		}
		
		_logScores();
	}
	
	public bool checkAndRecordHighScore(int score, out int place)
	{
		
		
		// Every score is posted to the leaderboard first, whether or not it places locally.
		GetComponent<LeaderboardManager>().PostScore(score);
		
		// A score that does not place leaves place at MAX_SCORES+1, which is 11.
		place = MAX_SCORES+1;
		ScoreList sl = m_ScoreLists[GameLogicManager.Instance.DifficultySetting];
		if (sl == null)
		{
			return false;
		}
		
		for (int i=0; i<HighScoreManager.MAX_SCORES; i++)
		{
			// Strictly greater, so a tie goes below the existing entry: with [90,80,80,0,...], a
			// score of 80 lands in slot 3.
			if (score > sl.SCORES[i])
			{
				//move the lesser scores down
				for (int j=MAX_SCORES-1; j>i; j--)
				{
					sl.SCORES[j] = sl.SCORES[j-1];
					
					string saveName = string.Format(PREF_FORMAT_SCORE, GameLogicManager.Instance.DifficultySetting.ToString(), j) + ".png";
					string loadName = string.Format(PREF_FORMAT_SCORE, GameLogicManager.Instance.DifficultySetting.ToString(), (j-1)) + ".png";
					
					string saveFile = Path.Combine(Application.persistentDataPath,saveName);
					string loadFile = Path.Combine(Application.persistentDataPath,loadName);
					
					// The destination is deleted first because File.Copy without the overwrite
					// flag throws when the target exists.
					if (File.Exists(saveFile))
					{
						File.Delete(saveFile);
					}
					
					// If the slot above has no picture, the destination stays deleted, so no
					// picture remains beside a score it does not belong to.
					if (File.Exists(loadFile))
					{
						File.Copy(loadFile, saveFile);
						Debug.Log("copied " + loadFile + " to " + saveFile);

					}
				}
				
				// Slot i's old PNG has already been copied down but still sits in slot i until
				// saveTextureForPlace overwrites it.
				sl.SCORES[i] = score;
				place = i;
				
				_saveScores();
				
				return true;
			}
		}
		return false;
	}
	
	public bool isNewHighScore(int score)
	{
		ScoreList sl = m_ScoreLists[GameLogicManager.Instance.DifficultySetting];
		if (sl == null)
		{
			return false;
		}
		
		// Compares with slot 0 only, so true means a new best, not merely a place on the table.
		return score > sl.SCORES[0];
	}
	
	public string saveTextureForPlace(Texture2D tex, int place)
	{
		// Uses the current difficulty, so place should come from checkAndRecordHighScore under the
		// same setting; only the file name is returned, not the full path.
		string png_filename = string.Format(PREF_FORMAT_SCORE, GameLogicManager.Instance.DifficultySetting.ToString(), place) + ".png";
		string png_filepath = Path.Combine(Application.persistentDataPath,png_filename);
		byte[] pngData = tex.EncodeToPNG();
		File.WriteAllBytes(png_filepath, pngData);
		
		Debug.Log("saved texture to: " + png_filepath);
		
		return png_filename;
	}
	
	public bool getTextureAndScoreForPlace(GameLogicManager.Difficulty d, int place, out Texture2D tex, out int score)
	{
		tex = null;
		score = 0;
		
		ScoreList sl = m_ScoreLists[d];
		// An out-of-range place returns false, leaving tex null and score 0.
		if (sl != null && place >= 0 && place < MAX_SCORES)
		{
			score = sl.SCORES[place];
			
			string png_filename = string.Format(PREF_FORMAT_SCORE, d.ToString(), place) + ".png";
			string png_filepath = Path.Combine(Application.persistentDataPath,png_filename);
			// A slot without a PNG still returns true, with its score and a null texture.
			if (File.Exists(png_filepath))
			{
				byte[] pngData = File.ReadAllBytes(png_filepath);
				tex = m_PlaceTextures[place];
				tex.LoadImage(pngData);
			}
			
			return true;
		}
		return false;
	}
	
	public void ResetScores()
	{
		foreach (GameLogicManager.Difficulty d in Enum.GetValues(typeof(GameLogicManager.Difficulty)))
		{
			ScoreList sl = m_ScoreLists[d];
			if (sl != null)
			{
				for (int i=0; i<HighScoreManager.MAX_SCORES; i++)
				{	
					sl.SCORES[i] = 0;
					
					// Clears memory, PlayerPrefs keys and PNG files for every slot of every
					// difficulty.
					string prefName = string.Format(PREF_FORMAT_SCORE, d.ToString(), i.ToString());
					PlayerPrefs.DeleteKey(prefName);
					
					string png_filename = string.Format(PREF_FORMAT_SCORE, d.ToString(), i) + ".png";
					string png_filepath = Path.Combine(Application.persistentDataPath,png_filename);
					if (File.Exists(png_filepath))
					{
						File.Delete(png_filepath);
					}
				}
			}
		}
		
		_logScores();
	}
	
	private void _logScores()
	{
		string scoresString = "[SCORES]\n";
		
		foreach(GameLogicManager.Difficulty d in Enum.GetValues(typeof(GameLogicManager.Difficulty)))
		{
			scoresString += "DIFFICULTY:" + d.ToString() + "\n";
			ScoreList sl = m_ScoreLists[d];
			if (sl != null)
			{
				for (int i=0; i<MAX_SCORES; i++)
				{
					scoresString += i.ToString() + ". " + sl.SCORES[i] + "\n";
				}
			}
			scoresString += "\n";
		}
		Debug.Log(scoresString);
	
	}
}
