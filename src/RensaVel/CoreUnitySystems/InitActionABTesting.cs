/*
 * Registers `ABTestManager` as the default type, with per-platform subclasses for iPhone, Android
 * and an "Amazon" Android variant. `Perform` creates the matching instance and calls `Init` with a
 * callback that only logs. An exception is logged and reported as failure.
 */
using System.Collections;
using System;
using UnityEngine;

namespace RensaVel.CoreUnitySystems {

public class InitActionABTesting : CrossPlatformInitAction
{
    public InitActionABTesting()
        : base(typeof(ABTestManager), true, false)
    {
        AddType(RuntimePlatform.IPhonePlayer, typeof(ABTestIOSManager));
        AddType(RuntimePlatform.Android, typeof(ABTestAndroidManager));
        AddType(RuntimePlatform.Android, "Amazon", typeof(ABTestAmazonManager));
    }

    public override System.Collections.IEnumerator Perform()
    {
        CreateInstance();

        if (Instance != null)
        {
            try
            {
                ABTestManager m = Instance as ABTestManager;
                m.Init(new DelegateABInitResult(DelegateABTestingInit));
            }
            catch (System.Exception e)
            {
                Logger.LogFatal(this, "InitActionABTesting Init exception " + e.Message);
                DelegateABTestingInit(false);
            }
        }

        // Runs whatever the init result, so the native callback is never awaited.
        OnComplete();

        yield return null;
    }

    void DelegateABTestingInit(bool success)
    {
        Logger.LogDebug(this, "ABTesting init returns " + success.ToString());
    }
}

}
