/*
 * Runs an interstitial state of the game's state machine that shows its content only on every
 * Frequency-th entry and dismisses itself on the other entries. The State component on the same
 * object drives it through enter, exit and update events. A showing entry enables either a
 * hidden-object search scene or a product-scanning scene, chosen by InterstitialType, and each
 * exit hides everything and moves InterstitialType to the next flavor. In the search scene a
 * prompt slides in, doors open and the chosen target wiggles until TappedTarget gets a matching
 * name, which brings up a spinning result. In the scanning scene, OnBeep and BarcodeIsNotVisible
 * share m_Beeped, so one scan leads to one delayed dismissal.
 */
using UnityEngine;
using System.Collections;
using RensaVel.Localization;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;

public class FlowInterstitialState : MonoBehaviour 
{
	private const string HIDDEN_APP_ID = "YOUR_HIDDEN_APP_ID";
	private const string SWAT_APP_ID = "YOUR_SWAT_APP_ID";
	private const string FROZEN_APP_ID = "YOUR_FROZEN_APP_ID";
		
	/// <summary>
	/// OnStateExit steps through these in the order listed and wraps from the last back to the
	/// first.
	/// </summary>
	public enum InterstitialFlavor
	{
		HiddenCytera,
		StarWars,
		FrozenFreeFall
	};
	
	public InterstitialFlavor InterstitialType = InterstitialFlavor.HiddenCytera;
	
	public GameObject InterstitialRootRef = null;
	public GameObject InterstitialSceneRef = null;
	public GameObject InterstitialResultsRef = null;
	
	public GameObject InterstitialScene_SW = null;
	public GameObject InterstitialUI_SW = null;
    public UIProductSpinner SW_SpinnerRef = null;
    public Product LightSaberRef = null;
    public Product OlafRef = null;
	
	public UITextRect FindPromptRef = null;
	/// <summary>
	/// Number of entries per shown interstitial. With 3, the first two entries dismiss at once and
	/// the third shows the content and resets the counter. A value of 1 or less shows it on every
	/// entry.
	/// </summary>
	public int Frequency = 3;
	/// <summary>
	/// Taken in Awake from the prompt's authored position. HiddenCytera_Intro slides the prompt
	/// back here on each search visit.
	/// </summary>
	private Vector3 FindPromptHomePosition = Vector3.zero;
	
	public Animator DoorAnimator = null;
	
	public UIImageRect StarWarsGameImageImg = null;
	public UITextRect StarWarsCTARef = null;
	public Material StarWarsInterstitialMat = null;
	public Material FrozenInterstitialMat = null;
	
	public AnimationCurve FindPromptMovementCurve = null;
	
	public HiddenTarget[] TargetList = null;
	private HiddenTarget m_TargetItem = null;

    public Transform StarburstRef = null;

    public Signal DismissSignal = null;
    private State  m_State = null;
    /// <summary>
    /// Counts entries since the last shown interstitial and is set back to 0 when one is shown.
    /// </summary>
    private int    m_Count = 0;

    /// <summary>
    /// Set only on a showing entry. It stays null until then, so OnStateExit leaves cameras alone
    /// after skipped visits.
    /// </summary>
    private Camera m_OldMainCamera = null;

    /// <summary>
    /// Authored rotations of the two spinnable products. They are restored on each scanning entry
    /// so a previous spin does not carry over.
    /// </summary>
    private Quaternion m_OriginalSaberOrientation = Quaternion.identity;
    private Quaternion m_OriginalOlafOrientation = Quaternion.identity;

    /// <summary>
    /// Set by the first OnBeep and cleared by ResetBeep or by a new scanning entry. While it is
    /// set, further beeps are ignored.
    /// </summary>
    private bool m_Beeped = false;

    /// <summary>
    /// FindPromptRef, LightSaberRef and OlafRef must be assigned, because their transforms are read
    /// without checks. The root is disabled here so nothing is visible until a showing entry.
    /// </summary>
    private void Awake()
    {
        m_State = gameObject.GetComponent<State>();
        m_State.EventDispatcher.AddListener<StateUpdateEvent>(OnStateUpdate);
        m_State.EventDispatcher.AddListener<StateEnterEvent>(OnStateEnter);
        m_State.EventDispatcher.AddListener<StateExitEvent>(OnStateExit);

		FindPromptHomePosition = FindPromptRef.transform.localPosition;
        m_OriginalSaberOrientation = LightSaberRef.transform.rotation;
        m_OriginalOlafOrientation = OlafRef.transform.rotation;

        InterstitialRootRef.SetActive(false);
	}
		
	private bool OnStateUpdate(StateUpdateEvent evnt)
	{
		return false;
	}
		
