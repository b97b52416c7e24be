/*
 * Holds a UI element's size and pivot anchor and passes changes down the transform hierarchy.
 * Resizing rescales the local positions and sizes of direct child UIRects by the same ratio, and
 * markDirty walks child UIRects recursively while messaging each GameObject. Geometry uses a
 * y-down rect space: getPivotAnchorOffset places the rect around the transform origin, and
 * getClippingRect intersects it with ancestors' clipping rects moved into local space.
 */
using UnityEngine;

public class UIRect : MonoBehaviour
{
	[SerializeField]
	private TextAnchor mPivotAnchor;
	public bool ForceAspect;
	public UICommon.DimensionBasis AspectBasis;
	[SerializeField]
	private Vector2 mSize = Vector2.one;
	public bool ClipsToParent = true;
	public float Aspect = 1f;

	public UIRect ()
	{
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	/// <summary>
	/// In the editor this rebuilds at once; otherwise it only sends a message to components on the
	/// same GameObject, none being required to handle it.
	/// </summary>
	public virtual void OnPivotAnchorChange()
	{
		// refresh the display
		if(Application.isEditor)
		{
			markDirty(true);
		}
		
		gameObject.SendMessage("UIRectOnPivotAnchorChange", this, SendMessageOptions.DontRequireReceiver);
	}

	public virtual void OnClipsToParentChange()
	{
		// refresh the display
		if(Application.isEditor)
		{
			markDirty(true);
		}

		gameObject.SendMessage("UIRectOnClipsToParentChange", this, SendMessageOptions.DontRequireReceiver);
	}

	public Vector2 Size
	{
		get
		{
			return mSize;
		}		
	}

	/// <summary>
	/// prevSize is kept so children scale by the old-to-new ratio, taken after any forced aspect is
	/// applied.
	/// </summary>
	public void setSize(Vector2 size, bool scaleChildren = true)
	{
		Vector2 prevSize = mSize;
		mSize = size;		

		if(ForceAspect)
		{
			mSize = UICommon.Utils.forceAspect(mSize, Aspect, AspectBasis);
		}

		if(scaleChildren)
		{
			for(int i = 0; i < transform.childCount; i++)
			{
				UIRect child = transform.GetChild(i).GetComponent<UIRect>();
				if(child)
				{
					child.parentSizeChanged(prevSize, mSize);
				}
			}
		}		

		// Marks this rect and its children dirty for deferred rebuilds; the size message is sent
		// only while playing.
		markDirty(false);

		if(Application.isPlaying)
		{
			gameObject.SendMessage("UIRectOnSizeChange", this, SendMessageOptions.DontRequireReceiver);
		}
	}

	public float Width
	{
		get
		{
			return Size.x;
		}
	}

	public void setWidth(float width, bool scaleChildren = true)
	{
		setSize(new Vector2(width, Size.y), scaleChildren);
	}

	public float Height
	{		
		get
		{
			return Size.y;
		}
	}

	public void setHeight(float height, bool scaleChildren = true)
	{
		setSize(new Vector2(Size.x, height), scaleChildren);
	}

	public virtual void parentSizeChanged(Vector2 prevSize, Vector2 newSize)
	{		
		// Normalizes position by the old size and scales it by the new: local x 50 with width
		// going from 100 to 200 becomes 100. Both old sizes are divisors, so they must be nonzero.
		Vector3 newPos = new Vector3(transform.localPosition.x / prevSize.x, transform.localPosition.y / prevSize.y, transform.localPosition.z);
		transform.localPosition = Vector3.Scale(newPos, new Vector3(newSize.x, newSize.y, 1f)); 

		// Size gets the same ratio, so width 40 becomes 80, and setSize carries it on to this
		// rect's children.
		setSize(Vector2.Scale(this.Size, new Vector3(newSize.x / prevSize.x, newSize.y / prevSize.y)), true);
	}

	public TextAnchor PivotAnchor
	{
		get
		{
			return mPivotAnchor;
		}

		set
		{
			mPivotAnchor = value;
			OnPivotAnchorChange();
		}
	}

	public virtual void markDirty (bool rebuildImmediate = false)
	{
		// Only direct children with a UIRect are marked; each continues the walk, so a child
		// without one ends that branch.
		for(int i = 0; i < transform.childCount; i++)
		{
			UIRect child = transform.GetChild(i).GetComponent<UIRect>();
			if(child)
			{
				child.markDirty(rebuildImmediate);
			}
		}

		gameObject.SendMessage("OnMarkDirty", this, SendMessageOptions.DontRequireReceiver);
	}
	
	public Rect getClippingRect()
	{		
		Vector2 offset = getPivotAnchorOffset();
		Rect clip = new Rect(offset.x, offset.y, Size.x, Size.y);
		
		if(ClipsToParent && transform.parent != null)
		{			
			UIRect parent = transform.parent.GetComponent<UIRect>();
			if(parent)
			{
				Rect parentClip = parent.getClippingRect();
				// Moves the parent's rect into this object's space; y is added because transform y
				// points up and rect y down, so at local (30,-20) a parent clip at (0,0) becomes
				// (-30,-20).
				parentClip.x -= transform.localPosition.x;
				parentClip.y += transform.localPosition.y;

				clip = clipRect(clip, parentClip);
			}			
		}

		return clip;
	}

	public Rect getSizeRect()
	{		
		Rect size = new Rect(0f, 0f, Size.x, Size.y);
		return size;
	}
	
	/// <summary>
	/// Trims each edge lying outside clippingRect: (-10,0,50,50) against (0,0,30,100) becomes
	/// (0,0,40,50), then (0,0,30,50).
	/// </summary>
	public Rect clipRect(Rect rect, Rect clippingRect)
	{
		if(rect.x < clippingRect.xMin)
		{
			float delta = clippingRect.xMin - rect.x;
			rect.x += delta;
			rect.width -= delta;
		}
		
		// clip to right
		if(rect.x + rect.width > clippingRect.xMax)
		{
			float delta = (rect.x + rect.width) - clippingRect.xMax;
			rect.width -= delta;
		}
		
		// clip to top
		if(rect.y < clippingRect.yMin)
		{
			float delta = clippingRect.yMin - rect.y;
			rect.y += delta;
			rect.height -= delta;
		}
		
		// clip to bottom
		if(rect.y + rect.height > clippingRect.yMax)
		{
			float delta = (rect.y + rect.height) - clippingRect.yMax;
			rect.height -= delta;
		}
		
		return rect;
	}

	/// <summary>
	/// Left and upper anchors keep 0, center and middle use half the size, and right and lower use
	/// the full size; MiddleCenter on 100x40 gives (-50,-20).
	/// </summary>
	public Vector2 getPivotAnchorOffset()
	{
		Vector2 offset = Vector2.zero;

		Rect modified = getSizeRect();

		if(mPivotAnchor == TextAnchor.LowerCenter || mPivotAnchor == TextAnchor.MiddleCenter || mPivotAnchor == TextAnchor.UpperCenter)
		{
			offset.x = modified.width * -0.5f;
		}			
		if(mPivotAnchor == TextAnchor.LowerRight || mPivotAnchor == TextAnchor.MiddleRight || mPivotAnchor == TextAnchor.UpperRight)
		{
			offset.x = modified.width * -1f;
		}
		if(mPivotAnchor == TextAnchor.MiddleLeft || mPivotAnchor == TextAnchor.MiddleCenter || mPivotAnchor == TextAnchor.MiddleRight)
		{
			offset.y = modified.height * -0.5f;
		}
		if(mPivotAnchor == TextAnchor.LowerLeft || mPivotAnchor == TextAnchor.LowerCenter || mPivotAnchor == TextAnchor.LowerRight)
		{
			offset.y = modified.height * -1f;
		}

		return offset;
	}

	protected virtual void OnDrawInEditor()
	{	
	}

	/// <summary>
	/// Draws the anchored size rect in gray and, when clipping changes it, the clip rect in dark
	/// red, negating y as the mesh does.
	/// </summary>
	public void OnDrawGizmos()
	{
		// rendering area
		Gizmos.color = Color.red;
		
		Rect modified = getSizeRect();
		modified.x = getPivotAnchorOffset().x;
		modified.y = getPivotAnchorOffset().y;
		
		Rect clipRect = getClippingRect();
		if(ClipsToParent && clipRect != modified)
		{
			Gizmos.color = new Color32(100, 0, 0, 255);
			Gizmos.DrawLine(transform.TransformPoint(new Vector3(clipRect.x, -clipRect.y, 0f)), transform.TransformPoint(new Vector3(clipRect.x + clipRect.width, -clipRect.y, 0f)));
			Gizmos.DrawLine(transform.TransformPoint(new Vector3(clipRect.x, -clipRect.y - clipRect.height, 0f)), transform.TransformPoint(new Vector3(clipRect.x + clipRect.width, -clipRect.y - clipRect.height, 0f)));
			Gizmos.DrawLine(transform.TransformPoint(new Vector3(clipRect.x, -clipRect.y, 0f)), transform.TransformPoint(new Vector3(clipRect.x, -clipRect.y - clipRect.height, 0f)));
			Gizmos.DrawLine(transform.TransformPoint(new Vector3(clipRect.x + clipRect.width, -clipRect.y, 0f)), transform.TransformPoint(new Vector3(clipRect.x + clipRect.width, -clipRect.y - clipRect.height, 0f)));
		}
		
		Gizmos.color = new Color32(160, 160, 160, 255);
		Gizmos.DrawLine(transform.TransformPoint(new Vector3(modified.x, -modified.y, 0f)), transform.TransformPoint(new Vector3(modified.x + modified.width, -modified.y, 0f)));
		Gizmos.DrawLine(transform.TransformPoint(new Vector3(modified.x, -modified.y - modified.height, 0f)), transform.TransformPoint(new Vector3(modified.x + modified.width, -modified.y - modified.height, 0f)));
		Gizmos.DrawLine(transform.TransformPoint(new Vector3(modified.x, -modified.y, 0f)), transform.TransformPoint(new Vector3(modified.x, -modified.y - modified.height, 0f)));
		Gizmos.DrawLine(transform.TransformPoint(new Vector3(modified.x + modified.width, -modified.y, 0f)), transform.TransformPoint(new Vector3(modified.x + modified.width, -modified.y - modified.height, 0f)));

		OnDrawInEditor();
	}
}
