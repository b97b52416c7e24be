/*
 * Base A/B testing component, holding state shared statically by every instance. `Awake` records
 * the latest instance as the singleton and keeps its GameObject across scene loads. `Configure`
 * fills the public fields from a dictionary. `Init` stores a callback and runs the virtual
 * `_Init`, and subclasses finish by calling `OnInitDone`, which sets the ready flag and invokes
 * that callback. Static getters return the caller's default when no instance exists; otherwise
 * they go to the virtual underscore versions, which here also return the default. The user ID
 * lives in PlayerPrefs under "ABTestID".
 */
using System.Collections.Generic;
using UnityEngine;

namespace RensaVel.CoreUnitySystems {

public class ABTestManager : MonoBehaviour, IConfigurable {
    #region Variables | Public

    public bool mUseIntegration;
    public bool mDebugOn;
    public string mAppIDIntegration = "AppIDIntegrationNotSet";
    public string mSecretIntegration = "SecretIntegrationNotSet";
    public string mAppIDProduction = "AppIDProductionNotSet";
    public string mSecretProduction = "SecretProductionNotSet";

    #endregion Variables | Public

    #region Variables | Protected

    protected static ABTestManager m_instance = null;
    /// <summary>
    /// Static, so it is shared across all subclasses. It stays false until `OnInitDone(true)`.
    /// </summary>
    protected static bool mIsDataReady = false;

    protected static DelegateABInitResult mInitCallback;

    #endregion Variables | Protected

    #region Implementation of IConfigurable

    public void Configure (IDictionary<string, object> dictionary) {
        AutoConfigurable.AutoConfigureObject(this, dictionary);
    }

    public void Reconfigure (IDictionary<string, object> dictionary) {
        Configure(dictionary);
    }

    #endregion
    public static ABTestManager Instance {
        get { return m_instance; }
    }

    public static bool IsDataReady { get { return mIsDataReady;} }

    protected virtual void Awake() {
        // A later `Awake` replaces any earlier instance.
        m_instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static string GetUserID() {
        // Without the key this returns `string.Empty`, which the Android init treats as not ready.
        if ( PlayerPrefs.HasKey("ABTestID") ) {
            return PlayerPrefs.GetString("ABTestID", string.Empty);
        }
        return string.Empty;
    }

    public static void SetUserID(string ID) {
        Logger.LogDebug(null, "ABTesting ID set to = [" + ID + "]");
        PlayerPrefs.SetString("ABTestID", ID);
    }

    public void Init(DelegateABInitResult callback) {
        Logger.LogDebug(this, "ABTesting Initializing from Default, use Integration = " + mUseIntegration.ToString() + " debug on = " + mDebugOn);
        // The callback must be stored first, because `_Init` may call `OnInitDone` synchronously,
        // as the base version does.
        mInitCallback = callback;
        _Init();
    }

    protected virtual void _Init() {
        //Android Integration : overide this, call native init, OnInitDone()
        //No Integration : OnInitDone(false)
        OnInitDone(false);
    }

    protected void OnInitDone(bool success) {
        if (mDebugOn) Logger.LogDebug(this, "ABTestManager.OnInitDone success=" + success);
        mIsDataReady = success;
        if (mInitCallback != null) mInitCallback(success);
    }

    //do not override the get methods, use the _ versions
    public static int GetInt(string content, string key, int defaultval) {
        // This is null before any manager has run `Awake`.
        if (Instance == null) {
            return defaultval;
        }
        return Instance._GetInt(content, key, defaultval);
    }

    public static float GetFloat(string content, string key, float defaultval) {
        if (Instance == null) {
            return defaultval;
        }
        return Instance._GetFloat(content, key, defaultval);
    }

    public static string GetString(string content, string key, string defaultval) {
        if (Instance == null) {
            return defaultval;
        }
        return Instance._GetString(content, key, defaultval);
    }

    // do return default value here.
    // android plugin might be missing, so ios fallback etc.
    protected virtual int _GetInt(string content, string key, int defaultval) {
        return defaultval;
    }

    protected virtual float _GetFloat(string content, string key, float defaultval) {
        return defaultval;
    }

    protected virtual string _GetString(string content, string key, string defaultval) {
        return defaultval;
    }

}

}