	private bool OnStateEnter(StateEnterEvent evnt)
	{
        // The counter is incremented before the compare. With Frequency 3 it reads 1 and 2 on the
        // first two entries, which dismiss, and 3 on the third, which shows.
        if ((m_Count += 1) < Frequency)
        {
            DismissSignal.ActivateSignal();
        }
        else
        {
            m_Count = 0;

            // Captured before any scene is switched on, so OnStateExit can re-enable the camera
            // that was main beforehand.
            m_OldMainCamera = Camera.main;
            
            InterstitialRootRef.SetActive(true);
            InterstitialResultsRef.SetActive(false);

            // Turned off up front; only the scanning flavors switch it back on.
            InterstitialUI_SW.SetActive(false);

            if (InterstitialType == InterstitialFlavor.HiddenCytera)
            {
                InterstitialSceneRef.SetActive(true);
                FindPromptRef.gameObject.SetActive(true);

                // pick a target to start!
                if (TargetList != null)
                {
                    // Random.Range with int arguments excludes the upper bound, so any index from
                    // 0 to Length-1 can come up. The target's object name, wrapped in braces, is
                    // its localization key, and TappedTarget compares against the same name.
                    m_TargetItem = TargetList[Random.Range(0, TargetList.Length)];
                    FindPromptRef.SetText(string.Format(LocUtil.Localize("{INTERSTITIAL_PROMPT}"), LocUtil.Localize("{" + m_TargetItem.name + "}")));
                }

                StartCoroutine("HiddenCytera_Intro");
            }
            else if (InterstitialType == InterstitialFlavor.StarWars || InterstitialType == InterstitialFlavor.FrozenFreeFall)
            {
                // Cleared so a beep left over from an earlier visit cannot block this visit's
                // first scan.
                m_Beeped = false;
                
                FindPromptRef.gameObject.SetActive(false);
                InterstitialScene_SW.SetActive(true);
                
                InterstitialUI_SW.SetActive(true);
	
				if (InterstitialType == InterstitialFlavor.StarWars)
				{
					LightSaberRef.gameObject.SetActive( true );
                    LightSaberRef.transform.rotation = m_OriginalSaberOrientation;
					
					OlafRef.gameObject.SetActive( false );
					
					// Both scanning flavors share one image and one call-to-action; only the
					// material and the localized text differ.
					StarWarsGameImageImg.renderer.material = StarWarsInterstitialMat;
                    StarWarsCTARef.SetText(LocUtil.Localize("{SW_CTA}"));
				}
				else
				{
					OlafRef.gameObject.SetActive( true );
                    OlafRef.transform.rotation = m_OriginalOlafOrientation;

					LightSaberRef.gameObject.SetActive( false );
					
					StarWarsGameImageImg.renderer.material = FrozenInterstitialMat;
                    StarWarsCTARef.SetText(LocUtil.Localize("{FROZEN_CTA}"));
                }
				
				StartCoroutine( "StarWars_Intro" );
			}
            
            // Refreshed after the scene objects have been toggled.
            InputManager input = FindObjectOfType(typeof(InputManager)) as InputManager;
            if (input)
            {
                input.RefreshCameraList();
            }
		}
		
		return false;
	}
		
	private bool OnStateExit(StateExitEvent evnt)
	{
        // Stops the endless wiggle and spin loops before the objects they animate are disabled.
        StopAllCoroutines();

        InterstitialRootRef.SetActive(false);
		InterstitialSceneRef.SetActive(false);
        InterstitialScene_SW.SetActive(false);
		// Called on every exit, including visits where TappedTarget never showed a result.
		ProductView.Instance.Hide();

        if (m_OldMainCamera != null)
        {
            m_OldMainCamera.enabled = true;
        }
		
		InputManager input = FindObjectOfType(typeof(InputManager)) as InputManager;
		if (input)
		{
			input.RefreshCameraList();
		}
		
		// move to next type
		if (InterstitialType == InterstitialFlavor.HiddenCytera)
		{
			InterstitialType = InterstitialFlavor.StarWars;
		}
        else if (InterstitialType == InterstitialFlavor.StarWars)
        {
            InterstitialType = InterstitialFlavor.FrozenFreeFall;
		}
        else
        {
            InterstitialType = InterstitialFlavor.HiddenCytera;
        }

        return false;
    }
		
  	/// <summary>
  	/// Back and play-now both leave through DismissSignal; play-now also opens a web page. Any
  	/// other button type does nothing. The pressed button must carry a GameButton.
  	/// </summary>
  	public void OnButtonPress(UIButton b)
    {
		GameButton gamebutton = b.GetComponent<GameButton>();
        if (gamebutton.ButtonType == GameButton.ButtonFunction.Back)
        {
            DismissSignal.ActivateSignal();
        }
        else if (gamebutton.ButtonType == GameButton.ButtonFunction.InterstitialPlayNow)
        {
            DismissSignal.ActivateSignal();
			Application.OpenURL("http://www.cytera.com");
        }
    }
	
	/// <summary>
	/// Only a name equal to the chosen target's object name counts, and a wrong name does nothing.
	/// A match swaps the search scene for the results view and stops the intro coroutine so
	/// SpinResults can take over.
	/// </summary>
	public void TappedTarget( string name )
	{
		Debug.Log("TappedTarget");
		Debug.Log(name + " vs " + m_TargetItem.name);
		
		if (name == m_TargetItem.name)
		{ 			
			InterstitialResultsRef.SetActive( true );

			ProductView.Instance.Show( m_TargetItem.name );

			InterstitialSceneRef.SetActive( false );
			
			StopAllCoroutines();
			StartCoroutine("SpinResults");
		}
	}
	
