/*
 * Scrolls a view's children by dragging, with flick inertia and a springy pull back when content
 * passes its padded edges. A pressed finger is only remembered as pending; once it moves more than
 * DragThreshold it takes over and its stay events set ScrollVelocity. Update moves every child by
 * velocity times frame time, decays it, applies edge rules to the children's bounds from
 * getScrollRect, then _refresh shows only children overlapping the view and OnScroll goes to
 * Target and this GameObject. Positions are kept with y negated, and deltas are flipped back
 * before use.
 */
using UnityEngine;

public class UIScrollView : UIWidgetBase, IInputHandler
{
    public enum MovementDirection
    {
        LeftRight = 0x1,
        UpDown = 0x2,
    }

    /// <summary>
    /// Bitmask of MovementDirection values; the default 3 allows both axes, and a cleared bit
    /// zeroes that axis of the drag and skips its edge checks.
    /// </summary>
    public int AllowedMovement = (int)(MovementDirection.LeftRight | MovementDirection.UpDown);
    /// <summary>
    /// Distance in local units the pending finger must travel from its press position before the
    /// drag starts.
    /// </summary>
    public float DragThreshold = 2.0f;

    /// <summary>
    /// x is the margin kept at the left and right edges, y at the top and bottom.
    /// </summary>
    public Vector2 ScrollPadding = new Vector2(15.0f, 10.0f);

    public UIScrollView()
    {

    }

    #region Interface: IInputHandler
    #region Interface: IInputHandler (write)
    bool IInputHandler.acceptFingerDown(int id, Vector3 localPos)
    {
        localPos.y = -localPos.y;
        // Only the first finger becomes pending; later presses are neither tracked nor blocked.
        if (PendingFinger == NO_FINGER)
        {
            PendingFinger = id;
            ScrollPrevPos = localPos;
        }

        return false; //let this pass through
    }

    bool IInputHandler.acceptFingerEntered(int id, Vector3 localPos)
    {
        localPos.y = -localPos.y;
        if (id == PendingFinger)
        {
            // Example: with DragThreshold 2, a finger pressed at (10, 10) and reported at (10, 13)
            // has moved 3 and starts the scroll; resetting ScrollPrevPos makes the drag begin here
            // without a jump.
            if ((localPos - ScrollPrevPos).magnitude > DragThreshold)
            {
                Scrolling = true;
                ScrollPrevPos = localPos;
                return true; //return true for beginning the scroll movement
            }
        }
        return false; //let this pass through until we've accepted the finger
    }

    void IInputHandler.fingerStayed(int id, Vector3 localPos)
    {
        Vector3 pos;
        if (Scrolling)
        {
            // Reads the position again from the manager rather than using localPos. That result is
            // y-flipped like ScrollPrevPos, so the y delta is flipped back here.
            if (InputMgr.getLocalFingerPosition(GetComponent<UIRect>(), PendingFinger, out pos))
            {
                Vector3 deltaPos = pos - ScrollPrevPos;
                deltaPos.y = -deltaPos.y;

                if ((AllowedMovement & (int)MovementDirection.LeftRight) == 0)
                    deltaPos.x = 0;
                if ((AllowedMovement & (int)MovementDirection.UpDown) == 0)
                    deltaPos.y = 0;

                // Velocity is the last delta over the frame time, so the final stay events before
                // lift set the flick speed; 3 units in 1/60 s gives 180 units per second.
                ScrollVelocity = deltaPos / Time.deltaTime;

                ScrollPrevPos = pos;
            }
        }
    }

    bool IInputHandler.releaseFingerLeft(int id)
    {

        Vector3 pos;
        if (Scrolling)
        {
            // Repeats the stay update as the finger leaves but does not end the scroll; only
            // fingerUp, fingerStolen, OnEnable and OnDisable clear Scrolling.
            if (InputMgr.getLocalFingerPosition(GetComponent<UIRect>(), PendingFinger, out pos))
            {
                Vector3 deltaPos = pos - ScrollPrevPos;
                deltaPos.y = -deltaPos.y;

                if ((AllowedMovement & (int)MovementDirection.LeftRight) == 0)
                    deltaPos.x = 0;
                if ((AllowedMovement & (int)MovementDirection.UpDown) == 0)
                    deltaPos.y = 0;

                ScrollVelocity = deltaPos / Time.deltaTime;

                ScrollPrevPos = pos;
            }
        }

        return false; //pass through event to other things
    }

