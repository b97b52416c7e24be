using UnityEngine;

/////////////////////////////
//  UIButton
//  ---------
//  Basic UI button.  It supports UIImageRects and UITextRect children, so it will come prefilled
//  with those.
/////////////////////////////
public class UIButton : UIWidgetBase, IInputHandler
{
	// Image and Text references (graphics) are found from children objects.  
	private UIImageRect[] ImageRects;
	private UITextRect TextRect;
	
	// Whether the button fires its command when the finger goes DOWN on the button, or when the button comes up.
	public bool Instantaneous;
	
	// Whether we have a finger on the button or not right now.
	private bool HasFinger;

	// Whether we should fire our button press event next Update()
	private bool GoFire;
	
	// Colors
	public Color NormalColor = Color.white;
	public Color PressedColor = Color.gray;
	public Color DisabledColor = Color.gray;

	// Defaults to enabled
	private bool _ButtonEnabled = true;
	
    #region IINPUTHANDLER METHODS
        bool IInputHandler.acceptFingerDown(int id, Vector3 localPos)
        {
            // A disabled button refuses the touch, so the input manager can offer it to the next
            // handler.
            if(!ButtonEnabled)
				return false;
				
            if(!HasFinger)
                gotFinger();
				
			// Hit our button area.
			return true;
        }
   

        bool IInputHandler.acceptFingerEntered(int id, Vector3 localPos)
        {
            // Fingers sliding onto the button are always refused; only a touch that starts on it
            // can press it.
            if(!ButtonEnabled)
				return false;
				
            return false;
        }
		
        void IInputHandler.fingerStayed(int id, Vector3 localPos)
        {
            if(!HasFinger)
                gotFinger();
        }

        bool IInputHandler.releaseFingerLeft(int id)
        {
            // No press is queued: a normal button fires only on release over it, and an
            // instantaneous one already fired in gotFinger.
			HasFinger = false;
			fingerGone();
			
			// Something tapped off us, but we should return false anyways since the finger wasn't on
			// the button.
			return false;
        }

        void IInputHandler.fingerUp(int id, bool wasCancel)
        {   
			// A normal button fires on release only when the finger was on it and the touch was
			// not cancelled; an instantaneous one already fired in gotFinger.
			if(!Instantaneous && HasFinger && !wasCancel)
            	GoFire = true;
            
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
            return this.enabled && gameObject.activeInHierarchy;
        }

    #endregion

	
	/**  Finds our image and text rect children.
    */
    void Awake()
    {
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			
			// Only direct children are searched and the first UITextRect found is kept, while
			// image rects are gathered from all descendants.
			if(TextRect == null)
				TextRect = child.GetComponent<UITextRect>();
		}
		
