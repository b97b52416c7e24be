/*
 * Startup step that registers GooglePlayGameServicesAndroidManager as the Android implementation
 * of GooglePlayGameServicesManager. Perform then creates the GameObject that hosts
 * GooglePlayServicesEventReceiver, builds the platform instance and calls Init on it, so
 * GooglePlayGameServicesManager.Instance is set before completion is signalled.
 */
using System.Collections;
using UnityEngine;
namespace RensaVel.CoreUnitySystems
{
    public class InitActionGooglePlayGameServices : CrossPlatformInitAction
    {
        public InitActionGooglePlayGameServices()
            : base(typeof(GooglePlayGameServicesManager), true, false)
        {
            AddType(RuntimePlatform.Android, "Google", typeof(GooglePlayGameServicesAndroidManager));
        }

        public override IEnumerator Perform()
        {
            GameObject googlePlayServicesObject = new GameObject();
            googlePlayServicesObject.AddComponent<GooglePlayServicesEventReceiver>();
            // This name must match the lookup in GooglePlayServicesEventReceiver.Instance.
            googlePlayServicesObject.name = "GooglePlayServicesEventReceiver";
            CreateInstance();
            // When no instance was created, Init is skipped and
            // GooglePlayGameServicesManager.Instance stays null, but OnComplete still runs.
            if (base.Instance != null)
            {
                GooglePlayGameServicesManager googlePlayGameServicesManager = base.Instance as GooglePlayGameServicesManager;
                googlePlayGameServicesManager.Init();
            }
            OnComplete();
            yield return null;
        }
    }
}
