/*
 * Init step that registers EmailIOSManager for iPhone and EmailAndroidManager for Android, with
 * EmailManager passed to the base constructor. Perform calls CreateInstance and OnComplete with no
 * enabled check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RensaVel.CoreUnitySystems;

namespace RensaVel.CoreUnitySystems
{
    public class InitActionEmail : CrossPlatformInitAction
    {

        public InitActionEmail()
            : base(typeof(EmailManager),true,false)
        {
            AddType(RuntimePlatform.IPhonePlayer,typeof(EmailIOSManager));
            AddType(RuntimePlatform.Android,typeof(EmailAndroidManager));
         
        }

        public override IEnumerator Perform()
        {
            CreateInstance();
            OnComplete();
            yield return null;
        }


        
    }
}
