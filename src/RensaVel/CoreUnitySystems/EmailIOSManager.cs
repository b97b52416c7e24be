/*
 * Adds nothing to EmailManager, so iOS keeps the base class's mailto URL behaviour.
 */
using UnityEngine;
using RensaVel.CoreUnitySystems;

namespace RensaVel.CoreUnitySystems
{
    public class EmailIOSManager : EmailManager
    {
        public EmailIOSManager() : base()
        {
        }

    }
}
