using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// UIImageRect displays a UV'ed atlas rectangle, using UIQuadBuilder
/// The Quad is displayed with appropriate size, given the parent rectangle's size values.
/// The default uv values are taken from the (optionally) referenced UIAtlasRect specified in the Atlas and rect name.
/// an optional border region will allow slicing of the UV rect into 9 parts
/// </summary>

public class UIImageRect : UIQuadBuilder
{
	public UIAtlas Atlas;	// reference
	bool HaveAtlasRect;	// In case of changing references, we keep track of wether we're setup properly, or if we need to reload.
	UIAtlasRect AtlasRect;

	
	public bool OverrideSlicing;
	public int LeftBorderPixels;
	public int RightBorderPixels;
	public int TopBorderPixels;
	public int BottomBorderPixels;
	
	public bool OverrideSliceScaling;

	public string AtlasRectName = string.Empty;
	public bool ForceAtlasMaterial = true;
	public float PixelsToUnits = 5.0f;	// for texture scaling, independent on the actual size of the rectangle.
	public Color TintColor = Color.white;

	void Awake()
	{
		SetAtlasAndRect( Atlas, AtlasRectName, false );
	}

	protected override void OnMarkDirty(){
		base.OnMarkDirty();
		SetAtlasAndRect( Atlas, AtlasRectName, false );
	}

	public void SetAtlasAndRect( UIAtlas atlas, string rectName, bool shouldMarkDirty = false )
	{
		Atlas = atlas;
		AtlasRectName = rectName;
		if( Atlas != null )
		{
			// On a miss AtlasRect becomes a default rect and HaveAtlasRect is false, so
			// rebuildQuads falls back to the material texture.
			HaveAtlasRect = Atlas.GetRect( rectName, out AtlasRect );
			if( HaveAtlasRect && ForceAtlasMaterial ) {
				this.renderer.sharedMaterial = Atlas.AtlasMaterial;	
			}
			if( shouldMarkDirty ) {
				markDirty(false);
			}
		} else {
			HaveAtlasRect = false;
		}
	}

