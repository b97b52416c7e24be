/*
 * A two-state toggle that flips when a held press ends, by lifting or by sliding off. Input
 * callbacks set HasFinger and queue a flip in GoFire; Update performs it through IsOn, whose
 * setter swaps image and text, then sends OnToggle to this GameObject and Target. Press changes
 * send ToggleOnGotFinger and ToggleOnLostFinger to this GameObject only.
 */
using UnityEngine;

//By default, these are Children of UIGroups
public class UIToggle : UIWidgetBase, IInputHandler
{
    public bool _ButtonEnabled = true;

    public UIToggle()
    {
    }

    #region Interface: IInputHandler
    #region Interface: IInputHandler (write)
    bool IInputHandler.acceptFingerDown(int id, Vector3 localPos)
    {
        // A disabled toggle refuses new presses by returning false; a press already held still
        // completes.
        if (!ButtonEnabled)
        {
            return false;
        }

        if (!HasFinger)
        {
            gotFinger();
        }
        
        return true;
    }

    bool IInputHandler.acceptFingerEntered(int id, Vector3 localPos)
    {
        if (!ButtonEnabled)
        {
            return false;
        }

        return false;
    }

    void IInputHandler.fingerStayed(int id, Vector3 localPos)
    {
        if (!HasFinger)
        {
            gotFinger();
        }
    }

    bool IInputHandler.releaseFingerLeft(int id)
    {
        if(HasFinger)
        {
            // Sliding off while pressed counts as a tap and queues a flip.
            GoFire = true;
        }
        HasFinger = false;
        fingerGone();
        return false;
    }

    void IInputHandler.fingerUp(int id, bool wasCancel)
    {
        // A cancelled lift ends the press without flipping.
        if (HasFinger && !wasCancel)
        {
            GoFire = true;
        }
        fingerGone();
    }

    void IInputHandler.fingerStolen(int id)
    {
        // A stolen finger was never released on the toggle, so the state does not flip.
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
    
    public bool IsOn
    {
        get
        {
            return ToggleState;
        }
        set
        {
            ToggleState = value;

            // Setting IsOn from code changes the visuals but sends no OnToggle. An atlas takes
            // precedence: the two materials are used only when ImageAtlas is null.
            if (ImageRect != null)
            {
                //set AtlasRect
                if (ImageAtlas != null)
                {
                    ImageRect.SetAtlasAndRect(ImageAtlas, ToggleState ? AtlasRectOnName : AtlasRectOffName, true);
                }
                else
                {
                    //Material
                    ImageRect.renderer.sharedMaterial = ToggleState ? OnMaterial : OffMaterial;
                }
            }
            
            if (TextRect != null)
            {
                //set text
                TextRect.SetText(ToggleState ? OnText : OffText);
            }
        }
    }

    private void Start()
    {
        InputManager input_mgr = FindObjectOfType(typeof(InputManager)) as InputManager;
        if (input_mgr)
        {
            input_mgr.registerHandler(this);
        }
    }

    private void Update()
    {
        if (GoFire)
        {
            // The flip runs here in Update rather than in the input callback, and one queued
            // release toggles once.
            GoFire = false;
            
            IsOn = !IsOn; //change state
            gameObject.SendMessage("OnToggle", this, SendMessageOptions.DontRequireReceiver);

            if (Target)
            {
                Target.SendMessage("OnToggle", this, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public bool IsPressed
    {
        get
        {
            return HasFinger;
        }
    }

    private void gotFinger()
    {
        HasFinger = true;
        gameObject.SendMessage("ToggleOnGotFinger", this, SendMessageOptions.DontRequireReceiver);
    }

    private void fingerGone()
    {
        HasFinger = false;
        gameObject.SendMessage("ToggleOnLostFinger", this, SendMessageOptions.DontRequireReceiver);
    }

    public bool ButtonEnabled
    {
    	get
    	{
    		return _ButtonEnabled;
    	}
    	set
    	{
    		_ButtonEnabled = value;
    	}
    }
    

    private void OnEnable()
    {
        // Drops a held press and its queued flip; a flip queued after the finger already left is
        // kept and runs on the next Update.
        if (HasFinger)
        {
            fingerGone();
            GoFire = false;
        }
    }

    private void OnDisable()
    {
        if (HasFinger)
        {
            fingerGone();
            GoFire = false;
        }
    }

    //Settables
    public UIImageRect ImageRect;
    public UIAtlas ImageAtlas;

    /// <summary>
    /// Atlas rect names for the two states, used only when ImageAtlas is set.
    /// </summary>
    public string AtlasRectOnName = "check_on";
    public string AtlasRectOffName = "check_off";

    //alternative to atlas: combine two iamges and set the states in two different materials
    public Material OffMaterial;
    public Material OnMaterial;

    public UITextRect TextRect;
    public string OffText = "Off";
    public string OnText = "On";

    //private datas
    private bool ToggleState = false;
    
    /// <summary>
    /// True from the claiming press until it ends; IsPressed reports it.
    /// </summary>
    private bool HasFinger = false;
    private bool GoFire = false;
}
