/*
 * Does nothing: its constructor and callbacks, also run in edit mode, are empty.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIRoot : MonoBehaviour 
{
	public UIRoot ()
	{
	}

	private void Awake()
	{
	}

	private void Start()
	{
	}
	
	private void Update()
	{
	}

	public void ScenePlayModeChanged()
	{
	}
}
