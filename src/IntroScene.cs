/*
 * Waits three frames, then loads the "Main" scene asynchronously while spinning LoadingTransform
 * about its own z axis until the load completes.
 */
using UnityEngine;
using System.Collections;

public class IntroScene : MonoBehaviour
{
	public Transform LoadingTransform;
	
	// Use this for initialization
	void Start ()
	{
		StartCoroutine("Intro");
	}

	public IEnumerator Intro()
	{
		yield return null;
		yield return null;
		yield return null;
		
		AsyncOperation op = Application.LoadLevelAsync("Main");
		while(!op.isDone)
		{
			// Capping the step at 0.05 s keeps a long loading stall from jumping the spinner,
			// which turns 360 degrees per second of capped time.
			float elapsed = Mathf.Min(Time.deltaTime,0.05f);
			LoadingTransform.Rotate(new Vector3(0.0f,0.0f, -360.0f* elapsed), Space.Self);
			yield return null;
		}
	}
}