	/// <summary>
	/// Waits a frame, then closes the doors and places the prompt half the parent's width to the
	/// right and half its height down. For an 800x600 parent the prompt starts at (400, -300, goal
	/// z).
	/// </summary>
	IEnumerator HiddenCytera_Intro()
	{
        yield return null;
        DoorAnimator.Play("Doors_Closed");

        // move the question in
        Vector3     goalPos = FindPromptHomePosition;

        UIRect parentRect = FindPromptRef.transform.parent.GetComponent<UIRect>();
        Vector3 startPos = new Vector3(parentRect.Width * 0.5f, -parentRect.Height * 0.5f, goalPos.z);

        FindPromptRef.transform.localPosition = startPos;

        yield return new WaitForSeconds(1.0f);

        float          dur = 0.5f;
		// Eases over 0.5 s along the curve. The last frame stops short of t = dur, so the position
		// is snapped to the goal afterward.
		for (float t = 0.0f; t < dur; t += Time.deltaTime)
		{
			FindPromptRef.transform.localPosition = startPos + (goalPos - startPos) * FindPromptMovementCurve.Evaluate(t / dur);
			yield return null;
		}
		FindPromptRef.transform.localPosition = goalPos;

        DoorAnimator.SetTrigger("OpenDoors");

        yield return new WaitForSeconds(5.0f);

        // Runs until OnStateExit or a correct tap stops it. Each round wiggles the target for 0.5
        // s, then rests for 1 s.
        while (true)
        {
			Quaternion rot = m_TargetItem.VisualRef.rotation;
			float      wiggleDur = 0.5f;
			for (float t = 0.0f; t < wiggleDur; t += Time.deltaTime)
			{
				// sin(t·12π) completes six cycles in 0.5 s, tilting the target up to ±3 degrees
				// from the rotation captured at the start of the round. That rotation is restored
				// after the round.
				float    percent = Mathf.Sin(t * Mathf.PI * 12.0f) * 3.0f;
				m_TargetItem.VisualRef.rotation = rot * Quaternion.AngleAxis(percent, Vector3.left);
				
				yield return null;
			}
			m_TargetItem.VisualRef.rotation = rot;
			
			yield return new WaitForSeconds(1.0f);
		}
	}
	
	/// <summary>
	/// Loops until OnStateExit stops it. The starburst turns 45 degrees per second about local z
	/// and the shown product turns -90 degrees per second about its up axis, scaled by
	/// Time.deltaTime.
	/// </summary>
	IEnumerator SpinResults()
	{
		while (true)
		{
            StarburstRef.Rotate(new Vector3(0.0f, 0.0f, 45.0f * Time.deltaTime), Space.Self);

            ProductView.Instance.Product.transform.Rotate(Vector3.up, -90.0f * Time.deltaTime, Space.Self);
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Waits a frame after the scene is enabled, then gives the spinner the product that matches
	/// the current flavor.
	/// </summary>
	IEnumerator StarWars_Intro()
	{   
        yield return null;
		
		if (InterstitialType == InterstitialFlavor.StarWars)
		{
			SW_SpinnerRef.SetProduct(LightSaberRef);
        }
        else
		{
			SW_SpinnerRef.SetProduct(OlafRef);
        }
		
		yield return null;
	}

    /// <summary>
    /// The first beep plays the success sound and schedules BeepSequence. Beeps that come while
    /// m_Beeped is set are ignored, so one scan dismisses once.
    /// </summary>
    public void OnBeep(Product p)
    {
        if (!m_Beeped)
        {
            Fabric.EventManager.Instance.PostEvent("SFX/Beep/Success");
            m_Beeped = true;
            StartCoroutine("BeepSequence");
        }
    }

	public void BarcodeIsVisible()
    {
    }

	/// <summary>
	/// Restarting ResetBeep means the flag clears 0.5 s after the most recent loss of visibility
	/// rather than the first.
	/// </summary>
	public void BarcodeIsNotVisible()
	{
        if (m_Beeped)
        {
            StopCoroutine("ResetBeep");
            StartCoroutine("ResetBeep");
        }
    }

    private IEnumerator ResetBeep()
    {
        yield return new WaitForSeconds(0.5f);
        m_Beeped = false;
    }

    /// <summary>
    /// Dismisses 0.5 s after the beep and opens the page for the flavor current at that moment.
    /// </summary>
    private IEnumerator BeepSequence()
    {
        yield return new WaitForSeconds(0.5f);

        if (InterstitialType == InterstitialFlavor.StarWars)
        {
            DismissSignal.ActivateSignal();
		    Application.OpenURL("http://www.starwars.com");
        }
        else
        {
            DismissSignal.ActivateSignal();
		    Application.OpenURL("http://games.cytera.com/frozen-free-fall-app");
        }
    }    
}
