/*
 * Lets a single finger paint into a texture shown on the attached UIImageRect. The input callbacks
 * claim one finger id, and each stay event of that finger makes handleMovement stamp a soft-edged
 * segment from the last to the current position into the CPU pixel array m_Pixels and mark it
 * dirty; LateUpdate then uploads the array once per frame. _regenTexture sizes the texture from
 * the rect's on-screen size, rescales PenThickness and clears, running in Awake and when
 * UIRectOnSizeChange gets this pad's rect. Draw and clear events go as messages to Target and this
 * GameObject.
 */
using UnityEngine;

//By default, these are Children of UIGroups
public class UIScribblePad : UIWidgetBase, IInputHandler
{

    public UIScribblePad()
    {
    }

    #region Interface: IInputHandler
    #region Interface: IInputHandler (write)
    /// <summary>
    /// Claims the finger only when none is held; a second finger is not tracked but still gets
    /// true.
    /// </summary>
    bool IInputHandler.acceptFingerDown(int id, Vector3 localPos)
    {
        //only one input should be processed
        if (FingerID == NO_FINGER)
        {
            gotFinger(id, localPos);
        }

        return true;
    }

    bool IInputHandler.acceptFingerEntered(int id, Vector3 localPos)
    {
        //only one input should be processed
        if (FingerID == NO_FINGER)
        {
            gotFinger(id, localPos);
        }

        return true;
    }

    /// <summary>
    /// An unowned pad takes the finger on its first stay event; after that only the owning id
    /// draws, one segment per event.
    /// </summary>
    void IInputHandler.fingerStayed(int id, Vector3 localPos)
    {
        if (FingerID == NO_FINGER)
        {
            gotFinger(id, localPos);
        }
        else if (FingerID == id)
        {
            handleMovement(localPos);
            _sendMsg("OnScribbleDraw");
        }
    }

    /// <summary>
    /// Releases for any id, not only the drawing finger; fingerUp and fingerStolen do the same.
    /// </summary>
    bool IInputHandler.releaseFingerLeft(int id)
    {
        fingerGone();
        return false;
    }

    void IInputHandler.fingerUp(int id, bool wasCancel)
    {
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
        // The rect must be fetched before _regenTexture, which reads its size.
        ScribbleImageRect = GetComponent<UIImageRect>();
        _regenTexture();
    }

    private void Start()
    {
        InputManager input_mgr = FindObjectOfType(typeof(InputManager)) as InputManager;
        if (input_mgr)
        {
            input_mgr.registerHandler(this);
        }
    }

    /// <summary>
    /// Batches every pixel write of the frame into one SetPixels and Apply, which copy the whole
    /// array to the texture.
    /// </summary>
    private void LateUpdate()
    {
        //set texture.
        if (m_TextureDirty)
        {
            m_TextureDirty = false;
            _ScribbleTexture.SetPixels(m_Pixels);
            _ScribbleTexture.Apply();

            ScribbleImageRect.renderer.material.mainTexture = _ScribbleTexture;
        }
    }
    #endregion

    /// <summary>
    /// Only a size change of this pad's own image rect rebuilds the texture.
    /// </summary>
    public void UIRectOnSizeChange(UIRect r)
    {
        if (r == ScribbleImageRect)
        {
            _regenTexture();
        }
    }

