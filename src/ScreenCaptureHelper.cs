using UnityEngine;
using System.Collections;
using System.IO;

/// <summary>
/// Debug overlay: keys 0-9 set speed, P pauses, &gt; steps a frame, C captures; G or three touches
/// open the buttons.
/// </summary>
public class ScreenCaptureHelper : MonoBehaviour
{
	public bool StartPaused;

	bool pauseNext;
	int pauseNextGUI;
	bool takingScreen;
	int screenCount;
	bool showingGUI;
	bool showGUIAfterScreen;

	/// <summary>
	/// Chosen speed, kept apart from Time.timeScale so unpausing can restore it.
	/// </summary>
	float timeScale = 1;

	void Start()
	{
		if (StartPaused)
		{
			timeScale = 0;
			Time.timeScale = 0;
		}
	}

	void Update()
	{
		bool change = false;

		// Runs before the speed keys, so a speed key in the same frame overrides the pause.
		if (pauseNext)
		{
			pauseNext = false;
			timeScale = 0;
			change = true;
		}

		if (Input.GetKeyDown(KeyCode.Alpha0))
		{
			timeScale = 1;
			change = true;
		}
		else if (Input.GetKeyDown(KeyCode.Alpha1))
		{
			timeScale = 0.1f;
			change = true;
		}
		else if (Input.GetKeyDown(KeyCode.Alpha2))
		{
			timeScale = 0.2f;
			change = true;
		}
		else if (Input.GetKeyDown(KeyCode.Alpha3))
		{
			timeScale = 0.3f;
			change = true;
		}
		else if (Input.GetKeyDown(KeyCode.Alpha4))
		{
			timeScale = 0.4f;
			change = true;
		}
		else if (Input.GetKeyDown(KeyCode.Alpha5))
		{
			timeScale = 0.5f;
			change = true;
		}
		else if (Input.GetKeyDown(KeyCode.Alpha6))
		{
			timeScale = 0.6f;
			change = true;
		}
		else if (Input.GetKeyDown(KeyCode.Alpha7))
		{
			timeScale = 0.7f;
			change = true;
		}
		else if (Input.GetKeyDown(KeyCode.Alpha8))
		{
			timeScale = 0.8f;
			change = true;
		}
		else if (Input.GetKeyDown(KeyCode.Alpha9))
		{
			timeScale = 0.9f;
			change = true;
		}

		if (change)
		{
			// change the timescale if any of the keys were pressed
			Time.timeScale = timeScale;
		}

		if (Input.GetKeyDown(KeyCode.P))
		{
			// pause key
			Time.timeScale = Time.timeScale > 0 ? 0 : timeScale;
		}

		if (Input.GetKeyDown(KeyCode.G) || Input.touchCount == 3)
		{
			// show GUI opened state
			showingGUI = true;
		}

		if (Input.GetKeyDown(KeyCode.Greater))
		{
			// allow an individual frame to advance, to allow stepping forward one frame at a time
			pauseNext = true;
			Time.timeScale = 1;
		}

		if (Input.GetKeyDown(KeyCode.C))
		{
			// take screenshot
			if (!takingScreen)
			{
				takingScreen = true;
				screenCount++;
				// Only one keyboard capture runs at a time.
				StartCoroutine("takeScreen", "screen_" + screenCount + ".png");
			}
		}

		// this portion of code is run when the step forward button of the GUI is used
		if (pauseNextGUI > 0)
		{
			// The step button sets 2 in OnGUI, so the pause lands on the second Update after the
			// click.
			pauseNextGUI--;
			if (pauseNextGUI == 0)
			{
				Time.timeScale = 0;
			}
		}
	}

	void OnGUI()
	{
		// only show when G is pressed
		if (!showingGUI)
		{
			return;
		}

		// show a quick UI to make taking screens easier
		int w = Screen.width;
		int h = Screen.height;
		int gridSize = (int)(h * 0.05f);

		// Width 1200 gives 75-pixel speed buttons, the ten ending at 750.
		float x = w * 0.75f / 12;

		for (int i=0;i<10;i++)
		{
			float val = (i + 1) * 0.1f;
			GUI.color = val == timeScale ? Color.green : Color.white;
			if (GUI.Button(new Rect(i * x, 0, x, gridSize), ((i + 1) * 10) + "%"))
			{
				// set the timescale
				timeScale = val;
				Time.timeScale = timeScale;
			}
		}

		// Four buttons fill the right quarter; width 1200 gives 75 pixels each, from 900.
		x = (int)(w * 0.25f) / 4f;

		GUI.color = Color.white;
		if (GUI.Button(new Rect(w-x*4, 0, x, gridSize), ">"))
		{
			// allow a frame to pass, then pause it
			pauseNextGUI = 2;
			Time.timeScale = 1;
		}

		GUI.color = Time.timeScale == 0 ? Color.green : Color.white;
		if (GUI.Button(new Rect(w-x*3, 0, x, gridSize), "P"))
		{
			// pause/unpause
			Time.timeScale = Time.timeScale > 0 ? 0 : timeScale;
		}

		GUI.color = Color.white;
		if (GUI.Button(new Rect(w-x*2, 0, x, gridSize), "C"))
		{
			// capture a screen
			showGUIAfterScreen = true;
			// Hidden so it stays out of the capture; takeScreen reopens it.
			showingGUI = false;
			takingScreen = true;
			screenCount++;
			StartCoroutine("takeScreen", "screen_" + screenCount + ".png");
		}

		GUI.color = Color.white;
		if (GUI.Button(new Rect(w-x*1, 0, x, gridSize), "X"))
		{
			// close UI
			showingGUI = false;
		}
	}

	IEnumerator takeScreen(string filename)
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		Debug.Log("capturing screen to : " + Application.persistentDataPath + "/");
		
		Application.CaptureScreenshot(filename);

		string path = Application.persistentDataPath + "/" + filename;

		// wait for file to appear, or 30 seconds
		int frame = 0;
		int framesToWaitFor = 300; // wait 5 seconds for capture
		// At 60 frames per second this allows 30 * 60 = 1800 frames.
		if (Application.targetFrameRate > 15)
		{
			// wait 30 seconds for capture
			framesToWaitFor = 30 * Application.targetFrameRate;
		}

		while (!File.Exists(path) && frame < framesToWaitFor)
		{
			yield return null;
			frame++;
		}

		long size = 0;
		// Done once the length is unchanged between two frames.
		while (File.Exists(path)) // wait for the image to have finished writing
		{
			FileInfo fileInfo = new FileInfo(path);
			if (fileInfo.Exists)
			{
				if (size == fileInfo.Length)
				{
					break;
				}
				size = fileInfo.Length;
			}
			yield return null;
		}

		takingScreen = false;

		if (showGUIAfterScreen)
		{
			showGUIAfterScreen = false;
			showingGUI = true;
		}
	}
}
