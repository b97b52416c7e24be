/*
 * Adds nothing to `ABTestManager`, so every lookup returns its default value.
 */
using UnityEngine;

namespace RensaVel.CoreUnitySystems {

public class ABTestIOSManager : ABTestManager {
}

}
