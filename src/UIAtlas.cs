/*
 * Keeps named pixel rectangles of an atlas texture in a serialized asset, with their nine-slice
 * border sizes, scale and normalized texture coordinates. Lookups and updates match on Name by
 * linear search. GetRect hands back a fresh copy, so edits to the returned rect leave the stored
 * one unchanged, and SetRect writes changes back.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class UIAtlasRect
{
	public string Name = string.Empty;

	public int Left;
	public int Top;
	public int Width = 10;
	public int Height = 10;
	
	public int LeftBorderPixels;
	public int RightBorderPixels;
	public int TopBorderPixels;
	public int BottomBorderPixels;

	public float PixelsToUnits = 1.0f;
	
	public Vector2 NormalizedTopLeft = Vector2.zero;
	public Vector2 NormalizedSize = Vector2.zero;

	
	/// <summary>
	/// Copies every field except Name, so a rect can take another's data and still keep its own
	/// key.
	/// </summary>
	public void setAllButName( UIAtlasRect o )
	{
		Left = o.Left;
		Top = o.Top;
		Width = o.Width;
		Height = o.Height;
		LeftBorderPixels = o.LeftBorderPixels;
		RightBorderPixels = o.RightBorderPixels;
		TopBorderPixels = o.TopBorderPixels;
		BottomBorderPixels = o.BottomBorderPixels;
		PixelsToUnits = o.PixelsToUnits;
		NormalizedTopLeft = o.NormalizedTopLeft;
		NormalizedSize = o.NormalizedSize;
	}
	public void CalculateNormalized( int texWidth, int texHeight )
	{
		// V is counted from the texture's bottom, so Top is flipped: with texHeight 256 and Top
		// 64, the top left V is 192/256 = 0.75.
		NormalizedTopLeft = new Vector2((float)Left / texWidth,(float)(texHeight-Top) / texHeight);
		NormalizedSize = new Vector2((float)Width / texWidth, (float)Height / texHeight);
	}
}


public class UIAtlas : ScriptableObject
{
	public Material AtlasMaterial;

	[SerializeField]
	List<UIAtlasRect> Rects = new List<UIAtlasRect>();



	public bool GetRect( string name, out UIAtlasRect ret )
	{
		ret = new UIAtlasRect();

		// linear search...
		for( int i = 0; i < Rects.Count; i++ ) {
			if( Rects[i].Name == name ) {
				ret.Name = name;
				ret.setAllButName(Rects[i]);
				return true;
			}
		}

		return false;
	}

	public void SetRect( UIAtlasRect r )
	{

		for( int i = 0; i < Rects.Count; i++ ) {
			// A matching name updates the stored entry in place, and a new name appends a new
			// object, so the caller's instance is not kept in the list.
			if( Rects[i].Name == r.Name ) {
				UIAtlasRect rect = Rects[i];
				rect.setAllButName(r);
				return;
			}
		}

		UIAtlasRect newRect = new UIAtlasRect();
		newRect.Name = r.Name;
		newRect.setAllButName(r);
		Rects.Add(newRect);
	}
	public void Remove( string name )
	{
		for( int i = 0; i < Rects.Count; i++ ) {
			if( Rects[i].Name == name ) {
				Rects.RemoveAt(i);
				break;
			}
		}
	}

	public string[] GetRectNames()
	{
		string[] names = new string[Rects.Count];
		for( int i = 0; i < Rects.Count; i++ ) {
			names[i] = Rects[i].Name;
		}
		return names;

	}
}
