using UnityEngine;

/// <summary>
/// Marks the object the game's sounds are posted on. audioPitchState remembers the music pitch the
/// round was playing at (0 normal, 1 frenzy) so the pause screen can restore it on resume.
/// </summary>
public class AudioObject : MonoBehaviour
{
	public static GameObject audioObject = null;
	public static int audioPitchState = 0;
	
	void Awake()
	{
		audioObject = gameObject;
	}
}