		ImageRects = GetComponentsInChildren<UIImageRect>();
    }
	
	/**  Grabs the input manager and does our initial setup.
    */
    void Start()
    {
		InputManager manager = FindObjectOfType(typeof(InputManager)) as InputManager;
        if(manager)
            manager.registerHandler(this);
			
		if(ImageRects != null)
		{
			foreach(UIImageRect rect in ImageRects)
			{
				rect.TintColor = NormalColor;
				rect.markDirty();			
			}
		}
    }
    
	/**  Sends the button press that the input callbacks queued up.
    */
    void Update()
    {
        if(GoFire)
        {
            GoFire = false;
            // Fired from Update, not from the input callback, so receivers run in the normal frame
            // loop.
            gameObject.SendMessage("OnButtonPress", this, SendMessageOptions.DontRequireReceiver);

			if(Target)
				Target.SendMessage("OnButtonPress", this, SendMessageOptions.DontRequireReceiver);
        }
    }

    #region PUBLIC ACCESSORS
	
	/// <summary>
	/// Whether this button is supposed to contain an image on it.
	/// </summary>
	public bool hasImage
	{
		get { return (ImageRects != null && ImageRects.Length > 0); }
	}
	
	/// <summary>
	/// The maximum number of images you can iterate using getImageAt and use that function as valid.  If hasImage returns false,
	/// this will be zero.
	/// </summary>
	public int ImageRectCount
	{
		get
		{
			// Safe bound for getImageAt, which returns null outside 0 to count - 1.
			return hasImage ? ImageRects.Length : 0;
		}
	}
	
	/// <summary>
	/// Returns the handle to the image at a specific index.  You should not count on this to ever return non-null, and you should
	/// never get an OutOfRangeException.  A button may have no image rects as its parents.
	/// </summary>
	/// <param name="index"></param>
	/// <returns></returns>
	public UIImageRect getImageAt(int index)
	{
		if (index < 0 || index >= ImageRectCount)
			return null;

		return ImageRects[index];
	}

	/// <summary>
	/// Returns where this button has text currently.
	/// </summary>
	public bool hasText
	{
		get { return (TextRect != null); }
	}

	/// <summary>
	/// Sets the text for this button.
	/// </summary>
	/// <param name="text"></param>
	public void setText(string text)
	{
		if(TextRect != null)
		{
			TextRect.Text = text;
			TextRect.markDirty();
		}
	}

	/// <summary>
	/// Returns the text that this button is displaying.
	/// </summary>
	public string Text
	{
		get
		{
			return hasText ? TextRect.Text : string.Empty;
		}
	}
	
    /// <summary>
    /// Gets the is pressed.
    /// </summary>
    /// <value>
    /// The is pressed.
    /// </value>
	public bool IsPressed
	{
		get { return HasFinger; }	
	}
	#endregion
	
    #region PRIVATE METHODS
	/**  Changes the color of the button when it's pressed.
    */
	private void gotFinger()
	{
		HasFinger = true;
		
		if(ImageRects != null)
		{
			foreach(UIImageRect image in ImageRects)
			{
				image.TintColor = PressedColor;
				image.markDirty();			
			}
		}
		
		if(Instantaneous)
		{
			// Sent at once rather than queued, so an instantaneous press reaches receivers on the
			// frame the finger lands.
			gameObject.SendMessage("OnButtonPress", this, SendMessageOptions.DontRequireReceiver);

			if(Target)
				Target.SendMessage("OnButtonPress", this, SendMessageOptions.DontRequireReceiver);
		}

		// A finger is on the button now, in case something wants to know.
		gameObject.SendMessage("ButtonOnGotFinger", this, SendMessageOptions.DontRequireReceiver);
	}
	
	/**  Changes the color of the button back to normal.
    */
	private void fingerGone()
	{
		HasFinger = false;
		
		if(ImageRects != null)
		{
			foreach(UIImageRect image in ImageRects)
			{
				image.TintColor = NormalColor;
				image.markDirty();			
			}
		}

		// Not even over the button now, in case something wants to know.
		gameObject.SendMessage("ButtonOnLostFinger", this, SendMessageOptions.DontRequireReceiver);
	}

	
	#endregion


	/// <summary>
	/// Gets or sets a value indicating whether [button enabled].
	/// </summary>
	/// <value>
	/// <c>true</c> if [button enabled]; otherwise, <c>false</c>.
	/// </value>
	public bool ButtonEnabled
	{
		get
		{
			return _ButtonEnabled;
		}
		set
		{
			_ButtonEnabled = value;
			
			if(ImageRects != null)
			{
				foreach(UIImageRect rect in ImageRects)
				{
					// Only the tint changes here; a finger already on the button keeps HasFinger
					// until it leaves.
					rect.TintColor = (_ButtonEnabled ? NormalColor : DisabledColor);
					rect.markDirty();			
				}
			}
		}
	}
	
	void OnEnable()
	{
		// Clears a press that was held when the object was switched, so the button is never left
		// tinted as pressed.
		if(HasFinger)
			fingerGone();
	}
	
	void OnDisable()
	{
		if(HasFinger)
			fingerGone();
	}
}