    private void _regenTexture()
    {
        // Without UI_Camera the texture size is the rect size in its own units times TextureScale.
        int width = (int)ScribbleImageRect.Width;
        int height = (int)ScribbleImageRect.Height;

        if (UI_Camera != null)
        {
            //project our local space into screenspace
            Vector3 screenstart = UI_Camera.WorldToScreenPoint(ScribbleImageRect.transform.position);
            // Projecting the rect's origin and its far corner gives its on-screen pixel extent;
            // for example a 100x50 rect drawn as 200x100 screen pixels, with PixelScale 1 and
            // TextureScale 2, yields a 400x200 texture.
            Vector3 screenend = UI_Camera.WorldToScreenPoint(ScribbleImageRect.transform.TransformPoint(new Vector3(width, height, 0.0f)));

            width = (int)Mathf.Abs((screenend.x - screenstart.x) * PixelScale);
            height = (int)Mathf.Abs((screenend.y - screenstart.y) * PixelScale);
        }

        //Size is scaled outside of camerasizing-scaling
        width = (int)(width * TextureScale);
        height = (int)(height * TextureScale);

        Debug.Log("generating texture: " + width + "x" + height);
        // An unchanged size keeps the texture, the pixels already drawn and PenThickness as they
        // are.
        if (_ScribbleTexture != null && width == _ScribbleTexture.width && height == _ScribbleTexture.height)
        {
            return;
        }

        //else: generate new texture
        if (_ScribbleTexture != null)
        {
            // Destroying the replaced texture releases it, since a Texture2D is not freed just by
            // dropping the reference.
            Object.Destroy(_ScribbleTexture);
        }
        _ScribbleTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        // Converts thickness from rect units to texture pixels; the scale of an earlier
        // regeneration is divided out first, as the field itself holds pixels.
        float penScale = width / ScribbleImageRect.Width;
        // Example: rect 100 wide, no camera, TextureScale 2 gives width 200 and penScale 2, so a
        // first thickness of 1 becomes 2; a later rebuild that again gives penScale 2 multiplies
        // by 2/2 and leaves it at 2.
        PenThickness *= penScale / m_PenScale;
        m_PenScale = penScale;

        ScribbleImageRect.renderer.material.mainTexture = _ScribbleTexture;
        // m_Pixels is the copy that drawing and clearing write; GetPixels lists rows bottom first.
        m_Pixels = _ScribbleTexture.GetPixels();

        // A rebuilt texture always starts cleared.
        Clear();
    }

    /// <summary>
    /// With markDirty false only m_Pixels is filled and the shown texture keeps its old content
    /// until something else marks it dirty; OnScribbleClear is sent either way.
    /// </summary>
    public void Clear(bool markDirty=true)
    {
        Debug.Log("Clear");

        // A missing texture is built first; _regenTexture's own call to Clear then finds the new
        // texture, so this does not recurse.
        if (_ScribbleTexture == null)
        {
            _regenTexture();
        }

        for (int i = 0; i < ScribbleTexture.height; ++i)
        {
            for (int j = 0; j < ScribbleTexture.width; ++j)
            {
                m_Pixels[i * ScribbleTexture.width + j] = ClearColor;
            }
        }

        if (markDirty)
        {
            m_TextureDirty = true;
        }

        _sendMsg("OnScribbleClear");
    }

    //Fcns-Input
    private void gotFinger(int id, Vector3 localPos)
    {
        // Starting LastFingerPos at the touch point makes the first segment begin where the finger
        // landed.
        FingerID = id;
        LastFingerPos = localPos;
    }

    private void fingerGone()
    {
        FingerID = NO_FINGER;
    }

