/*
 * At Start, unless SetOnStart is off, localizes TextToken and writes it into a UITextRect on this
 * object, or else one found among its children.
 */
using UnityEngine;

public class LocalizedTextRect : MonoBehaviour
{	
	public string TextToken = "{none}";
	
	public bool SetOnStart = true;
	
	// Use this for initialization
	void Start ()
	{
		UITextRect tr = GetComponent<UITextRect>();
		if (tr == null)
		{
			tr = GetComponentInChildren<UITextRect>();
		}
		
		if (tr != null && SetOnStart) 
		{
			tr.SetText(RensaVel.Localization.LocUtil.Localize(TextToken, null));
		}
	}
}