    void IInputHandler.fingerUp(int id, bool wasCancel)
    {
        // Ends the drag for any id and leaves ScrollVelocity to carry the content on as inertia.
        fingerGone();
    }

    void IInputHandler.fingerStolen(int id)
    {
        fingerGone();
    }

    GameObject IInputHandler.getGameObject()
    {
        return gameObject;
    }

    int IInputHandler.getPriority()
    {
        return Priority;
    }

    bool IInputHandler.getEnabled()
    {
        return enabled && gameObject.activeInHierarchy;
    }
    #endregion
    #endregion
    
    #region Interface: MonoBehaviour
    private void Awake()
    {
        ThisRect = GetComponent<UIRect>();
    }

    private void Start()
    {
        InputMgr = FindObjectOfType(typeof(InputManager)) as InputManager;
        if (InputMgr)
        {
            InputMgr.registerHandler(this);
        }
    }

    private void Update()
    {
        Vector3 newPos = Vector3.zero;
        // Below 0.5 the velocity is no longer applied but is kept. At 0.95 per frame, 180 units
        // per second takes about 115 frames to fall under that line, so glide time depends on
        // frame rate.
        if (ScrollVelocity.magnitude > 0.5f)
        {
            //scroll using the velocity
            newPos = ScrollVelocity * Time.deltaTime;

            ScrollVelocity *= 0.95f; //fade
        }

        //bounds/padding check
        Rect scroll_rect = getScrollRect();
        // Content whose left edge sits past the padding stops its velocity; a drag in progress
        // moves at half speed, otherwise 20% of the overshoot is recovered per frame: left edge at
        // 35 with padding 15 gives -4, then -3.2, and so on.
        if ((AllowedMovement & (int)MovementDirection.LeftRight) != 0)
        {
            //Left
            if (scroll_rect.x > ScrollPadding.x)
            {
                ScrollVelocity = Vector3.zero; //instantly max the scroll to the bounds
                if (Scrolling)
                {
                    newPos.x *= 0.5f;
                }
                else
                {
                    newPos.x += (ScrollPadding.x - scroll_rect.x) * 0.2f;
                }
            }
        }
        
        // Same rule for the right edge against the view width minus padding; content narrower than
        // that can meet both this and the left rule in one frame, and their pulls add.
        if ((AllowedMovement & (int)MovementDirection.LeftRight) != 0)
        {
            //Right
            if ((scroll_rect.x + scroll_rect.width) < (ThisRect.getSizeRect().width - ScrollPadding.x))
            {
                ScrollVelocity = Vector3.zero; //instantly max the scroll to the bounds
                if (Scrolling)
                {
                    newPos.x *= 0.5f;
                }
                else
                {
                    newPos.x += ((ThisRect.getSizeRect().width - ScrollPadding.x) - (scroll_rect.x + scroll_rect.width)) * 0.2f;
                }
            }
        }

        //Down
        if ((AllowedMovement & (int)MovementDirection.UpDown) != 0)
        {
            if (scroll_rect.y > ScrollPadding.y)
            {
                ScrollVelocity = Vector3.zero; //instantly max the scroll to the bounds
                if (Scrolling)
                {
                    newPos.y *= 0.5f;
                }
                else
                {
                    // getScrollRect works with y negated, so the pull is scaled by -0.2 to move
                    // children the right way in local space.
                    newPos.y += (ScrollPadding.y - scroll_rect.y) * -0.2f;
                }
            }
        }

        //Up
        if ((AllowedMovement & (int)MovementDirection.UpDown) != 0)
        {
            if ((scroll_rect.y + scroll_rect.height) < (ThisRect.getSizeRect().height - ScrollPadding.y))
            {
                ScrollVelocity = Vector3.zero; //instantly max the scroll to the bounds
                if (Scrolling)
                {
                    newPos.y *= 0.5f;
                }
                else
                {
                    newPos.y += ((ThisRect.getSizeRect().height - ScrollPadding.y) - (scroll_rect.y + scroll_rect.height)) * -0.2f;
                }
            }
        }


        // Moves under 0.1 units are dropped, which also stops the spring once the overshoot is
        // below 0.5 units.
        if (newPos.magnitude > 0.1f)
        {
            for (int i = 0; i < transform.childCount; ++i)
            {
                // Children are moved rather than the view, so the view's own rect and clipping
                // stay fixed.
                transform.GetChild(i).localPosition += newPos;
            }

            _refresh();

            if (Target != null)
            {
                Target.SendMessage("OnScroll", this, SendMessageOptions.DontRequireReceiver);
            }

            gameObject.SendMessage("OnScroll", this, SendMessageOptions.DontRequireReceiver);
        }
    }
    #endregion

