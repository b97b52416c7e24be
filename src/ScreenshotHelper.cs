/*
 * Builds numbered screenshot filenames from a counter kept in PlayerPrefs under a fixed key.
 */
using UnityEngine;

// A simple script that provides auto-numbering utilities for pseudo-screenshot tools

public class ScreenshotHelper : MonoBehaviour
{
	public string screenshotFilenamPrefix = "Screenshot-";

	public string GetNextScreenshotFilename( bool increment = false )
	{
		int currentFile = PlayerPrefs.GetInt( "ScreenShotIndex" , 0 );

		// The index is padded to four digits, so index 7 gives Screenshot-0007.png.
		string nextFilename = screenshotFilenamPrefix + currentFile.ToString( "0000" ) + ".png";

		// The name returned uses the index from before the increment. Without increment, repeated
		// calls return the same name.
		if ( increment )
		{
			currentFile++;
			PlayerPrefs.SetInt( "ScreenShotIndex" , currentFile );
		}

		return nextFilename;
	}

}
