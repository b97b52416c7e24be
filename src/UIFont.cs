/*
 * Picks the Unity font for the current language from a per-language list and points the shared
 * font material at that font's texture. Text rects register here, and when any listed font
 * regenerates its texture, each registered rect is marked dirty. Setting LanguageSetting reselects
 * the font at once.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class UIFont : MonoBehaviour {

	public enum WordWrapStyle
	{
		Standard,
		PerCharacter
	}
	public WordWrapStyle WrapStyle;

	[System.Serializable]
	public class LanguageFont
	{
		[SerializeField]
		public Font font = null;
		[SerializeField]
		public string lang = string.Empty;
	}
	Font m_CurrentFont;

	public Material FontMaterialRef;
	public string FontName = "Default";

	[SerializeField]
	public List<LanguageFont> UnityFontList = new List<LanguageFont>();

	string m_LanguageSetting = "en";
	public string LanguageSetting 
	{
		get { return m_LanguageSetting; }
		set 
		{
			m_LanguageSetting = value;
			_setFont();
		}
	}

	public Color DefaultColor = Color.white;

	// multiplier of the built in font spacing
	public float CharacterSpacing = 1.0f;
	public float LineSpacing = 1.0f;

	public Font UnityFontRef { get { return m_CurrentFont; } }

	public void Awake()
	{
		_setFont();

		foreach( LanguageFont lf in UnityFontList ) {
			Font f = lf.font;
			// Each listed font is subscribed, not only the current one, and OnDestroy removes the
			// same subscriptions.
			f.textureRebuildCallback += FontTextureRegenerated;
		}
	}

	public void OnDestroy()
	{
		// The fonts are shared assets that outlive this component, so its callbacks leave with it.
		foreach( LanguageFont lf in UnityFontList ) {
			lf.font.textureRebuildCallback -= FontTextureRegenerated;
		}
	}

	private void _setFont()
	{
		// The loop does not stop at a match, so the last entry with the language wins.
		foreach( LanguageFont lf in UnityFontList ) {
			if( lf.lang == m_LanguageSetting ) {
				m_CurrentFont = lf.font;
			}
		}
		// The first entry is used only when nothing has been chosen yet.
		if( m_CurrentFont == null && UnityFontList.Count > 0 ) {
			m_CurrentFont = UnityFontList[0].font;
		}
		if( m_CurrentFont != null ) {
			FontMaterialRef.mainTexture = m_CurrentFont.material.mainTexture;
		}
	}

	public void FontTextureRegenerated()
	{
		Debug.Log("Font Texture Regenerated for font: " + this.gameObject.name );

		foreach( UITextRect r in m_TextRects ) {
			r.markDirty(true);
		}
	}
	HashSet<UITextRect> m_TextRects = new HashSet<UITextRect>();

	public void RegisterTextRect( UITextRect r ) {
		m_TextRects.Add(r);
	}

	public void UnregisterTextRect( UITextRect r ) {
		m_TextRects.Remove(r);
	}


}
