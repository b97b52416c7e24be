/*
 * Turns this object's first child like a dial under one finger. A press or stay claims a finger
 * and stores its local position. While it is held, each Update reads the finger again, takes the
 * signed angle swept around the child's local position, rotates the child by that angle about Z
 * through its world position, and sends OnSpinnerSpin to Target and this GameObject when the angle
 * is not tiny. gotFinger and Update read positions through the InputManager that Start looks up.
 */
using UnityEngine;

//By default, these are Children of UIGroups
public class UISpinner : UIWidgetBase, IInputHandler
{
    private const int NO_FINGER_ID = -99;

    public UISpinner()
    {
    }

    #region Interface: IInputHandler
    #region Interface: IInputHandler (write)
    bool IInputHandler.acceptFingerDown(int id, Vector3 localPos)
    {
        //only 1 finger allowed at a time
        if (FingerID == NO_FINGER_ID)
        {
            gotFinger(id);
        }

        return true;
    }

    bool IInputHandler.acceptFingerEntered(int id, Vector3 localPos)
    {
        //do nothing
        return false;
    }

    void IInputHandler.fingerStayed(int id, Vector3 localPos)
    {
        if (FingerID == NO_FINGER_ID)
        {
            gotFinger(id);
        }
    }

    /// <summary>
    /// The spinning finger gets false and any other id true; leaving does not end the spin, only
    /// fingerUp, fingerStolen, OnEnable and OnDisable do.
    /// </summary>
    bool IInputHandler.releaseFingerLeft(int id)
    {
        if (id == FingerID)
        {
            return false;
        }
        return true;
    }

    void IInputHandler.fingerUp(int id, bool wasCancel)
    {
        // Only the spinning finger's lift ends the spin.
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
    

    private void Awake()
    {
    }

    private void Start()
    {
        InputMgr = FindObjectOfType(typeof(InputManager)) as InputManager;
        if (InputMgr)
        {
            InputMgr.registerHandler(this);
        }
    }

    //handling input to add delta rotations
    private void Update()
    {
        if (FingerID != NO_FINGER_ID)
        {
            Vector3 curPos;
            InputMgr.getLocalFingerPosition(transform, FingerID, out curPos);

            //get delta-angle as the delta of the two angles
            Vector3 pivot = transform.GetChild(0).localPosition;
            // Example: finger at (1, 0) then (0, 1) from the pivot gives a cross z of 1, asin of
            // π/2, and a 90 degree turn.
            Vector3 prevFromPivot = PrevFingerPos - pivot;
            Vector3 curFromPivot = curPos - pivot;
            // asin of the cross product's z gives a signed angle in radians, limited to ±π/2 per
            // frame; RotateAround below takes it in degrees.
            DeltaAngle = Mathf.Asin(Vector3.Cross(prevFromPivot.normalized, curFromPivot.normalized).z);
            // Rotation still runs for smaller angles; only the message is skipped below 0.001
            // radians.
            if (Mathf.Abs(DeltaAngle) > 0.001f)
            {
                if (Target != null)
                {
                    Target.SendMessage("OnSpinnerSpin", this, SendMessageOptions.DontRequireReceiver);
                }
                gameObject.SendMessage("OnSpinnerSpin", this, SendMessageOptions.DontRequireReceiver);
            }

            transform.GetChild(0).transform.RotateAround(transform.GetChild(0).transform.position, Vector3.forward, DeltaAngle * Mathf.Rad2Deg);

            // Each angle is measured from the previous frame's position, so turns accumulate.
            PrevFingerPos = curPos;
        }
    }

    //Fcns-Public
    public float getDeltaAngle()
    {
        // Returns the last computed angle even after the finger lifts, as only Update with a held
        // finger writes it.
        return DeltaAngle;
    }

    public bool hasFinger()
    {
        return FingerID != NO_FINGER_ID;
    }

    //Fcns-Private
    private void gotFinger(int id)
    {
        // Storing the touch position makes the first angle step start where the finger landed.
        FingerID = id;

        //init angle
        InputMgr.getLocalFingerPosition(transform, id, out PrevFingerPos);
    }

    private void fingerGone()
    {
        FingerID = NO_FINGER_ID;
    }

    private void OnEnable()
    {
        fingerGone();
    }

    private void OnDisable()
    {
        fingerGone();
    }
    

    private InputManager InputMgr;
    private float DeltaAngle;

    private int FingerID = NO_FINGER_ID;
    private Vector3 PrevFingerPos = Vector3.zero;
}
