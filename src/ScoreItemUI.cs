using UnityEngine;

/// <summary>
/// One row of a high-score table: its place, its score and the signature image.
/// </summary>
public class ScoreItemUI : MonoBehaviour
{
	public UITextRect PlaceRef;
	public UITextRect ScoreRef;
	public UIImageRect SignImageRef;
}
