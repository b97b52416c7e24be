using UnityEngine;

public class ButtonLoadLevel : MonoBehaviour {

	public string levelToLoad = "level";
	
	// Use this for initialization
	void Start () {

	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void OnButtonPress( object b )
	{
		// The handler parameter is unused; any press loads the named scene.
		Application.LoadLevel( levelToLoad );

	}
}
