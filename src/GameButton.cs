/*
 * Tags a UI button with the function it performs and plays a click sound on press. Other
 * components read ButtonType to decide what the press means. For example, FlowSignState checks for
 * SignClear and SignOK. The Fabric event manager is cached in Start and used by OnButtonPress.
 */
using UnityEngine;

public class GameButton : MonoBehaviour {
    public enum ButtonFunction {
        None = 0,
        Play,
        Scores,
        Options,
        Catalog,
        ReferralStore,
        Pause,
        MusicToggle,
        SFXToggle,
        Exit,
        Resume,
        Share,
        Replay,
        Back,
        NextItem,
        PreviousItem,
        About,
        Support,
        TermsOfService,
        PrivacyPolicy,
        SignClear,
        SignOK,
        DifficultyEasy,
        DifficultyNormal,
        DifficultyHard,
        HowToPlay,
        InterstitialPlayNow,
        ProductUnlock_OK,
        PlatformLeaderboard,
        /// <summary>
        /// Keypad_Start and Keypad_0 share a value, so Keypad_n equals Keypad_Start plus n.
        /// Catalog_Tab_Start works the same way.
        /// </summary>
        Keypad_Start,
        Keypad_0 = Keypad_Start,
        Keypad_1,
        Keypad_2,
        Keypad_3,
        Keypad_4,
        Keypad_5,
        Keypad_6,
        Keypad_7,
        Keypad_8,
        Keypad_9,
        Keypad_Backspace,
        Keypad_Enter,
        Keypad_Recall,
        Challenges,
        Catalog_Prev,
        Catalog_Next,
        Catalog_Tab_Start,
        Catalog_Tab_0 = Catalog_Tab_Start,
        Catalog_Tab_1,
        Catalog_Tab_2,
        Catalog_Tab_3,
        Catalog_Tab_4,
        Catalog_Tab_5,
        Catalog_Tab_6,
        Catalog_Tab_7,
        Catalog_Tab_8,
        GooglePlayToggle
    }
    public ButtonFunction ButtonType;
    public bool PlayButtonSound = true;
    /// <summary>
    /// Fabric event posted on press; set PlayButtonSound to false to silence it.
    /// </summary>
    public string eventName = "UI/Button";

    private Fabric.EventManager m_EventMgr;

	// Use this for initialization
	void Start () {
        this.m_EventMgr = Fabric.EventManager.Instance;
	}

    public void OnButtonPress(UIButton b) {
        if (this.PlayButtonSound) {
            this.m_EventMgr.PostEvent(eventName);
        }
    }
}
