/*
 * Drives a floating price label that is hidden at Start. ShowScore activates it, writes the score
 * in cents as a dollar amount, shows the combo label only above one, and moves the object from
 * StartRef to EndRef along MovementCurve over Duration seconds before hiding it again.
 */
using UnityEngine;
using System.Collections;

public class PriceCallout : MonoBehaviour
{
	public Transform StartRef;
	public Transform EndRef;
	public float Duration = 1.0f;
	public AnimationCurve MovementCurve;
	public UITextRect PriceRef;
	public UITextRect ComboRef;
	
	// Use this for initialization
	void Start ()
	{
		gameObject.SetActive(false);
	}
	
	public void ShowScore(int score, int comboCount)
	{
		// The object must be active before StartCoroutine below, because a coroutine cannot start
		// on an inactive object.
		gameObject.SetActive(true);
		
		// A score of 1234 gives 12 dollars and 34 cents, shown as "$12.34"; a score of 5 gives
		// "$0.05".
		int dollars = score / 100;
		int cents = score - dollars*100;
		PriceRef.SetText("$" + dollars + "." + cents.ToString("00"));
		
		ComboRef.gameObject.SetActive(comboCount > 1);
		
		StartCoroutine("AnimationSequence");
	}

	private IEnumerator AnimationSequence()
	{
		float t = 0f;
		while (t < Duration)
		{
			transform.localPosition = Vector3.Lerp(StartRef.localPosition, EndRef.localPosition, MovementCurve.Evaluate(t/Duration));
			yield return null;
			
			t += Time.deltaTime;
		}
		
		// Hiding only after the loop means the last frame may stop short of EndRef when t passes
		// Duration.
		gameObject.SetActive(false);
	}
}
