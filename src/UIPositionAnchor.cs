using UnityEngine;

[ExecuteInEditMode]
public class UIPositionAnchor : MonoBehaviour {
	public Vector2 UnitPosition = Vector2.zero;
	public Vector2 PixelPosition = Vector2.zero;
	private UIRect mParent;
	private UIRect mRect;
	public bool MarkDirty;


	/// <summary>
	/// we capture a reference for our parent in start, on the assumption the object doesn't change parents.
	/// </summary>
	void Start () {
		// Throws if the object has no parent transform; Start runs once, so a later reparent is
		// not picked up here.
		mParent = transform.parent.GetComponent<UIRect>();
		mRect = GetComponent<UIRect>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		_calculate();
	}

	public void RefreshNow()
	{
		_calculate();
	}

	private void _calculate()
	{
		// Retries the lookup each call, since in edit mode Start may not have run or the parent
		// may lack a UIRect.
		if( mParent == null ) {
			mParent = transform.parent.GetComponent<UIRect>();
			mRect = GetComponent<UIRect>();
		}
		if( mParent != null )
		{
			//pivot anchoring
			Vector2 TopLeftAnchor = mParent.getPivotAnchorOffset();

			// UnitPosition is a fraction of the parent's size; Y is negated because the layout
			// grows downward from the top left while Unity's Y points up.
			Vector2 newPos = TopLeftAnchor + Vector2.Scale( new Vector2( 1.0f, -1.0f ), Vector2.Scale(UnitPosition,mParent.Size)) + PixelPosition;

			if( mRect != null )
			{
				// Z is kept so draw depth set in the scene is not overwritten by the anchoring.
				mRect.transform.localPosition = new Vector3( newPos.x, newPos.y, mRect.transform.localPosition.z );
				if( MarkDirty ) {
				mRect.markDirty(false);
				}
			}
			else
			{
				transform.localPosition = new Vector3( newPos.x, newPos.y, transform.localPosition.z );
			}

		}

	}
}
