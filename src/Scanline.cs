using UnityEngine;

//
// Scanner is responsible for updating the Shader from a GameObject Parent
//
public class Scanline : MonoBehaviour 
{
    // the width of the barcode scan (visual representation)
    public float ScanWidth = 0.1f;
    
    // color of scanline
    public Color ScanColor = Color.red;

    // maximum distance a barcode can be from the scanline to be considered in view
    public float MaxScanDistance = 1.0f;

    // barcody must be at least horizontally aligned with scanner by this amount to be considered aligned
    public float ViewAlignmentThreshold = 35.0f;
    /// <summary>
    /// Both thresholds are in degrees and compared against cosines, so smaller values demand
    /// tighter alignment.
    /// </summary>
    public float HorizontalAlignmentThreshold = 20.0f;

    // stores a reference to the current product that is being scanned
    private Product m_Product;

    // the object that will be called with OnBeep when a product has been scanned
    public GameObject Target;

    // the fabric event manager provides a means for scanning progression sounds to be played
    private Fabric.EventManager m_FabricEventMgr;
    
    // the client that is getting updated about visibility changes
    public GameObject VisibilityCallbackTarget;

    // holds a reference to the previous observation position
    private Vector3? m_LastLocalSpacePos;


    // Scanline Animation Properties
    public float ScanSpeed = 6.6667f;
    private float ScanAngle = 5f;
    private float ScanDir = -1.0f;
    private float ScanMaxAngle = 5f;

    public Transform BGLineRef;

    public float DefaultScanAngle = 5f;
    public float SpeedEasy = 1.0f;
    public float SpeedNormal = 1.33f;
    public float SpeedHard = 2.0f;

    public bool AutoAdjustBGLine = true;

    // Use this for initialization
    void Awake() 
    {
               
	}
	
	// Use this for initialization
	void Start () 
    {
        RefreshShaderGlobals();
        
        m_FabricEventMgr = Fabric.EventManager.Instance;
	}

    public void RefreshShaderGlobals()
    {
        // global shader values used to effect the fog of war and scanline
        Shader.SetGlobalFloat("_ScannerWidth", ScanWidth);
        Shader.SetGlobalColor("_ScannerColor", ScanColor);   

    }

    void OnValidate()
    {
        RefreshShaderGlobals();
    }

