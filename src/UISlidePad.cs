/*
 * Tracks one finger on a pad and exposes its current position, previous position and per-event
 * movement. A finger is claimed on down, on a stay event, or on enter when AllowFingerEnter is
 * set; stay events of the owning finger shift current into previous. SlidePadGotFinger,
 * SlidePadOnSlide and SlidePadLostFinger go to Target and this GameObject with the pad as
 * argument, so listeners can read the properties when called.
 */
using UnityEngine;

//By default, these are Children of UIGroups
public class UISlidePad : UIWidgetBase, IInputHandler
{
    private const int NO_FINGER = -99;

    public UISlidePad()
    {
    }

    public bool HasFinger
    {
        get
        {
            return FingerID != NO_FINGER;
        }
    }

    public int FingerID
    {
        get
        {
            return _FingerID;
        }
        set
        {
            // Setting FingerID directly changes ownership without sending SlidePadGotFinger or
            // SlidePadLostFinger.
            _FingerID = value;
        }
    }

    public Vector3 FingerCurrentPos
    {
        get
        {
            return CurFingerPos;
        }
    }

    public Vector3 FingerPreviousPos
    {
        get
        {
            return PrevFingerPos;
        }
    }

    public Vector3 FingerMovement
    {
        get
        {
            // Movement between the last two stay events; zero right after a finger is claimed,
            // since both positions start at the touch point.
            return CurFingerPos - PrevFingerPos;
        }
    }

    #region Interface: IInputHandler
    #region Interface: IInputHandler (write)
    bool IInputHandler.acceptFingerDown(int id, Vector3 localPos)
    {
        if (!HasFinger)
        {
            gotFinger(id, localPos);
        }

        return true;
    }

    bool IInputHandler.acceptFingerEntered(int id, Vector3 localPos)
    {
        if (AllowFingerEnter && !HasFinger)
        {
            gotFinger(id, localPos);
        }

        // Returns false even when the finger was just claimed.
        return false;
    }

    void IInputHandler.fingerStayed(int id, Vector3 localPos)
    {
        if (!HasFinger)
        {
            gotFinger(id, localPos);
        }
        else if (id == FingerID)
        {
            // Only the owning finger moves the pad; other fingers staying on it are ignored.
            updateFinger(localPos);
        }
    }

    /// <summary>
    /// Releases for any id, as fingerStolen does; only fingerUp checks ownership.
    /// </summary>
    bool IInputHandler.releaseFingerLeft(int id)
    {
        fingerGone();
        return true;
    }

    void IInputHandler.fingerUp(int id, bool wasCancel)
    {
        // Only the owning finger's lift releases the pad.
        if (id == FingerID)
        {
            fingerGone();
        }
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
    }

    private void gotFinger(int id, Vector3 pos)
    {
        FingerID = id;
        PrevFingerPos = pos;
        CurFingerPos = pos;

        sendMsg("SlidePadGotFinger");
    }

    private void fingerGone()
    {
        // Only a held finger sends SlidePadLostFinger, so the resets in OnEnable and OnDisable
        // stay silent when idle.
        if (FingerID != NO_FINGER)
        {
            FingerID = NO_FINGER;
            sendMsg("SlidePadLostFinger");
        }
    }

    private void updateFinger(Vector3 pos)
    {
        PrevFingerPos = CurFingerPos;
        CurFingerPos = pos;

        // With the default threshold 1, a move of 0.8 units updates the positions but sends no
        // slide message.
        if (Vector3.Distance(PrevFingerPos, CurFingerPos) > SendSlideMessageThreshold)
        {
            sendMsg("SlidePadOnSlide");
        }
    }

    private void OnEnable()
    {
        fingerGone();
    }

    private void OnDisable()
    {
        fingerGone();
    }


    #region Fcns-Helpers
    private void sendMsg(string name)
    {
        if (Target != null)
        {
            Target.SendMessage(name, this, SendMessageOptions.DontRequireReceiver);
        }
        gameObject.SendMessage(name, this, SendMessageOptions.DontRequireReceiver);
    }
    #endregion


    public bool AllowFingerEnter = false;

    private int _FingerID = NO_FINGER;
    private Vector3 PrevFingerPos = Vector3.zero;
    private Vector3 CurFingerPos = Vector3.zero;

    public float SendSlideMessageThreshold = 1.0f;
}
