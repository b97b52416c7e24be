using UnityEngine;

namespace RensaVel.CoreUnitySystems {

/// <summary>
/// Behaves exactly like the Android manager; it is registered separately for the Amazon entry.
/// </summary>
public class ABTestAmazonManager : ABTestAndroidManager {
// go go gadget lazy coding, inherit everything from android
}

}
