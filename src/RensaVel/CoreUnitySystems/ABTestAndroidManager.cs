/*
 * Starts the A/B testing service through a native Android plugin and reads test values from it.
 * `_Init` needs a stored user ID. It then takes the plugin's singleton as `_bridge` and calls the
 * static `Initialize` with either the integration or the production credentials, along with this
 * GameObject's name and a callback method name. The result comes back later to
 * `_ABTestingInitDone`, which sets the shared ready flag through `OnInitDone`. Until that flag is
 * true, each getter returns its default and never touches `_bridge`.
 */
using UnityEngine;

namespace RensaVel.CoreUnitySystems {
public class ABTestAndroidManager : ABTestManager {
    private AndroidJavaObject _bridge = null;

    protected override void _Init() {
        Logger.LogDebug(this, "ABTesting Initializing from Android, use Integration = " + mUseIntegration.ToString() + " debug on = " + mDebugOn);

        // `GetUserID` returns `string.Empty` when PlayerPrefs has no "ABTestID" key. In that case
        // init reports failure at once and the plugin is never loaded.
        string AB_ID = GetUserID();
        if (AB_ID == string.Empty) {
            Logger.LogWarning(this, "DMOID notready for ABTEsting");
            OnInitDone(false);
            return;
        }

        using (AndroidJavaClass plugin_class = new AndroidJavaClass("com.ct.abtestingunity.ABTestingUnity")) {
            if (plugin_class != null) {
                _bridge = plugin_class.CallStatic<AndroidJavaObject>("getInstance");

                string app = "a";
                if (EnvironmentManager.IsAmazon)
                    app = "am";

                if (mDebugOn) _bridge.Call("SetDebugLog", 1);
                else _bridge.Call("SetDebugLog", 0);
                // The integration flag decides both the credential pair and the 1/0 argument. The
                // method name string must match `_ABTestingInitDone` exactly, or the native result
                // has nowhere to arrive.
                if (mUseIntegration) plugin_class.CallStatic("Initialize", GetUserID(), mAppIDIntegration, mSecretIntegration, gameObject.name, "_ABTestingInitDone", 1, app);
                else plugin_class.CallStatic("Initialize", GetUserID(), mAppIDProduction, mSecretProduction, gameObject.name, "_ABTestingInitDone", 0, app);
            } else Logger.LogFatal(this, "com.ct.abtestingunity.ABTestingUnity");
        }

    }

    /// <summary>
    /// Only the exact string "0" counts as success. For example, "1" or an empty result leaves
    /// `IsDataReady` false.
    /// </summary>
    public void _ABTestingInitDone(string result) {
        Logger.LogDebug(this, "Abtest Init returns [" + result + "]");
        OnInitDone(result == "0");
    }


    /// <summary>
    /// The ready flag becomes true only after a successful init, which happens only after `_bridge`
    /// was assigned. So the bridge call is reached only with a live bridge.
    /// </summary>
    protected override int _GetInt(string content, string key, int defaultval) {
        //return defaultval if pass something in defaultval, otherwise return 0
        int ret = defaultval;
        if (IsDataReady == false) {
            Logger.LogWarning(this, "ABTEST Data not ready for get int " + key);
        }
        else ret = _bridge.Call<int>("GetIntResult", content, key, defaultval);
        Logger.LogDebug(this, string.Format("Abtest GetInt {0} {1} {2} returning {3}", content, key, defaultval, ret));
        return ret;
    }

    protected override float _GetFloat(string content, string key, float defaultval) {

        //return defaultval if pass something in defaultval, otherwise return 0
        float ret = defaultval;
        if (IsDataReady == false) {
            Logger.LogWarning(this, "ABTEST Data not ready for get float " + key);
        }
        else ret = _bridge.Call<float>("GetFloatResult", content, key, defaultval);
        Logger.LogDebug(this, string.Format("Abtest GetFloat {0} {1} {2} returning {3}", content, key, defaultval, ret));
        return ret;
    }

    protected override string _GetString(string content, string key, string defaultval) {
        //return defaultval if pass something in defaultval, otherwise return ""
        string ret = defaultval;
        if (IsDataReady == false) {
            Logger.LogWarning(this, "ABTEST Data not ready for get string " + key);
        }
        else ret = _bridge.Call<string>("GetStringResult", content, key, defaultval);
        Logger.LogDebug(this, string.Format("Abtest GetString {0} {1} {2} returning {3}", content, key, defaultval, ret));
        return ret;
    }

    /// <summary>
    /// Unity calls this on both pause and resume. `_bridge` is still null when init stopped before
    /// the plugin was loaded.
    /// </summary>
    void OnApplicationPause(bool paused) {
        if (_bridge != null) {
            _bridge.Call("FlushLog");
        }
    }
}

}
