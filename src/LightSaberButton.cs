/*
 * Toggles a light-saber effect on each press. Turning on enables the Light and grows LightRef's x
 * scale from 0 to 1 with smoothstep over 0.2 s; turning off shrinks it back and disables the Light
 * at the end.
 */
using UnityEngine;
using System.Collections;

public class LightSaberButton : MonoBehaviour
{
	public Transform LightRef;
	public Light SaberLightRef;
	
	private bool m_LightIsOn = false;

	// Use this for initialization
	void Start ()
	{
		m_LightIsOn = false;
	}

	/// <summary>
	/// Each press toggles; a press mid-animation stops the running coroutine before the other starts.
	/// </summary>
	public void OnButtonPress(UIButton b)
	{
		// An interrupted animation restarts from the other's end value, so pressing mid-grow makes
		// the blade jump to full width and then shrink.
		StopAllCoroutines();
		if (!m_LightIsOn)
		{
			m_LightIsOn = true;
			StartCoroutine("TurnOn");
		}
		else
		{
			m_LightIsOn = false;
			StartCoroutine("TurnOff");
		}
	}
	
	private IEnumerator TurnOn()
	{
		SaberLightRef.enabled = true;
		
		float dur = 0.2f;
		float t = 0f;
		
		while (t < dur)
		{
			// Scale is set before time advances, so the first frame shows 0. The assignment after
			// the loop makes the final width exactly 1 even if the last frame overshoots.
			LightRef.localScale = new Vector3(Mathf.SmoothStep(0f, 1f, t/dur),1f,1f);
			yield return null;
			t += Time.deltaTime;
		}
		
		LightRef.localScale = Vector3.one;
	}
	
	private IEnumerator TurnOff()
	{
		float dur = 0.2f;
		float t = 0f;
		
		while (t < dur)
		{
			LightRef.localScale = new Vector3(Mathf.SmoothStep(1f, 0f, t/dur),1f,1f);
			yield return null;
			t += Time.deltaTime;
		}
		
		// All axes go to zero, and the Light is disabled only after the shrink, so it stays lit
		// throughout the shrink.
		LightRef.localScale = Vector3.zero;
		SaberLightRef.enabled = false;
	}
}
