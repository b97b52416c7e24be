/*
 * Accumulates fixed-step time and, when a UITextRect sits on the same object, shows it as
 * minutes:seconds.milliseconds.
 */
using UnityEngine;

public class TimeCounter : MonoBehaviour {

	public float Elapsed;

	UITextRect textRef;

	// Use this for initialization
	void Start () {
		textRef = GetComponent<UITextRect>();
	}
	
	// Update is called once per frame
	void FixedUpdate () {
		Elapsed += Time.fixedDeltaTime;
		if( textRef != null ) {

			int minutes = Mathf.FloorToInt(Elapsed/60.0f);
			int seconds = Mathf.FloorToInt(Elapsed-minutes*60);
			// Example: Elapsed 75.25 gives minutes 1, seconds 15 and mills 250, shown as 1:15.250.
			int mills = Mathf.FloorToInt((Elapsed-(minutes*60)-seconds)*1000);

			textRef.SetText( minutes.ToString() + ":" + seconds.ToString("00") + "." + mills.ToString("000") );

		}
	}

}
