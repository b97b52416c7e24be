/*
 * Sends email on Android by passing the address, subject and body to a Java class through Unity's
 * AndroidJavaClass bridge, in place of the base class's mailto URL. Before each send it passes
 * this component's GameObject name to the Java class's static SetCallbackGameObjectName. Missing
 * Java classes or instances are logged as fatal, and no exception is raised.
 */
using System;
using UnityEngine;
using RensaVel.CoreUnitySystems;

namespace RensaVel.CoreUnitySystems
{
    public class EmailAndroidManager : EmailManager
    {
        public EmailAndroidManager()
        {
        }

        public override void ComposeEmail(string emailAddress, string subject, string body)
        {
            Logger.LogDebug(this, "Sending email to Android "+emailAddress, Logger.TagFlags.NO_TAG);
            Logger.LogDebug(this, "---Subject = "+subject, Logger.TagFlags.NO_TAG);
            Logger.LogDebug(this, "---Body = "+body, Logger.TagFlags.NO_TAG);
           
            // `name` is the GameObject's name, and it is set on the Java side before SendEmail is
            // called.
            SetMessageObjectName(name);
            // The using block disposes this class reference when the send finishes, whichever
            // branch ran.
            using (AndroidJavaClass cls_EmailManager = new AndroidJavaClass("com.cytera.emailmanager.EmailManager"))
            {
                if (cls_EmailManager != null)
                {
                    // GetInstance returns a Java object whose reference is disposed right after
                    // SendEmail. That happens only on the non-null branch.
                    AndroidJavaObject managerInstance = cls_EmailManager.CallStatic<AndroidJavaObject>("GetInstance");
                    if (managerInstance != null)
                    {
                        managerInstance.Call("SendEmail", emailAddress, subject, body);
                        managerInstance.Dispose();
                    }
                    else
                    {
                        Logger.LogFatal(this, "getInstance JAVA Object MISSING from com.cytera.emailmanager.EmailManager", Logger.TagFlags.NO_TAG);
                    }
                }
                else
                {
                    Logger.LogFatal(this, "com.cytera.emailmanager.EmailManager  CLASS MISSING", Logger.TagFlags.NO_TAG);
                }
            }
        }

        public override void SetMessageObjectName(string objname)
        {
            using (AndroidJavaClass cls_EmailManager = new AndroidJavaClass("com.cytera.emailmanager.EmailManager"))
            {
                if (cls_EmailManager != null)
                {
                    // This is a static Java call, so the name is stored on the class and not on an
                    // instance.
                    cls_EmailManager.CallStatic("SetCallbackGameObjectName", objname);
                }
                else
                {
                    Logger.LogFatal(this, "com.cytera.emailmanager.EmailManager  CLASS MISSING", Logger.TagFlags.NO_TAG);
                }
            }
        }
    }
}
