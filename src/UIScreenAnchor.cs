using UnityEngine;
using System.Collections;

public class UIScreenAnchor : MonoBehaviour {
	
	public Camera UICameraRef;
	UIRect mRect;

	public bool UpdateCheckEnabled;
	public float UpdateCheckSecondsBetweenCheck = 1.0f;

	// Use this for initialization
	public void Start () {
		Recalculate();
		if( UpdateCheckEnabled ) {
			StartCoroutine( "UpdateCheck" );
		}
	}
	
	// Update is called once per frame
	public void Update () {
	}

	/// <summary>
	/// Polls rather than reacting to resize events; a change is seen up to
	/// UpdateCheckSecondsBetweenCheck seconds late.
	/// </summary>
	System.Collections.IEnumerator UpdateCheck()
	{
		int width = Screen.width;
		int height = Screen.height;
		for(;;)
		{
			if( width != Screen.width || height != Screen.height )
			{
				width = Screen.width;
				height = Screen.height;
				Recalculate();
			}
			yield return new WaitForSeconds(UpdateCheckSecondsBetweenCheck);
		}
	}

	public void Recalculate()
	{
		if( mRect == null ) {
			mRect = GetComponent<UIRect>();
		}
		if( mRect )	{
			
			float aspect = (float)Screen.width / Screen.height;
			float height = mRect.Height;
			// Height is held fixed and width follows the screen aspect, e.g. height 10 on a
			// 1920x1080 screen gives width about 17.8.
			float width = aspect * height;
			
			if( width != mRect.Width ) {
				mRect.setSize( new Vector2(width,height),true);

				if( UICameraRef != null ) {
					
					// Half the rect height, so the camera shows exactly the rect's height.
					UICameraRef.orthographicSize = height * 0.5f;

				}			
			}

			if( UICameraRef )
			{	
				
				// Centers the camera on the rect: the pivot offset (y down) gives the top left
				// corner, then half width right and half height down.
				Vector3 CamPos = mRect.transform.position + new Vector3(mRect.getPivotAnchorOffset().x, -mRect.getPivotAnchorOffset().y,0.0f );
				CamPos += new Vector3( mRect.Width * 0.5f, mRect.Height * -0.5f, 0.0f );
				// Keeps the camera's own depth so it stays in front of the UI plane.
				CamPos.z = UICameraRef.transform.position.z;
				UICameraRef.transform.position = CamPos;
			}
						

		}
	}
}