    public void OnMarkDirty(UIRect r)
    {
        _refresh();
    }

    public void ScrollToShowItem(UIRect r, float duration, AnimationCurve interpCurve, bool interruptible)
    {
    }

    //Fcns-Private
    private void _refresh()
    {
        //get children, poll the bounds, and change the active flag depending on if they're viewable in the viewport
        for (int i = 0; i < transform.childCount; ++i)
        {
            UIRect rect = transform.GetChild(i).GetComponent<UIRect>();
            if (rect) //just sweep the UIRect children
            {
                // Children outside the view are deactivated but still reached by GetChild and
                // GetComponent, so getScrollRect keeps counting them.
                if (ThisRect.getClippingRect().Overlaps(rect.getClippingRect()))
                {
                    rect.gameObject.SetActive(true);
                    rect.markDirty(true); //ensure that the child resets its draw and event order if its hierarchical paramters are flagged as dirty
                }
                else
                {
                    rect.gameObject.SetActive(false);
                }
            }
        }
    }

    private void fingerGone()
    {
        Scrolling = false;
        PendingFinger = NO_FINGER;
    }

    private void OnEnable()
    {
        // Clears any drag and matches child visibility to current positions as soon as the view is
        // active.
        fingerGone();
        _refresh();
    }

    private void OnDisable()
    {
        fingerGone();
    }
    
    private Rect getScrollRect()
    {
        // Start values that any counted child replaces; with none counted the rect gets about
        // -199999.8 width and height.
        Vector3 min = Vector3.one * 99999.9f;
        Vector3 max = Vector3.one * -99999.9f;
        for (int i = 0; i < transform.childCount; ++i)
        {
            UIRect rect = transform.GetChild(i).GetComponent<UIRect>();
            if (rect) //just sweep the UIRect children
            {
                UIScrollViewBoundsSetting boundsSetting = rect.GetComponent<UIScrollViewBoundsSetting>();

                // Children marked ExcludeFromCalculation still scroll and get shown or hidden but
                // do not widen the bounds.
                if (boundsSetting != null && boundsSetting.CalculationSetting == UIScrollViewBoundsSetting.BoundsCalculation.ExcludeFromCalculation)
                {
                    continue;
                }

                Rect boundsRect = rect.getSizeRect();

                min.x = Mathf.Min(min.x, rect.transform.localPosition.x + boundsRect.x);
                // y is negated so the bounds share the flipped y that Update's edge checks use.
                min.y = Mathf.Min(min.y, -rect.transform.localPosition.y + boundsRect.y);

                max.x = Mathf.Max(max.x, rect.transform.localPosition.x + boundsRect.x + boundsRect.width);
                max.y = Mathf.Max(max.y, -rect.transform.localPosition.y + boundsRect.y + boundsRect.height);
            }
        }
        return new Rect(min.x, min.y, max.x - min.x, max.y-min.y);
    }

    private const int NO_FINGER = -100;

    //IInput vars
    private bool Scrolling = false;
    private int PendingFinger = NO_FINGER;
    private Vector3 ScrollPrevPos = Vector3.zero;
    /// <summary>
    /// Local units per second with y already flipped back, applied and decayed in Update.
    /// </summary>
    private Vector3 ScrollVelocity = Vector3.zero;

    //ref to this rect for bounds checking
    private UIRect ThisRect;
    private InputManager InputMgr;
}