    void Update()
    {
        if (m_Product != null)
        {
            // Animation speed is chosen by difficulty and doubled below while the barcode is
            // aligned.
            float speedMod = _getAnimatorSpeed();

            // get the barcode game object reference
            GameObject barcode = m_Product.Barcode;

            // convert the position of the barcode into local space
            Vector3 localSpacePos = transform.InverseTransformPoint(barcode.transform.position);

            // transform the vector determining the orientation of the barcode into local space
            Vector3 localSpaceFacing = transform.InverseTransformDirection( barcode.transform.right );

            // determine the dot product with the forward vector
            Vector3 localSpaceForward = transform.parent.InverseTransformDirection(barcode.transform.forward);

            // determine if the scanner is visible from the product's view
            float viewAlignmentDot = Vector3.Dot(localSpaceForward, Vector3.forward);

            // ensures that z distance is less than max scan distance and the view alignment dot is positive and within variance
            if (localSpacePos.z < MaxScanDistance && viewAlignmentDot > Mathf.Cos(ViewAlignmentThreshold * Mathf.Deg2Rad))
            {
                // Flattens the barcode direction onto the scan plane so only its in-plane rotation
                // is tested against the line.
                localSpaceFacing.z = 0;
                localSpaceFacing.Normalize();

                // determine the angle of the scan line using the dot product
                float dotVal = Mathf.Abs(Vector3.Dot(localSpaceFacing, Vector3.right));

                // ensures that the product we're checking with is generally aligned with the scanline
                if (dotVal > Mathf.Cos(HorizontalAlignmentThreshold * Mathf.Deg2Rad))
                {
                    speedMod = speedMod * 2.0f;

                    // A beep fires only when the barcode crosses the line, seen as a sign change
                    // of local y between frames; the first frame after a product is set cannot
                    // beep.
                    if (m_LastLocalSpacePos != null && (Mathf.Sign(m_LastLocalSpacePos.Value.y) != Mathf.Sign(localSpacePos.y)) && Target != null)
                    {
                        Target.SendMessage("OnBeep", SendMessageOptions.DontRequireReceiver);
                    }
               }
               else // barcode is misaligned with the scanner (too much rotation), thus we're waiting for it to be aligned to scan.
               {
                   if (m_LastLocalSpacePos != null && (Mathf.Sign(m_LastLocalSpacePos.Value.y) != Mathf.Sign(localSpacePos.y)))
                   {
                       // ensure that this event gets sent
                       if (Target != null)
                       {
                           Target.SendMessage("OnBeepFail", barcode, SendMessageOptions.DontRequireReceiver);
                       }
                       // Plays the fail sound even when Target is null.
                       m_FabricEventMgr.PostEvent("SFX/Beep/Fail");
                   }
               }

               // if this callback is being monitored, send a message about whether the barcode is visible for scanning.
               if (VisibilityCallbackTarget != null && VisibilityCallbackTarget.activeInHierarchy)
               {
                   VisibilityCallbackTarget.SendMessage("BarcodeIsVisible", barcode, SendMessageOptions.DontRequireReceiver);
               }
               if (Target != null)
               {
                   Target.SendMessage("BarcodeIsVisible", barcode, SendMessageOptions.DontRequireReceiver);
               }
            }
            else
            {
                // if this callback is being monitored, send a message about whether the barcode is visible for scanning.
                if (VisibilityCallbackTarget != null && VisibilityCallbackTarget.activeInHierarchy)
                {
                    VisibilityCallbackTarget.SendMessage("BarcodeIsNotVisible", m_Product.Barcode, SendMessageOptions.DontRequireReceiver);
                }
                if (Target != null)
                {
                    Target.SendMessage("BarcodeIsNotVisible", m_Product.Barcode, SendMessageOptions.DontRequireReceiver);
                }
            }

            // Stored on both visible and hidden frames so a crossing is only judged against the
            // previous frame.
            m_LastLocalSpacePos = localSpacePos;

            // Sweeps between plus and minus ScanMaxAngle; bigger products sweep wider and
            // proportionally faster so each pass takes the same time.
            ScanAngle += ScanSpeed * speedMod * Time.deltaTime * ScanDir * (ScanMaxAngle / DefaultScanAngle);
            ScanAngle = Mathf.Clamp(ScanAngle, -ScanMaxAngle, ScanMaxAngle);
            // Reverses only on an exact hit, which the clamp above guarantees at each end.
            if (Mathf.Abs(ScanAngle) == ScanMaxAngle)
            {
                ScanDir = -ScanDir;
            }

            transform.localEulerAngles = new Vector3(ScanAngle, 0.0f, 0.0f);

            RefreshShaderGlobals();
        }
    }

    /// <summary>
    /// Does not reset the last position, so a new product's first frame compares with the old
    /// product's position.
    /// </summary>
    public void SetProduct(Product p)
    {
        m_Product = p;

        if (AutoAdjustBGLine)
        {
            BGLineRef.transform.localPosition = new Vector3(0, 0, 9.0f + p.TapRadius * 1.85f);
        }

        // Products above tap radius 1 widen the sweep by 4 degrees per unit: radius 1.5 gives 5 +
        // 2 = 7 degrees.
        ScanMaxAngle = DefaultScanAngle + Mathf.Max(0, (p.TapRadius - 1.0f ) * 4.0f);
        ScanAngle = ScanMaxAngle;

        ScanDir = -1.0f;
        transform.localEulerAngles = new Vector3(ScanAngle, 0.0f, 0.0f);

        RefreshShaderGlobals();
    }

    /// <summary>
    /// Clears the last position so the next product cannot beep on its first frame.
    /// </summary>
    public void Reset()
    {
        m_Product = null;
        m_LastLocalSpacePos = null;
        RefreshShaderGlobals();
    }

    private float _getAnimatorSpeed()
    {
        switch (GameLogicManager.Instance.DifficultySetting)
        {
            case GameLogicManager.Difficulty.Easy: return SpeedEasy;
            case GameLogicManager.Difficulty.Normal: return SpeedNormal;
            case GameLogicManager.Difficulty.Hard: return SpeedHard;
        }

        return 1.0f;
    }
}
