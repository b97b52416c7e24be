/*
 * Draws the hand sprite named by CurrentTexture each frame, and while Blinking swaps between the
 * first two names every BlinkRate seconds.
 */
using UnityEngine;

public class UITutorialFinger : MonoBehaviour
{
	public string[] HandRectNames;
	public int CurrentTexture;
	public UIImageRect HandRect;

	public bool Blinking = false;
	public float BlinkRate = 1.0f;

	private float BlinkT = 0.0f;
	private UIAtlas HandAtlas;

	// Use this for initialization
	void Start() 
	{
		HandAtlas = HandRect.Atlas;
	}
	
	// Update is called once per frame
	void Update() 
	{
		if( HandRectNames != null )
		{
			HandRect.SetAtlasAndRect( HandAtlas, HandRectNames[ CurrentTexture ], false );
			HandRect.markDirty( false );
		}

		if( Blinking )
		{
			// Clamping lets BlinkT reach BlinkRate exactly, so the equality check fires.
			BlinkT = Mathf.Clamp( BlinkT + Time.deltaTime, 0.0f, BlinkRate );
			if( BlinkT == BlinkRate )
			{
				CurrentTexture = ( CurrentTexture == 0 ) ? 1 : 0;
				BlinkT = 0.0f;
			}
		}
	}
}