	protected override void rebuildQuads()
	{

		// Defaults used when neither an atlas rect nor a material texture is available, so the
		// pixel divisions below do not divide by zero.
		int texHeight = 2;
		int texWidth = 2;

		float normWidth = 1.0f;
		float normHeight = 1.0f;

		//set defaults based on border sizes
		float topBorderPixels = TopBorderPixels;
		float bottomBorderPixels = BottomBorderPixels;
		float leftBorderPixels = LeftBorderPixels;
		float rightBorderPixels = RightBorderPixels;
		
		// Despite the name this multiplies pixels into units: a 4 pixel border at 5.0 becomes 20
		// units wide regardless of the rect's size.
		float PixelsToUnitsVal = PixelsToUnits;
		
		if( HaveAtlasRect )
		{

			
			texWidth = AtlasRect.Width;
			texHeight = AtlasRect.Height;
			
			normWidth = AtlasRect.NormalizedSize.x;
			normHeight = AtlasRect.NormalizedSize.y;

			if( !OverrideSlicing ) {
				//set values from bounding box
				topBorderPixels = AtlasRect.TopBorderPixels;
				bottomBorderPixels = AtlasRect.BottomBorderPixels;
				leftBorderPixels = AtlasRect.LeftBorderPixels;
				rightBorderPixels = AtlasRect.RightBorderPixels;
			}
			if( !OverrideSliceScaling ) { 
				PixelsToUnitsVal = AtlasRect.PixelsToUnits;
			}
		} else 
		{
			if( renderer && renderer.sharedMaterial ) {
				Texture t = renderer.sharedMaterial.mainTexture;
				if( t ) {
					texHeight = t.height;
					texWidth = t.width;
				}
			}
		}

		// slicing status

		List<float> Rows = new List<float>();
		List<float> NormRows = new List<float>();
		List<float> Columns = new List<float>();
		List<float> NormColumns = new List<float>();

		

		float boundTop = topBorderPixels*PixelsToUnitsVal;
		// Border as a fraction of the source rect, scaled to the atlas fraction; e.g. 8 of 32
		// pixels in a rect 0.25 tall gives 0.0625.
		float boundTop_normalized = topBorderPixels/texHeight*normHeight;
		float boundBottom = bottomBorderPixels*PixelsToUnitsVal;
		float boundBottom_normalized = bottomBorderPixels/texHeight*normHeight;
		// The center row takes whatever height the borders leave; it goes negative if the borders
		// exceed the rect height.
		float centerValue = Size.y - (boundTop + boundBottom);
		float centerValue_normalized = normHeight - (boundTop_normalized +boundBottom_normalized);

		//if there is a border to the top, add the value (which will be unit space, which is independent of the source texture size) and the normalized pixels (which is how much of the normalized space of the atlas rect to skip to set the region in the atlas)
		if( boundTop > 0 ) {
			Rows.Add( boundTop ); 
			NormRows.Add( boundTop_normalized );
		}

		//Rows in the middle are the "streaching" spots for Unity.
		//store the amount of space allocated for center portion.
		Rows.Add( centerValue );
		NormRows.Add( centerValue_normalized );

		// if there is a bottom border, store the border size, and percentage (normalized to the full image)
		if( boundBottom > 0 ) {
			Rows.Add( boundBottom );
			NormRows.Add( boundBottom_normalized );
		}

		float boundLeft_normalized = leftBorderPixels / texWidth * normWidth;
		float boundRight_normalized = rightBorderPixels / texWidth * normWidth;
		float boundLeft = leftBorderPixels * PixelsToUnitsVal;
		float boundRight = rightBorderPixels * PixelsToUnitsVal;
		centerValue = Size.x - ( boundLeft + boundRight );
		centerValue_normalized = normWidth - (boundLeft_normalized + boundRight_normalized );
		
		// add the left border if ti's greater than 0
		if( boundLeft > 0 ) {
			Columns.Add( boundLeft );
			NormColumns.Add ( boundLeft_normalized );
		}
		// always have a center... this matches what was done for rows...
		Columns.Add( centerValue );
		NormColumns.Add( centerValue_normalized );

		if( boundRight > 0 ) {
			Columns.Add( boundRight );
			NormColumns.Add( boundRight_normalized );
		}
		
		// the Quad we'll draw.
		Vector3 origin = Vector3.zero;

		// Without an atlas the UVs start at the top left of the whole texture, V = 1.
		Vector3 normView = HaveAtlasRect ? new Vector3( AtlasRect.NormalizedTopLeft.x, AtlasRect.NormalizedTopLeft.y, 0.0f ) : new Vector3( 0.0f, 1.0f,0.0f );
		float rowStartU = normView.x;

		for( int row = 0; row < Rows.Count; row++ ) {
			
			for( int col = 0; col < NormColumns.Count; col++ ) {
				
				Rect r = new Rect( origin.x, origin.y, Columns[col], Rows[row] );
				Vector2[] uvArray = new Vector2[4] { Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero };

				uvArray[0] = new Vector2( normView.x, normView.y  );
				// V decreases moving down, since the layout grows downward but UVs grow up.
				uvArray[1] = new Vector2( normView.x, normView.y - NormRows[row] );
				uvArray[2] = new Vector2( normView.x + NormColumns[col], normView.y  );
				uvArray[3] = new Vector2( normView.x + NormColumns[col], normView.y - NormRows[row]  );
				addQuad(r,uvArray,TintColor,true);
				origin.x += Columns[col];
				normView.x += NormColumns[col];
				
			}
			origin.x = 0.0f;
			// Each row restarts at the left edge in both space and UV.
			normView.x = rowStartU;

			// Y grows downward per row, matching the rect's top left layout used by addQuad.
			origin.y += Rows[row];
			normView.y -= NormRows[row];
		}

	}


}
