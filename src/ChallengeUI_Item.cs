/*
 * Holds the description text, progress text and check image for one challenge row.
 */
using UnityEngine;


public class ChallengeUI_Item : MonoBehaviour
{
	//=========================================================================
	public UITextRect DescriptionRef;
	public UITextRect ProgressRef;
	public UIImageRect CheckRef;
}
