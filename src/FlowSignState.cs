/*
 * Runs the high-score signing step of a state machine: when its State is entered, it records the
 * score and either moves straight on or shows a signing menu. Awake subscribes the enter, update
 * and exit handlers to the sibling State component. If the score places, OnStateEnter pauses the
 * game, fills in the rank and nametag, and starts SetupSequence, which shows the last saved
 * signature as a faded preview. Drawing on the pad marks the signature as changed. The OK button
 * or Escape saves either the new drawing or the cached signature for the place, then fires
 * ContinueSignal.
 */
using System.IO;
using System.Collections;
using UnityEngine;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;
using RensaVel.Localization;

public class FlowSignState : MonoBehaviour {
    /// <summary>
    /// Key under which the cache file name is stored; the value is resolved against
    /// persistentDataPath when read back.
    /// </summary>
    private const string PREF_LAST_SIGNATURE_PATH = "Last_Signature_Path";
    private const string PREF_LAST_SIGNATURE_PATH_VAL = "LastSignature.png";


    public GameObject SignMenuRootRef;
    public UIScribblePad PadRef;
    public Signal ContinueSignal;
    private State m_State;
    /// <summary>
    /// Place returned by the high-score check; it stays -1 until the first enter.
    /// </summary>
    private int m_Place = -1;
    public Texture DefaultSignatureTex;
    /// <summary>
    /// Reset on each enter and set by OnScribbleDraw; decides which texture _okPressed saves.
    /// </summary>
    private bool m_SignatureModified = false;

    /// <summary>
    /// Either the texture loaded from the last-signature file or the default texture cast to
    /// Texture2D.
    /// </summary>
    private Texture2D m_CachedSignature;

    public UIImageRect NametagRef;
    public UITextRect PlayerRankTextRef;

    public Color[] PlayerLevelColors;

    private void Awake() {
        this.m_State = this.gameObject.GetComponent<State>();
        this.m_State.EventDispatcher.AddListener<StateUpdateEvent>(OnStateUpdate);
        this.m_State.EventDispatcher.AddListener<StateEnterEvent>(OnStateEnter);
        this.m_State.EventDispatcher.AddListener<StateExitEvent>(OnStateExit);
        this.SignMenuRootRef.SetActive(false);
    }

