/*
 * Shows live content on a turning page: the content camera renders into a render texture on
 * Pages[0], and when a turn starts that image is copied into a snapshot texture on Pages[1]. Input
 * callbacks track a single finger, and its smoothed horizontal velocity starts a turn and drives
 * both pages' TurnAmount. Releasing the finger runs FinishTurn, which animates to the end of the
 * turn's range and then resets through _endTurn. AutomateTurn takes the same path without a
 * finger. Start must run _setup before any turn, and Pages must hold at least two entries.
 */
using UnityEngine;
using System.Collections;

public class UILivePage : UIWidgetBase, IInputHandler
{
	public UIPage[] Pages;
	public Camera UICameraRef;
	public Camera ContentCameraRef;
	
	private RenderTexture m_RTT;
	private Texture2D m_SnapshotTex;

	private bool m_Turning;
	private float m_TurnAmount;
	private int m_TurnDirection;	//1==next, -1 == prev
	/// <summary>
	/// Set once a drag completes a full turn; it blocks another turn in the same drag until
	/// _lostFinger clears it.
	/// </summary>
	private bool m_HasTurned;

	/// <summary>
	/// True while FinishTurn runs, so a drag cannot start a new turn during the animation.
	/// </summary>
	private bool m_Animating;
	/// <summary>
	/// Range that _startTurn sets for m_TurnAmount: [0, 1] for a positive direction, [-1, 0] for a
	/// negative one.
	/// </summary>
	private float m_TurnMin;
	private float m_TurnMax;
	/// <summary>
	/// Sentinel for m_FingerID; only one finger is tracked at a time.
	/// </summary>
	private const int NO_FINGER = -100;
	private int m_FingerID = NO_FINGER;
	private Vector3 m_FingerLastPos = Vector3.zero;
	private Vector3 m_FingerVel = Vector3.zero;

    #region IINPUTHANDLER METHODS
        bool IInputHandler.acceptFingerDown(int id, Vector3 localPos)
        {
			if (m_FingerID == NO_FINGER)
			{
				_gotFinger(id, localPos);
				return true;
			}
			else
			{
				return false;	
			}
        }
   

        bool IInputHandler.acceptFingerEntered(int id, Vector3 localPos)
        {
			//need this in case they swipe very fast
			if (m_FingerID == NO_FINGER)
			{
				_gotFinger(id, localPos);
				//also need to return true or else this input gets interrupted by the next thing in line
				return true;
			}
			else
			{
				return false;	
			}    
		}
		
        void IInputHandler.fingerStayed(int id, Vector3 localPos)
        {
			if (id == m_FingerID)
			{
				_fingerMove(localPos);
			}
			
        }

        bool IInputHandler.releaseFingerLeft(int id)
        {
			_lostFinger();
			
			return true;
        }

        void IInputHandler.fingerUp(int id, bool wasCancel)
        {   
			_lostFinger();
        }
		
