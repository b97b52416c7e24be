/*
 * Drains an enumerator synchronously, calling `MoveNext` until it ends. Yielded values are
 * ignored, and a null enumerator does nothing.
 */
using System.Collections;
using System.Collections.Generic;

namespace RensaVel.CoreUnitySystems.Utility
{
    public static class CoroutineHelper
    {
        public static void RunCoroutineToCompletion(IEnumerator coroutineEnumerator)
        {
            while (coroutineEnumerator != null && coroutineEnumerator.MoveNext()) { /*wait */ }
        }
    }
}