    private void handleMovement(Vector3 localPos)
    {
        //update pixels
        Vector2 prevTexturePos = _RectPosToTexturePos(new Vector2(LastFingerPos.x, -LastFingerPos.y));
        // Local y is negated before scaling; with the height-1-y row index below this maps the
        // rect's local coordinates onto texture rows.
        Vector2 curTexturePos = _RectPosToTexturePos(new Vector2(localPos.x, -localPos.y));

        //bounds check: from the smallest xy to the largest xy
        Vector2 delta = curTexturePos - prevTexturePos; 
        // On a tap with no movement, delta is zero, so direction is zero and along clamps to 0; the
        // stroke becomes a dot at the previous position.
        Vector2 direction = delta.normalized;
        float mag = delta.magnitude;

        //get square
        Vector2 square_min = Vector2.Min(prevTexturePos, curTexturePos) - new Vector2(PenThickness, PenThickness);
        // The segment's bounding box, grown by PenThickness on every side, limits the pixels
        // tested.
        Vector2 square_max = Vector2.Max(prevTexturePos, curTexturePos) + new Vector2(PenThickness, PenThickness);
        int width = ScribbleTexture.width;
        int height = ScribbleTexture.height;

        //bounds check
        square_min = Vector2.Max(square_min, Vector2.zero);
        // If the whole box lies past the far edge in x or y, its minimum ends above the clamped
        // maximum and the loops run zero times.
        square_max = Vector2.Max(Vector2.Min(square_max, new Vector2(width - 1, height - 1)), Vector2.zero);

        float penThicknessSqr = PenThickness * PenThickness; //we do sqrmag checks
        for (int y = (int)square_min.y; y <= (int)square_max.y; ++y)
        {
            for (int x = (int)square_min.x; x <= (int)square_max.x; ++x)
            {
                //determine if the pixel is within the square...
                Vector2 pixelpos = new Vector2(x, y);
                Vector2 toCenter = pixelpos - prevTexturePos;
                // Projecting the pixel onto the segment and clamping to [0, mag] finds its nearest
                // point on it, so the pen paints a capsule rather than separate dots.
                float along = Mathf.Clamp(Vector2.Dot(direction, toCenter), 0.0f, mag);
                Vector2 nearestPoint = prevTexturePos + direction * along;

                float distanceSqr = Vector2.SqrMagnitude(nearestPoint - pixelpos);
                // The curve input is squared distance over squared thickness, in [0, 1); with
                // thickness 2, a pixel 1 away gives 0.25.
                if (distanceSqr < penThicknessSqr)
                {
                    //ok, this point falls within our pen's radius...
                    float penStrengthAtThisPoint = PenFalloffCurve.Evaluate(distanceSqr / penThicknessSqr);
                    float penStrengthInverse = 1.0f - penStrengthAtThisPoint;
                    // Row y is read as height-1-y because m_Pixels stores the bottom row first.
                    Color oldPixelColor = m_Pixels[(height-1-y) * width + x];

                    // Colour channels blend from the old pixel toward PenColor by the pen
                    // strength, while alpha keeps the larger of strength and old alpha, so a
                    // stroke never lowers opacity.
                    Color newPixelColor = new Color((PenColor.r * penStrengthAtThisPoint) + (oldPixelColor.r * penStrengthInverse),
                                                    (PenColor.g * penStrengthAtThisPoint) + (oldPixelColor.g * penStrengthInverse),
                                                    (PenColor.b * penStrengthAtThisPoint) + (oldPixelColor.b * penStrengthInverse), Mathf.Max(penStrengthAtThisPoint, oldPixelColor.a));
                    m_Pixels[(height-1-y)*width + x] = newPixelColor;
                }
            }
        }

        m_TextureDirty = true;

        //cache pos
        LastFingerPos = localPos;
    }

    private Vector2 _RectPosToTexturePos(Vector2 p)
    {
        // Example: a 100x50 rect with a 200x100 texture maps (25, 10) to (50, 20).
        Vector2 v = new Vector2(p.x / ScribbleImageRect.Width, p.y / ScribbleImageRect.Height);
        return Vector2.Scale(v, new Vector2(_ScribbleTexture.width, _ScribbleTexture.height));
    }

    /// <summary>
    /// Dropping the finger on enable and disable stops an old id from drawing when the pad returns.
    /// </summary>
    private void OnEnable()
    {
        if (FingerID != NO_FINGER)
        {
            fingerGone();
        }
    }

    private void OnDisable()
    {
        if (FingerID != NO_FINGER)
        {
            fingerGone();
        }
    }

    private void OnDestroy()
    {
        // DestroyImmediate with allowDestroyingAssets set removes the texture at once rather than
        // at the end of the frame.
        Object.DestroyImmediate(_ScribbleTexture, true);
        _ScribbleTexture = null;
    }


    #region helpers
    private void _sendMsg(string name)
    { 
        if (Target != null)
        {
            // DontRequireReceiver lets the message go out with no handler present; Target gets it
            // before this GameObject.
            Target.SendMessage(name, this,SendMessageOptions.DontRequireReceiver);
        }
        gameObject.SendMessage(name, this,SendMessageOptions.DontRequireReceiver);
    }
    #endregion

    #region Properties
    public Texture2D ScribbleTexture
    {
        get
        {
            return _ScribbleTexture;
        }
    }
    #endregion

    private UIImageRect ScribbleImageRect;
    public Camera UI_Camera;
    public AnimationCurve PenFalloffCurve;

    //The Texture is in local pixel space
    //PenThickness is in pixels
    private const int NO_FINGER = -100;
    private Texture2D _ScribbleTexture;
    private Color[] m_Pixels;
    private bool m_TextureDirty;
    // Texture pixels per rect unit that PenThickness was last converted by.
    private float m_PenScale = 1f;

    /// <summary>
    /// Multiplies the texture resolution on top of the measured size.
    /// </summary>
    public float TextureScale = 2f;
    public Color ClearColor = Color.clear;
    public Color PenColor = Color.black;
    public float PenThickness = 1f;
    public float PixelScale = 1f; //mult of texture size when pixel scale is available

    private int FingerID = NO_FINGER;
    private Vector3 LastFingerPos = Vector3.zero; //local pos
}