        void IInputHandler.fingerStolen(int id)
        {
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

	/// <summary>
	/// Negated, so after AutomateTurn(dir) this equals dir, because that call starts the turn with
	/// -dir.
	/// </summary>
	public int TurnDirection { get {return -m_TurnDirection; } }

    void Start()
    {
		InputManager manager = FindObjectOfType(typeof(InputManager)) as InputManager;
        if(manager)
            manager.registerHandler(this);
			
		_setup();
    }

    void Update()
    {
    }
	
    #region PRIVATE METHODS
	private void _gotFinger(int id, Vector3 pos)
	{
		m_FingerID = id;
		m_FingerLastPos = pos;
	}
	
	private void _fingerMove(Vector3 newPos)
	{
		// Velocity is in local units per second, smoothed a third of the way toward each new
		// sample.
		m_FingerVel = Vector3.Lerp(m_FingerVel, ((newPos - m_FingerLastPos) / Time.deltaTime), 0.33f);
		m_FingerLastPos = newPos;
		
		if (Mathf.Abs(m_FingerVel.x) > 1.0f)
		{
			if (!m_Turning && !m_HasTurned && !m_Animating)
			{
				_startTurn(m_FingerVel.x);
			}
			
			if (m_Turning)
			{
				// Example: speed 400 across a 400-wide page adds 2 * dt per frame, so half a
				// second of that swipe covers a full turn. Dragging back stops at 0, within the
				// turn's own range.
				m_TurnAmount = Mathf.Clamp(m_TurnAmount + ((m_FingerVel.x * 2.0f * Time.deltaTime) / GetComponent<UIRect>().Width), m_TurnMin, m_TurnMax) ;
				
				// Example: -0.3 gives Pages[1] -0.3 and Pages[0] 0.7; 0.3 gives Pages[1] 0.3 and
				// Pages[0] -0.7. At exactly 0 both pages keep their values.
				if (m_TurnAmount < 0.0f)
				{
					Pages[1].TurnAmount = m_TurnAmount;
					Pages[0].TurnAmount = 1.0f - Mathf.Abs(m_TurnAmount);
				}
				else if (m_TurnAmount > 0.0f)
				{
  					Pages[1].TurnAmount = m_TurnAmount;
					Pages[0].TurnAmount = m_TurnAmount - 1.0f;
				}
				
				if (Mathf.Abs(m_TurnAmount) >= 1.0f)
				{
					_endTurn();
					m_HasTurned = true;
				}
			}
		}		
		
	}
	
	private void _lostFinger()
	{
		m_FingerID = NO_FINGER;
		
		if (m_Turning)
		{
			// Stopping first keeps a single FinishTurn running.
			StopCoroutine("FinishTurn");
			StartCoroutine("FinishTurn");
		}
		
		m_HasTurned = false;
	}

	//use this for instant actions (like tapping the page arrows)
	public IEnumerator AutomateTurn(int dir)
	{
		_startTurn(-dir);
		
		m_FingerVel = new Vector3(-dir, 0.0f, 0.0f);
		// For dir 1 the velocity is -1, so the amount is -0.1, inside the [-1, 0] range _startTurn
		// chose.
		m_TurnAmount = m_FingerVel.x * 0.1f; //10% turn amount
		if (m_TurnAmount < 0.0f)
		{
			Pages[1].TurnAmount = m_TurnAmount;
			Pages[0].TurnAmount = 1.0f - Mathf.Abs(m_TurnAmount);
		}
		else if (m_TurnAmount > 0.0f)
		{
			Pages[1].TurnAmount = m_TurnAmount;
			Pages[0].TurnAmount = m_TurnAmount - 1.0f;
		}

		Pages[0].markDirty(true);
		Pages[1].markDirty(true);

		StopCoroutine("FinishTurn");
		yield return StartCoroutine("FinishTurn");
	}
	
	private IEnumerator FinishTurn()
	{
		m_Animating = true;

		// Speed is raised to at least twice the width per second; at 2 * dt / Width per frame that
		// is 4 per second, so a full turn finishes in at most 0.25 seconds.
		m_FingerVel.x = Mathf.Max(Mathf.Abs(m_FingerVel.x), GetComponent<UIRect>().Width / 0.5f) * Mathf.Sign(m_FingerVel.x);

		// A release moving against the turn runs the page back toward 0, reported as a cancel
		// before the end message.
		if (Mathf.Sign(m_FingerVel.x) != m_TurnDirection)
		{
			_sendMsg("OnPageTurnCancel");
		}

		while (m_TurnAmount > m_TurnMin && m_TurnAmount < m_TurnMax)
		{
			m_TurnAmount = Mathf.Clamp(m_TurnAmount + ((m_FingerVel.x * 2.0f * Time.deltaTime) / GetComponent<UIRect>().Width), m_TurnMin, m_TurnMax) ;
				
			if (m_TurnAmount < 0.0f)
			{
				Pages[1].TurnAmount = m_TurnAmount;
				Pages[0].TurnAmount = 1.0f - Mathf.Abs(m_TurnAmount);
			}
			else if (m_TurnAmount > 0.0f)
			{
				Pages[1].TurnAmount = m_TurnAmount;
				Pages[0].TurnAmount = m_TurnAmount - 1.0f;
			}

			yield return null;
		}

		_endTurn();

		m_Animating = false;
	}
	
	private void _startTurn(float dir)
	{
		// ReadPixels reads from the active render texture, so m_RTT is made active for the copy
		// and the previous one is restored.
		RenderTexture prev = RenderTexture.active;
		RenderTexture.active = m_RTT;
		
		m_SnapshotTex.ReadPixels(new Rect(0, 0, m_RTT.width, m_RTT.height), 0, 0, false);
		m_SnapshotTex.Apply();
		
		RenderTexture.active = prev;
		
		m_Turning = true;
		
		//-1 == previous, 1 == next (animations - opposite of direction finger is moving
		m_TurnDirection = (int)Mathf.Sign(dir);
		
		if (m_TurnDirection > 0)
		{
			m_TurnMin = 0.0f;
			m_TurnMax = 1.0f;
		}
		else
		{
			m_TurnMin = -1.0f;
			m_TurnMax = 0.0f;
		}
		
		_sendMsg("OnPageTurn");
	}
	
	private void _endTurn()
	{
		// Back to the rest state _setup sets: live page flat, snapshot page fully turned.
		Pages[0].TurnAmount = 0.0f;
		Pages[1].TurnAmount = 1.0f;
		m_Turning = false;
		m_TurnAmount = 0.0f;
		m_FingerVel = Vector3.zero;
		
		_sendMsg("OnPageTurnEnd");
	}
	
	private void _setup()
	{
		UIRect rect = GetComponent<UIRect>();
		int width = (int)rect.Width;
		int height = (int)rect.Height;
		
		if (UICameraRef != null)
		{
			// With a UI camera, the rect's size is converted to screen pixels so the render
			// texture matches its on-screen size; otherwise rect units are used.
			Vector3 topLeftScreen = UICameraRef.WorldToScreenPoint(rect.transform.position);
			Vector3 bottomRightScreen = UICameraRef.WorldToScreenPoint(rect.transform.TransformPoint(new Vector3(width, height, 0.0f)));
			
			width = (int)Mathf.Abs(bottomRightScreen.x - topLeftScreen.x);
			height = (int)Mathf.Abs(bottomRightScreen.y - topLeftScreen.y);
		}
		
		// Textures are created only once and reused if _setup runs again.
		if (m_RTT == null)
		{
			m_RTT = new RenderTexture(width, height, 16, RenderTextureFormat.ARGB32);
		}
		
		if (m_SnapshotTex == null)
		{
			m_SnapshotTex = new Texture2D(m_RTT.width, m_RTT.height, TextureFormat.ARGB32, false);
		}
		
		ContentCameraRef.targetTexture = m_RTT;
		ContentCameraRef.aspect = (float)m_RTT.width / m_RTT.height;
		
		Pages[0].renderer.material.mainTexture = m_RTT;
		Pages[0].TurnAmount = 0.0f;
		
		Pages[1].renderer.material.mainTexture = m_SnapshotTex;
		Pages[1].TurnAmount = 1.0f;
	}
	
	public void OnDestroy()
	{
		// Both textures are created in code, so they are destroyed here.
		DestroyImmediate(m_RTT, true);
		m_RTT = null;
		
		DestroyImmediate(m_SnapshotTex, true);
		m_SnapshotTex = null;
	}

	private void _sendMsg(string name)
	{
		// Target hears the message before this object.
		if (Target != null)
		{
			Target.SendMessage(name, this, SendMessageOptions.DontRequireReceiver);	
		}

		gameObject.SendMessage(name, this, SendMessageOptions.DontRequireReceiver);
	}
	#endregion
}
