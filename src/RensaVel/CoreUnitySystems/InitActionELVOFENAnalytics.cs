/*
 * Init step that creates an AnalyticsManager and calls its Initialize, but only when the
 * configurator reports that system as enabled. Android and iPhone register the same type as the
 * default. OnComplete runs in both cases, before the coroutine's single yield.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
    public class InitActionELVOFENAnalytics : CrossPlatformInitAction
    {
        public InitActionELVOFENAnalytics()
            : base(typeof(RensaVel.CoreUnitySystems.AnalyticsManager),true,false     )
        {
            AddType(RuntimePlatform.Android, typeof(RensaVel.CoreUnitySystems.AnalyticsManager));
            AddType(RuntimePlatform.IPhonePlayer, typeof(RensaVel.CoreUnitySystems.AnalyticsManager));
        }
        public override IEnumerator Perform()
        {
            if (this.Configurator.IsSystemEnabled(typeof(AnalyticsManager)))
            {
                CreateInstance();
                // If CreateInstance produced nothing, Initialize is skipped but the step still
                // completes.
                if (Instance != null)
                {
                    AnalyticsManager amgr = Instance as AnalyticsManager;
                    amgr.Initialize();
                }
            }
            OnComplete();
            yield return null;
        }
    }
}
