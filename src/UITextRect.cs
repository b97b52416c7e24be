using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UITextRect : UIQuadBuilder
{
	public UIFont FontRef;
	public string Text = "test text.";
	public float TextScale = 1.0f;					
	public bool ShrinkToFit;						
	public bool WrapText;							
	public Color TextColor = Color.white;			
											
	public float LineSpacingAdjustment = 1.0f;		
													
	public float CharacterSpacingAdjustment = 1.0f;	
	public float CharacterPadding;					
													
													
	public TextAlignment Alignment;					
	public TextAnchor Anchor;						

	// Text state commands
	private Stack<TextState> StateStack = new Stack<TextState>();


	#region MONOBEHAVIOUR OVERRIDES

	// Monobehaviour overrides
	public void OnEnable()
	{
		if (FontRef != null)
			FontRef.RegisterTextRect(this);

		markDirty();
	}

	public void OnDisable()
	{
		if (FontRef != null)
			FontRef.UnregisterTextRect(this);
	}

	public void OnDestroy()
	{
		destroyMesh();

		if (FontRef != null)
			FontRef.UnregisterTextRect(this);
	}

	#endregion


	#region UIQUADBUILDER OVERRIDES


	protected override void OnInit()
	{
		if (FontRef != null)
			FontRef.RegisterTextRect(this);
	}


	protected override void OnMarkDirty()
	{
		if (FontRef != null)
		{
			// Glyphs must be in the font texture before rebuildQuads asks for their character
			// info, so every character of Text is requested here, tags included.
			FontRef.UnityFontRef.RequestCharactersInTexture(Text);

			// Requesting characters can rebuild the dynamic font's atlas, so the texture is
			// re-read after the request rather than kept from an earlier one.
			renderer.sharedMaterial.mainTexture = FontRef.UnityFontRef.material.mainTexture;
		}
	}

	protected override void rebuildQuads()
	{
		if (FontRef == null)
			return;

		Vector2 pos = Vector2.zero;
		Vector2 max = Vector2.zero;

		string msg = Text;

		List<float> lineWidths;
		// Measured at TextScale, not printScale, so lineWidths and sizeRect stay in unshrunk
		// units; the alignment offsets below divide by TextScale for the same reason.
		Rect sizeRect = measureString(msg, TextScale, out lineWidths);

		float printScale = TextScale;

		// Were we asked to wrap the text?  If so, we need to do that now.
		if (WrapText)
		{
			// Shrink the scale so we can fit.  This is different than just shrinking the mesh.
			// This will adjust the size of the characters and send the wrap code the shrunk
			// version.  Otherwise, we could still have clipping
			if (ShrinkToFit)
				printScale = findScaleToFit(Text, printScale, Width, Height);

			// Adds newlines as the string is wrapped to fit.
			wrapString(Text, printScale, Width, Height, out msg);

			// Re-measure
			sizeRect = measureString(msg, TextScale, out lineWidths);
		}
		else if (ShrinkToFit)
		{
			// Just shrink the scale with no wrapping.  It will still stay on one line.

			float scaleX = 1.0f;
			// Example: a 200-wide string in a 100-wide rect gives scaleX 0.5, so the text renders
			// at half its TextScale and stays on one line.
			if (sizeRect.width > Size.x)
				scaleX = Size.x / sizeRect.width;

			float scaleY = 1.0f;
			if (sizeRect.height > Size.y)
				scaleY = Size.y / sizeRect.height;

			// The smaller of the two ratios wins so the text fits on both axes; text already
			// inside the rect keeps scale 1 and is never enlarged.
			printScale = TextScale * Mathf.Min(scaleX, scaleY);
		}

		// For anchoring, it looks much nicer to move the text rect instead of trying to push
		// it into a mesh without an isolated pivot point.  Find the anchor offsets and use those.
		Vector2 anchorOffset = getAnchorOffset(msg, printScale);

		// Manual tweaking for the alignment
		int line = 0;

		float alignOffsetX = 0.0f;
		switch (Alignment)
		{
			// Example: lines 100 and 60 wide at TextScale 2 give (50 - 30) / 2 = 10 unscaled
			// units, which printScale multiplies back when the quad is placed.
			case TextAlignment.Center: alignOffsetX = (sizeRect.width * 0.5f - lineWidths[line] * 0.5f) / TextScale; break;
			case TextAlignment.Right: alignOffsetX = (sizeRect.width - lineWidths[line]) / TextScale; break;
		}

		// Pop off any old state that was unfinished
		while (StateStack.Count > 0)
		{
			_popState();
		}

		// Build all the characters
		for (int c = 0; c < msg.Length; c++)
		{
			char ch = msg[c];

			// Special command sequence.  Render settings don't count as visual characters.
			if (ch == '<')  // Start bracket  '<'
			{
				// Leaves c on the closing '>', so the loop goes on with the first character after
				// the tag, which may open another tag.
				_processCommand(ref msg, ref c);
				continue;
			}

			// New-line!  All attributes on the first character of a line can be ignored, since
			// we explicitly center or align the text based on the tested width of the whole line.
			if (ch == '\r' || ch == '\n')  // Return (13) or new-line (10)
			{
				line++;

				// max stays zero, so every new line starts at x = 0 before its alignment offset is
				// added.
				pos.x = max.x;
				pos.y += FontRef.LineSpacing + LineSpacingAdjustment;

				switch (Alignment)
				{
					// Recomputed per line because each line has its own measured width.
					case TextAlignment.Center: alignOffsetX = (sizeRect.width * 0.5f - lineWidths[line] * 0.5f) / TextScale; break;
					case TextAlignment.Right: alignOffsetX = (sizeRect.width - lineWidths[line]) / TextScale; break;
				}
			}
			else
			{
				// Add the character quad
				CharacterInfo cinfo;
				if (!FontRef.UnityFontRef.GetCharacterInfo(ch, out cinfo))
				{
					// If not found!  Try finding a question mark to substitute.  This is
					// dumb though, because Unity doesn't have an "unknown" character from which
					// we can modify.  They should either have that, or reserve a specific
					// character to become the unknown character.
					FontRef.UnityFontRef.GetCharacterInfo('?', out cinfo);
				}

				// Pen position is in unscaled font units and is scaled only here; y runs downward
				// from the top, and CharacterPadding grows the quad equally on both sides.
				Rect destRect = new Rect((pos.x + alignOffsetX + cinfo.vert.x) * printScale + anchorOffset.x - CharacterPadding * 0.5f,
								(pos.y - cinfo.vert.y) * printScale - anchorOffset.y - CharacterPadding * 0.5f,
								cinfo.vert.width * printScale + CharacterPadding,
								-cinfo.vert.height * printScale + CharacterPadding);

				Vector2[] uvs = { Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero };

				uvs[0] = new Vector2(cinfo.uv.x, cinfo.uv.y + cinfo.uv.height);
				uvs[1] = new Vector2(cinfo.uv.x, cinfo.uv.y);
				uvs[2] = new Vector2(cinfo.uv.x + cinfo.uv.width, cinfo.uv.y + cinfo.uv.height);
				uvs[3] = new Vector2(cinfo.uv.x + cinfo.uv.width, cinfo.uv.y);

				// This will only be true when the font referenced utilizes a straight vertical style.  Unity
				// can apparently automatically detect certain fonts.
				if (cinfo.flipped)
				{
					uvs[0] = new Vector2(cinfo.uv.x + cinfo.uv.width, cinfo.uv.y);
					uvs[1] = new Vector2(cinfo.uv.x, cinfo.uv.y);
					uvs[2] = new Vector2(cinfo.uv.x + cinfo.uv.width, cinfo.uv.y + cinfo.uv.height);
					uvs[3] = new Vector2(cinfo.uv.x, cinfo.uv.y + cinfo.uv.height);
				}

				// The tangent is set only when addQuad reports success, so it never lands on a
				// quad from an earlier character.
				if (addQuad(destRect, uvs, TextColor, true))
				{
					// Add tangent value for anti-aliasing calcs in shader (remember, multiple pixel values from being on an edge = text!)  Xy is the UV offset,
					// and the Zw is the scale of the UV rect.  Need to add "padding" to it to account for opacity blending.
					float xPad = 0.2f / FontRef.FontMaterialRef.mainTexture.width;
					float yPad = 0.2f / FontRef.FontMaterialRef.mainTexture.height;

					// Min and max make the bounds hold even when the UV rect has negative width or
					// height.
					Vector4 tangent = new Vector4(Mathf.Min(cinfo.uv.x, cinfo.uv.x + cinfo.uv.width), Mathf.Min(cinfo.uv.y, cinfo.uv.y + cinfo.uv.height), Mathf.Max(cinfo.uv.x, cinfo.uv.x + cinfo.uv.width), Mathf.Max(cinfo.uv.y, cinfo.uv.y + cinfo.uv.height));

					tangent.x -= xPad;
					tangent.y -= yPad;
					tangent.z += xPad;
					tangent.w += yPad;

					setTangentsForPreviousQuad(tangent);
				}


				// Advance
				pos.x += FontRef.CharacterSpacing + CharacterSpacingAdjustment + cinfo.width;
			} // non-newline case
		}	// c (loop character)

		// Pop off any unfinished state
		while (StateStack.Count > 0)
		{
			_popState();
		}
	}
	#endregion

	#region PUBLIC METHODS
	/// <summary>
	/// Measures a string under the current settings.
	/// </summary>
	/// <param name="s">The string to measure, which can include control tokens.</param>
	/// <param name="scale">The scale it should be rendered at.  This is usually the current TextScale.</param>
	/// <param name="lineWidths">(OUT) A list of widths for each line of the string (indexed correctly).</param>
	/// <returns>The scaled size of the string.</returns>
	public Rect measureString(string s, float scale, out List<float> lineWidths)
	{
		// Always at least one entry even for an empty string, since the last line is added after
		// the loop.
		lineWidths = new List<float>();

		Rect rv = new Rect(0, 0, 0, 0);

		if (FontRef == null)
			return rv;

		// Number of characters per line
		float pos = 0;

		// Number of lines
		float lines = 0;

		for (int c = 0; c < s.Length; c++)
		{
			char ch = s[c];

			if (ch == '<')
			{
				_skipCommand(ref s, ref c);
				// Skips tags the same way rebuildQuads processes them, so measured and drawn lines
				// line up.
				continue;
			}

			// New-line
			if (ch == '\r' || ch == '\n')
			{
				lineWidths.Add(pos*scale);
				pos = 0;
				lines += FontRef.LineSpacing + LineSpacingAdjustment;
			}
			else
			{
				CharacterInfo cinfo;
				if (!FontRef.UnityFontRef.GetCharacterInfo(ch, out cinfo))
				{
					// If not found!  Try finding a question mark to substitute.  This is
					// dumb though, because Unity doesn't have an "unknown" character from which
					// we can modify.  They should either have that, or reserve a specific
					// character to purpose for such a thing.
					FontRef.UnityFontRef.GetCharacterInfo('?', out cinfo);
				}

				pos += FontRef.CharacterSpacing + CharacterSpacingAdjustment + cinfo.width;
				rv.width = Mathf.Max(rv.width, pos);

				// We do this as the max so if the last char has descenders, we still count them
				rv.height = Mathf.Max(rv.height, (lines - cinfo.vert.y - cinfo.vert.height));
			}
		}

		// Add the last line
		lineWidths.Add(pos*scale);

		rv.width *= scale;
		rv.height *= scale;

		return rv;
	}

	public Rect measureString(string s)
	{
		List<float> junk;
		return measureString(s, TextScale, out junk);
	}

	/// <summary>
	/// Wraps a given string to fit into a specific width and height, based on current font settings.
	/// The wrapped string is returned via an out parameter.
	/// </summary>
	/// <param name="s">Text string to wrap (may contain control tokens)</param>
	/// <param name="scale">Scale of the font being used</param>
	/// <param name="wrapWidth">Maximum width for 1 line of the string unless the string forces a linebreak</param>
	/// <param name="wrapHeight">Maximum height the wrapped string may take up</param>
	/// <param name="wrappedString">(OUT) The string with line breaks added</param>
	/// <returns>True if the string will fit into the given size, false otherwise</returns>
	public bool wrapString(string s, float scale, float wrapWidth, float wrapHeight, out string wrappedString)
	{
		wrappedString = string.Empty;

		if (FontRef == null)
			return false;

		float lineWidth = 0.0f;
		float lineHeight = 0.0f;

		float wordWidth = 0.0f;
		float wordHeight = 0.0f;
		string currentWord = string.Empty;

		// Tags are copied into the output unchanged and take no width; a word pending before a tag
		// is flushed without a wrap check.
		for (int c = 0; c < s.Length; c++)
		{
			char ch = s[c];

			// We track the total size of the word too, which allows us to wrap it as we go if we overflow.
			if (ch == '<')
			{
				int originalC = c;

				_skipCommand(ref s, ref c);

				// The copy runs through the index _skipCommand leaves, the tag's '>' (or the lone
				// '<' of an unfinished tag).
				wrappedString += currentWord + s.Substring(originalC, c + 1 - originalC);

				// The flushed word's width counts toward the line, but wordHeight is not cleared,
				// so descenders still count at the end.
				lineWidth += wordWidth;

				currentWord = string.Empty;
				wordWidth = 0.0f;

				continue;
			}

			// Return/linebreak causes immediate break because we know we're at the end of a line.
			if (ch == '\r' || ch == '\n')
			{
				lineWidth = 0.0f;
				// A forced break moves down a full scaled line.
				lineHeight += (FontRef.LineSpacing + LineSpacingAdjustment) * scale;

				wrappedString += currentWord + "\n";
				currentWord = string.Empty;

				wordWidth = 0.0f;
				wordHeight = 0.0f;
			}
			else
			{
				CharacterInfo cinfo;
				if (!FontRef.UnityFontRef.GetCharacterInfo(ch, out cinfo))
				{
					// If not found!  Try finding a question mark to substitute.  This is
					// dumb though, because Unity doesn't have an "unknown" character from which
					// we can modify.  They should either have that, or reserve a specific
					// character to purpose for such a thing.
					FontRef.UnityFontRef.GetCharacterInfo('?', out cinfo);
				}

				// Line wordWidth (don't add character spacing on l/r edges)
				currentWord += ch;
				wordWidth += (FontRef.CharacterSpacing + CharacterSpacingAdjustment + cinfo.width) * scale;

				// We should be doing this with the max height of the WORD, but we don't yet know the height of the whole word,
				// so we have to do it with each character.
				float charHeight = ((-cinfo.vert.y - cinfo.vert.height) * scale) - ((FontRef.LineSpacing + LineSpacingAdjustment) * scale);
				wordHeight = Mathf.Max(wordHeight, charHeight);

				// The break goes before the current word; a single word wider than wrapWidth is
				// never split and overflows its line.
				if (lineWidth > 0.0f && lineWidth + wordWidth > wrapWidth)
				{
					lineWidth = 0.0f;
					lineHeight += (FontRef.LineSpacing + LineSpacingAdjustment)* scale;

					// lineWidth is cleared but the word's width is not added back, so the line
					// after a wrap starts short by that word's width.
					wrappedString += "\n";
				}

				// If the break point hits, or the word has been wrapped and is now totally on a single line, move us to the next line
				if ((FontRef.WrapStyle == UIFont.WordWrapStyle.Standard && (ch == ' ' || ch == '-')) || (FontRef.WrapStyle == UIFont.WordWrapStyle.PerCharacter))
				{
					// Under PerCharacter every character is its own word, so a break can land
					// between any two characters.
					wrappedString += currentWord;

					lineWidth += wordWidth;
					currentWord = string.Empty;

					wordWidth = 0.0f;
				}
			} // non-newline case
		}	// loop on character c

		// Add whatever word remains
		wrappedString += currentWord;

		// Add to line height with the last line.  The final height of the string must include room for
		// the overhang of descenders (which if not present, adds unnecessary height, which is why we measure
		// char by char)
		lineHeight += ((FontRef.LineSpacing + LineSpacingAdjustment) * scale) + wordHeight;

		// Only the height is compared; width can still overflow if one word is wider than
		// wrapWidth.
		return lineHeight <= wrapHeight;
	}

	/// <summary>
	/// Given the base scale with which this string should render at and a desired wrap size, this checks to see if the
	/// string fits at that scale, and if not reduces the scale and tries again.  So, the scale of the text will progressively
	/// be reduced until it fits into the wrap rect.
	/// </summary>
	/// <param name="text">Text string to fit</param>
	/// <param name="scale">Starting scale</param>
	/// <param name="wrapWidth">Maximum line width</param>
	/// <param name="wrapHeight">Maximum height</param>
	/// <returns>The scale at which the wrapped string fits</returns>
	private float findScaleToFit(string text, float scale, float wrapWidth, float wrapHeight)
	{
		// We'll reduce this by 1% until it finally fits in the rect
		float SHRINK_FACTOR = 0.99f;

		// Test against the rect, which the wrap function handles the dimension/metric conversion internally.
		string wrappedString;
		// Loops until the height fits; no scale fits an empty wrapHeight, which keeps the
		// starting scale.
		while (wrapHeight > 0.0f && !wrapString(text, scale, wrapWidth, wrapHeight, out wrappedString))
		{
			// Example: after 69 passes the scale is about 0.5 of where it started, since 0.99 to
			// the 69th is about 0.50.
			scale *= SHRINK_FACTOR;
		}

		return scale;
	}

	/// <summary>
	/// Returns the anchor offset for a specific string using the current rect's anchor mode (in local space).  The returned
	/// values will be where the div will have to be shifted to achieved the desired anchor.  This is due to the fact that
	/// the div's transform is the anchor, so we must meausre the actual text that we're included within our div to properly
	/// calculate this.
	/// </summary>
	/// <param name="t">Text string to measure</param>
	/// <param name="scale">Scale the text is rendered at</param>
	/// <returns>The offset to apply to the text</returns>
	public Vector2 getAnchorOffset(string t, float scale)
	{
		List<float> lineWidths = new List<float>();

		// We use the default as the initial values here.  We'll then overwrite the needed dimensions.
		Vector2 anchorOffset = Vector2.zero;
		Rect msg = measureString(t, scale, out lineWidths);
		Rect box = getSizeRect();

		// Horizontal
		if (Anchor == TextAnchor.MiddleCenter || Anchor == TextAnchor.UpperCenter || Anchor == TextAnchor.LowerCenter)
			anchorOffset.x = (msg.width * -0.5f) + (box.width * 0.5f);

		if (Anchor == TextAnchor.MiddleRight || Anchor == TextAnchor.UpperRight || Anchor == TextAnchor.LowerRight)
			anchorOffset.x = (msg.width * -1.0f) + box.width;

		// Vertical
		if (Anchor == TextAnchor.MiddleLeft || Anchor == TextAnchor.MiddleCenter || Anchor == TextAnchor.MiddleRight)
			anchorOffset.y = (msg.height * 0.5f) - (box.height * 0.5f);

		if (Anchor == TextAnchor.LowerLeft || Anchor == TextAnchor.LowerCenter || Anchor == TextAnchor.LowerRight)
			anchorOffset.y = (msg.height * 1.0f) - box.height;

		return anchorOffset;
	}

	/// <summary>
	/// Basic convenience method for updating the text string and regenerating the mesh.
	/// </summary>
	/// <param name="newText"></param>
	public void SetText(string newText)
	{
		Text = newText;
		markDirty(true);
	}

	#endregion

	#region TEXT STATE MANIPULATION
	
	/// <summary>
	/// Reads the control sequence at the current position in the string, changes the settings accordingly and shifts
	/// the string's iteration down to the end of the control sequence marker (so it can be skipped when rendering).
	/// </summary>
	/// <param name="s"></param>
	/// <param name="i"></param>
	void _processCommand(ref string s, ref int i)
	{
		string command = _getCommand(ref s, ref i);

		// Close tag?
		if (command == "/")
		{
			_popState();
			return;
		}

		string[] parts = command.Split(new char[] {':'});

		bool pushed = false;
		// The push happens first so a recognised command has its old values saved; an unrecognised
		// one pops them back at the end.
		_pushState();

		if (parts.Length == 2)
		{
			// Color modifying commands
			if (parts[0] == "c")
			{
				// A malformed colour falls back to white rather than keeping the current colour.
				Color32 color = Color.white;

				string[] subparts = parts[1].Split(new char[] {','});
				if (subparts.Length == 3)
				{
					try
					{
						// byte.Parse throws OverflowException for values above 255, caught here like a
						// format error.
						color = new Color32(byte.Parse(subparts[0]), byte.Parse(subparts[1]), byte.Parse(subparts[2]), 255);
					}
					catch (System.SystemException e)
					{
						Debug.LogError(e.Message);
					}
				}
				else if (subparts.Length == 4)
				{
					try
					{
						color = new Color32(byte.Parse(subparts[0]), byte.Parse(subparts[1]), byte.Parse(subparts[2]), byte.Parse(subparts[3]));
					}
					catch (System.SystemException e)
					{
						Debug.LogError(e.Message);
					}
				}

				TextColor = color;
				pushed = true;
			}
			// Line Spacing modifying commands
			else if (parts[0] == "ls")
			{
				// Scale of the original attribute can be changed.
				try
				{
					// Multiplies rather than sets, so nested tags compound: "ls:2" inside "ls:2"
					// gives 4 times the spacing.
					LineSpacingAdjustment *= float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
				}
				catch (System.FormatException e)
				{
					Debug.LogError(e.Message);
				}

				pushed = true;
			}
			// Character Spacing modifying commands
			else if (parts[0] == "cs")
			{
				// Scale of the original attribuite can be changed.
				try
				{
					CharacterSpacingAdjustment *= float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
				}
				catch (System.FormatException e)
				{
					Debug.LogError(e.Message);
				}

				pushed = true;
			}
		}

		// Didn't have a command we support?  Return state we just pushed.
		if (!pushed)
			_popState();
	}

	/// <summary>
	/// Skips a command.  You must use this to skip '<' and '>' characters in the string, or else you could have double
	/// charactes rendered or off-by-one of whatever you're expecting.
	/// </summary>
	/// <param name="s"></param>
	/// <param name="i"></param>
	void _skipCommand(ref string s, ref int i)
	{
		_getCommand(ref s, ref i);
	}


	/// <summary>
	/// Gets the command under the current point in the string.  Returns it to the caller, and also
	/// modifies the i reference to the end of the command (so the caller can start looking for characters
	/// again after the command).
	/// </summary>
	/// <param name="s"></param>
	/// <param name="i"></param>
	/// <returns>The command text between the brackets, or an empty string</returns>
	string _getCommand(ref string s, ref int i)
	{
		// Find the end tag/bracket (within the string)
		int j = i + 1;
		for (j = i + 1; j < s.Length; j++)
		{
			// Means the bracket was unfinished
			if (s[j] == '<')
			{
				// Only one character is consumed, so an unclosed '<' before another '<' lets the
				// next '<' start its own command.
				return string.Empty;
			}

			if (s[j] == '>')
				break;
		}

		// If j is at the end of the string, it means we didn't find an end bracket.  Stop
		// everything, since this seems like the programmer made a mistake.
		if (j == s.Length)
		{
			// With no closing '>', i stays on the '<' and the rest of the string renders as plain
			// text.
			return string.Empty;
		}

		// Otherwise, we have our command
		int len = j - i - 1;
		string command = s.Substring(i + 1, len);

		// On the closing '>', so the caller's loop steps to the character after the tag.
		i = j;

		return command;
	}


	void _pushState()
	{
		TextState ts = new TextState();
	
		ts.LineSpacing = LineSpacingAdjustment;
		ts.CharacterSpacing = CharacterSpacingAdjustment;
		ts.TextColor = TextColor;

		StateStack.Push(ts);
	}

	bool _popState()
	{
		if (StateStack.Count > 0)
		{
			TextState ts = StateStack.Pop();

			LineSpacingAdjustment = ts.LineSpacing;
			CharacterSpacingAdjustment = ts.CharacterSpacing;
			TextColor = ts.TextColor;
		}

		// True once the stack is empty, also when there was nothing to pop.
		return (StateStack.Count == 0);
	}

	#endregion

	// Saved text settings for nested control sequences
	private class TextState
	{
		public float LineSpacing = 1.0f;
		public float CharacterSpacing = 1.0f;
		public Color TextColor = Color.white;
	}

} // UITextRect
