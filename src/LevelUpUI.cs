/*
 * Shows a level-up in two steps: SetRanks fills the old-rank labels with the previous level's rank
 * text and shows them, and fills the new-rank labels but hides them. ShowNew then swaps which set
 * is visible, plays the celebration particles, and posts the level-up sound again.
 */
using UnityEngine;

public class LevelUpUI : MonoBehaviour
{
	public UITextRect[] OldRankRefs;
	public UITextRect[] NewRankRefs;
	public ParticleSystem Celebration;
	
	public void SetRanks(int newPlayerLevel)
	{
		Fabric.EventManager.Instance.PostEvent("SFX/LevelUp");
		
		foreach (UITextRect label in OldRankRefs)
		{
			// For newPlayerLevel 3 this localizes "{RANK_2}" here and "{RANK_3}" for the new
			// labels.
			label.SetText(RensaVel.Localization.LocUtil.Localize("{RANK_" + (newPlayerLevel-1).ToString() + "}"));
			label.renderer.enabled = true;
		}

		foreach (UITextRect label in NewRankRefs)
		{
			label.SetText(RensaVel.Localization.LocUtil.Localize("{RANK_" + newPlayerLevel.ToString() + "}"));
			label.renderer.enabled = false;
		}
	}
	
	public void ShowNew()
	{	
		foreach (UITextRect label in OldRankRefs)
		{
			label.renderer.enabled = false;
		}

		foreach (UITextRect label in NewRankRefs)
		{
			label.renderer.enabled = true;
		}
		Celebration.Play();
		Fabric.EventManager.Instance.PostEvent("SFX/LevelUp");
	}
}