    #region Event Responders
    private bool OnStateUpdate(StateUpdateEvent evnt) {
        // Escape takes the same path as the OK button, saving and continuing.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            this._okPressed();
        }
        return false;
    }

    private bool OnStateEnter(StateEnterEvent evnt) {
        InputManager mgr = GameObject.FindObjectOfType<InputManager>();
        mgr.SingleInputMode = true;
        this.m_SignatureModified = false;

        bool hit = false;
        // Fills m_Place, which _okPressed later uses to save the signature for that place.
        hit = HighScoreManager.Instance.checkAndRecordHighScore(GameLogicManager.Instance.Score, out this.m_Place);
        GameLogicManager.Instance.LastPlace = this.m_Place;

        if (!hit) {
            // Continues one frame later through the coroutine, without showing the menu.
            this.StartCoroutine("SkipContinue");
        } else {
            this.SignMenuRootRef.SetActive(true);

            Fabric.EventManager.Instance.PostEvent("UI/ChaChing");
            Fabric.EventManager.Instance.PostEvent("UI/PrintReceipt");

            GameLogicManager.Instance.SetGamePaused(true);

            //set Nametag and Rank
            this.PlayerRankTextRef.SetText(LocUtil.Localize("{RANK_" + ProfileManager.Instance.PlayerLevel + "}"));
            string nametagName = "NameTag";
            // Only levels of 8 or higher get their own sprite: level 9 uses "NameTag-9", while
            // level 7 uses plain "NameTag".
            if (ProfileManager.Instance.PlayerLevel >= 8) {
                nametagName += "-" + ProfileManager.Instance.PlayerLevel;
            }
            this.NametagRef.SetAtlasAndRect(this.NametagRef.Atlas, nametagName);
            // Clamps the level to the last colour: with 8 colours, level 10 uses index 7.
            this.NametagRef.TintColor = this.PlayerLevelColors[Mathf.Min(ProfileManager.Instance.PlayerLevel, this.PlayerLevelColors.Length - 1)];

            this.NametagRef.markDirty();
            this.StartCoroutine("SetupSequence");
        }

        return false;
    }

    private bool OnStateExit(StateExitEvent evnt) {
        this.SignMenuRootRef.SetActive(false);
        return false;
    }

    public void OnButtonPress(UIButton b) {
        GameButton btn = b.GetComponent<GameButton>();
        if (btn.ButtonType == GameButton.ButtonFunction.SignClear) {
            if (this.PadRef != null) {
                this.PadRef.Clear();
            }
        } else if (btn.ButtonType == GameButton.ButtonFunction.SignOK) {
            this._okPressed();
        }
    }
    #endregion

    private void _okPressed() {
        if (this.m_SignatureModified) {
            if (this.PadRef != null) {
                string filename = HighScoreManager.Instance.saveTextureForPlace(this.PadRef.ScribbleTexture, this.m_Place);
                string path = Path.Combine(Application.persistentDataPath, filename);

                // save a copy for next time
                string cachePath = Path.Combine(Application.persistentDataPath, PREF_LAST_SIGNATURE_PATH_VAL);
                // The cache file is updated only if the save produced a file. The old copy is
                // deleted first because File.Copy without overwrite throws when the target exists.
                if (File.Exists(path)) {
                    PlayerPrefs.SetString(PREF_LAST_SIGNATURE_PATH, PREF_LAST_SIGNATURE_PATH_VAL);
                    if (File.Exists(cachePath)) {
                        File.Delete(cachePath);
                    }
                    File.Copy(path, cachePath);
                }
            }
        } else {
            if (this.PadRef != null) {
                // Without a new drawing, the place gets the cached signature (the last one or the
                // default), and the cache file is left unchanged.
                HighScoreManager.Instance.saveTextureForPlace(this.m_CachedSignature, this.m_Place);
            }
        }
        Debug.Log("continuing...");
        this.ContinueSignal.ActivateSignal();
    }

    private IEnumerator SetupSequence() {
        // Waits one frame after OnStateEnter has activated the menu before touching the pad.
        yield return null;

        //Grab last signor changed and use that
        if (PlayerPrefs.HasKey(FlowSignState.PREF_LAST_SIGNATURE_PATH)) {
            string path = PlayerPrefs.GetString(FlowSignState.PREF_LAST_SIGNATURE_PATH);
            string fullPath = Path.Combine(Application.persistentDataPath, path);
            Debug.Log("looking for:" + fullPath);
            if (File.Exists(fullPath)) {
                byte[] pngData = File.ReadAllBytes(fullPath);
                // Reuses the loaded texture across visits, but never loads into the default asset.
                // The 4x4 size is replaced when LoadImage reads the PNG.
                if (this.m_CachedSignature == null || this.m_CachedSignature == this.DefaultSignatureTex) {
                    this.m_CachedSignature = new Texture2D(4, 4, TextureFormat.ARGB32, false);
                }
                this.m_CachedSignature.LoadImage(pngData);
                this.m_CachedSignature.Apply();
                if (this.PadRef != null) {
                    this.PadRef.Clear(false);
                    this.PadRef.renderer.material.mainTexture = this.m_CachedSignature;
                    this.PadRef.GetComponent<UIImageRect>().TintColor = new Color(1f, 1f, 1f, 0.33f);
                    this.PadRef.GetComponent<UIImageRect>().markDirty();
                    Debug.Log("set to cached signature! " + this.m_CachedSignature.width + "x" + this.m_CachedSignature.height);
                    // Skips the default-texture setup below. If PadRef is null, control falls
                    // through and the final block also does nothing.
                    yield break;
                }
            } else {
                // The cast gives null if the default texture is not a Texture2D.
                this.m_CachedSignature = this.DefaultSignatureTex as Texture2D;
            }
        } else {
            this.m_CachedSignature = this.DefaultSignatureTex as Texture2D;
        }

        if (this.PadRef != null) {
            this.PadRef.Clear(false);
            this.PadRef.renderer.material.mainTexture = this.DefaultSignatureTex;
            // A third of full opacity marks the default as a preview until the player draws.
            this.PadRef.GetComponent<UIImageRect>().TintColor = new Color(1f, 1f, 1f, 0.33f);
            this.PadRef.GetComponent<UIImageRect>().markDirty();
        }
    }

    public void OnScribbleDraw(UIScribblePad p) {
        if (!this.m_SignatureModified) {
            this.m_SignatureModified = true;
        }

        // Any stroke restores full opacity to the pad image that SetupSequence faded.
        p.GetComponent<UIImageRect>().TintColor = new Color(1f, 1f, 1f, 1f);
        p.GetComponent<UIImageRect>().markDirty();
    }

    public void OnScribbleClear(UIScribblePad p) {}

    private IEnumerator SkipContinue() {
        yield return null;
        this.ContinueSignal.ActivateSignal();
    }
}
