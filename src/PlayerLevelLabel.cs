/*
 * Writes the localized player-level text into this object's UITextRect on Start and whenever it is
 * enabled, filling the format with the stored level plus one.
 */
using UnityEngine;

public class PlayerLevelLabel : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		_update();
	}
	
	void OnEnable()
	{
		_update();
	}
	
	private void _update()
	{
		UITextRect label = gameObject.GetComponent<UITextRect>();
		
		// A stored PlayerLevel of 0 is shown as 1.
		label.SetText(string.Format(RensaVel.Localization.LocUtil.Localize("{PLAYER_LEVEL}"), ProfileManager.Instance.PlayerLevel + 1));
	}
}
