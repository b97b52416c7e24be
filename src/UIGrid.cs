/*
 * Divides the sibling UIRect into square cells whose size is its width or height split into
 * Divisions, depending on GridBasis. The same cell size drives the editor gizmo lines and the
 * snapping helpers, which round positions in this transform's local space, and sizes, to whole
 * cells.
 */
using UnityEngine;


/// <summary>
/// UIGrid
/// 
/// Assumes we're using a Camera ortho, and for visualization purposes our card is axis-Aligned to the camera.
/// 
/// </summary>
public class UIGrid : MonoBehaviour {
	
	public UICommon.DimensionBasis GridBasis;
	public bool DrawGrid = false;
	public int Divisions = 10;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Example: with width as the basis, a rect 300 wide and Divisions 10 give 30 units per cell.
	/// Without a UIRect the result is 0.
	/// </summary>
	protected float getDivSize()
	{
		float divSize = 0.0f;

		UIRect r = GetComponent<UIRect>();
		if( r == null ) {return divSize;}

		switch( GridBasis ) {
		case UICommon.DimensionBasis.Width: divSize = r.Size.x / Divisions; break;
		case UICommon.DimensionBasis.Height: divSize = r.Size.y / Divisions; break;
		}
		return divSize;
	}

	// for editor use
	void OnDrawGizmos()
	{
		if( !DrawGrid ) { return; }
		
		UIRect r = GetComponent<UIRect>();
		if( r == null ) {return;}

		int xDivs = 0;
		int yDivs = 0;
		float divSize = 0.0f;

		Gizmos.color = new Color( 0.8f, 0.5f, 0.5f, 1.0f );
		switch( GridBasis ) {
			// The other axis gets enough cells to cover it: a height of 100 with cells of 30 gives
			// CeilToInt(3.33) = 4.
			case UICommon.DimensionBasis.Width: divSize = r.Size.x / Divisions; xDivs = Divisions; yDivs = Mathf.CeilToInt( r.Size.y / divSize ); break;
			case UICommon.DimensionBasis.Height: divSize = r.Size.y / Divisions; yDivs = Divisions; xDivs =  Mathf.CeilToInt( r.Size.x / divSize );break;
		}

		Vector2 Pivot = r.getPivotAnchorOffset();
		// Index 0 would lie on the rect's left or top edge, so lines start at 1. Each line runs
		// from the pivot-derived top left along negative y.
		for( int i = 1; i < xDivs; i++ ) {
			Gizmos.DrawLine(
				r.transform.TransformPoint(new Vector3(Pivot.x + i * divSize ,-Pivot.y,0.0f)),
				r.transform.TransformPoint(new Vector3(Pivot.x + i * divSize ,-r.Size.y-Pivot.y,0.0f))
				);
		}

		for( int i = 1; i < yDivs; i++ ) {
			Gizmos.DrawLine(
				r.transform.TransformPoint(new Vector3(Pivot.x,i*-divSize-Pivot.y,0.0f)),
				r.transform.TransformPoint(new Vector3(Pivot.x + r.Size.x,i*-divSize-Pivot.y,0.0f))
				);
		}
	}

	public Vector3 snapInWorldSpace( Vector3 pos )
	{
		pos = this.transform.InverseTransformPoint(pos);

		float divSize = getDivSize();

		// Example: with cells of 30, local x 44 rounds to 1 cell, giving 30, and x 46 rounds to 2
		// cells, giving 60. z is kept.
		int xSnapped = Mathf.RoundToInt( pos.x / divSize );
		int ySnapped = Mathf.RoundToInt( pos.y / divSize );
		pos = new Vector3(xSnapped * divSize, ySnapped * divSize, pos.z );

		return this.transform.TransformPoint(pos);
	}
	public Vector3 snapSize( Vector2 size )
	{
		float divSize = getDivSize();
		int xSnapped = Mathf.RoundToInt( size.x / divSize );
		int ySnapped = Mathf.RoundToInt( size.y / divSize );
		return new Vector2( xSnapped*divSize, ySnapped*divSize );
	}

}
