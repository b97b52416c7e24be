/*
 * Draws a page as two side-by-side quads showing the left and right halves of the texture, and
 * folds each half according to TurnAmount. Setting TurnAmount only marks the builder dirty, so the
 * base class rebuilds on its next Update by calling rebuildQuads, which narrows, shifts and shades
 * each half. Negative values fold the right half away and positive ones the left.
 */
using UnityEngine;

public class UIPage : UIQuadBuilder
{
	private float m_TurnAmount;

	public UIPage()
	{
	}

	public float TurnAmount
	{
		get
		{
			return m_TurnAmount;
		}
		set
		{
			m_TurnAmount = value;
			markDirty(false);
		}
	}

	/// <summary>
	/// In both color arrays the first color goes on the quad's left-edge vertices and the second on
	/// its right-edge ones, so the shading runs across the page, not down it.
	/// </summary>
	protected override void rebuildQuads()
	{
		Vector2 leftListStart = Vector2.zero;
		Vector2 leftListSize = new Vector2(Size.x * 0.5f, Size.y);
		Vector2 leftUVStart = new Vector2(0, 1f);
		Vector2 leftUVSize = new Vector2(0.5f, 1f);

		Color leftTopColor = Color.white;
		Color leftBottomColor = Color.white;
		// Width and UV width shrink by the same factor, so this half is cropped rather than
		// squeezed; TurnAmount -0.75 keeps 1 + sin(-0.25π) ≈ 0.29 of it, and -1 keeps none.
		if(TurnAmount < -0.5f)
		{
			// in background front half
			leftListSize.x *= 1f - Mathf.Sin((TurnAmount + 0.5f) * Mathf.PI) * -1f;
			leftUVSize.x *= 1f - Mathf.Sin((TurnAmount + 0.5f) * Mathf.PI) * -1f;

			// Right-edge shade goes from 0.6 at TurnAmount -1 to 1 at -0.5; -0.75 gives about
			// 0.88.
			float half = Mathf.Lerp(0.6f, 1f, Mathf.Sin((TurnAmount + 1f) * Mathf.PI));

			leftBottomColor = new Color(half, half, half);
		}
		else if(TurnAmount > 0f)
		{
			// in foreground front half
			float fold = 1f - Mathf.Sin(Mathf.Min(TurnAmount + 0.5f, 1f) * Mathf.PI);

			// fold is 0 at TurnAmount 0 and 1 from 0.5 on; at 0.25 it is about 0.29, so the left
			// edge moves right by 29% while the right edge stays at the middle, squeezing the
			// unchanged UVs.
			leftListStart.x += leftListSize.x * fold;
			leftListSize.x *= 1f- fold;

			float half = Mathf.Lerp(1f, 0.4f, fold);
			float quarter = Mathf.Lerp(1f, 0.6f, fold);
			leftBottomColor = new Color(half, half, half);
			leftTopColor = new Color(quarter, quarter, quarter);
		}

		addQuad(
			new Rect(leftListStart.x, leftListStart.y, leftListSize.x, leftListSize.y), 
			new Vector2[]
			{
				new Vector2(leftUVStart.x, leftUVStart.y),
				new Vector2(leftUVStart.x, leftUVStart.y - leftUVSize.y),
				new Vector2(leftUVStart.x + leftUVSize.x, leftUVStart.y),
				new Vector2(leftUVStart.x + leftUVSize.x, leftUVStart.y - leftUVSize.y)
			}, 
			new Color[]
			{
				leftTopColor,
				leftTopColor,
				leftBottomColor,
				leftBottomColor
			},
			true
		);			

		Vector2 rightListStart = new Vector2(Size.x * 0.5f, 0f);
		Vector2 rightListSize = new Vector2(Size.x * 0.5f, Size.y);
		Vector2 rightUVStart = new Vector2(0.5f, 1f);
		Vector2 rightUVSize = new Vector2(0.5f, 1f);

		Color rightTopColor = Color.white;
		Color rightBottomColor = Color.white;
		if(TurnAmount < 0f)
		{
			// in background back half
			float fold = Mathf.Sin(Mathf.Min(Mathf.Abs(TurnAmount) + 0.5f, 1f) * Mathf.PI);
			// fold is 1 at TurnAmount 0 and 0 from -0.5 down; at -0.25 it is about 0.71, and the
			// half narrows toward its left edge with all UVs kept.
			rightListSize.x *= fold;

			float half = Mathf.Lerp(0.6f, 1f, fold);
			float quarter = Mathf.Lerp(0.4f, 1f, fold);
			rightBottomColor = new Color(half, half, half);
			rightTopColor = new Color(quarter, quarter, quarter);
		}
		else if(TurnAmount > 0.5f)
		{
			// in foreground back half
			float fold = Mathf.Sin((TurnAmount - 0.5f) * Mathf.PI);

			// Position and UV range move together, so this half is cropped from its left side;
			// TurnAmount 0.75 gives fold ≈ 0.71 and 1 collapses it to zero width.
			rightListStart.x += rightListSize.x * fold;
			rightListSize.x *= 1f - fold;

			rightUVStart.x += rightUVSize.x * fold;
			rightUVSize.x *= 1f - fold;

			float half = Mathf.Lerp(1f, 0.6f, fold);
			rightTopColor = new Color(half, half, half);
		}

		addQuad(
			new Rect(rightListStart.x, rightListStart.y, rightListSize.x, rightListSize.y), 
			new Vector2[]
			{
				new Vector2(rightUVStart.x, rightUVStart.y),
				new Vector2(rightUVStart.x, rightUVStart.y - rightUVSize.y),
				new Vector2(rightUVStart.x + rightUVSize.x, rightUVStart.y),
				new Vector2(rightUVStart.x + rightUVSize.x, rightUVStart.y - rightUVSize.y)
			}, new Color[]
			{
				rightTopColor,
				rightTopColor,
				rightBottomColor,
				rightBottomColor
			},
			true
		);
	}
}
