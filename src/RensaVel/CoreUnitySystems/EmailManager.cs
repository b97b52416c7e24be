/*
 * Composes emails. By default it opens a mailto URL with an escaped subject and body, and
 * subclasses override ComposeEmail and SetMessageObjectName for native routes. Results arrive as
 * strings in OnEmailDone, which forwards them to one static callback set by SetResultCallback. A
 * result counts as success only when it equals RESULT_SUCCESSFUL. Configure and Reconfigure both
 * fill public fields, such as the support address and app name, from a dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RensaVel.CoreUnitySystems;

namespace RensaVel.CoreUnitySystems
{
    public class EmailManager : MonoBehaviour, IConfigurable
    {
        public string mCustomerSupportEmailAddress = "TODO";
        public string mAppName = "TODO";

        /// <summary>
        /// Static, so it is shared by every instance. Each SetResultCallback replaces the previous
        /// callback, and a null callback makes OnEmailDone only log.
        /// </summary>
        private static DelegateEmailResult mEmailCallback = null;
        public const string RESULT_SUCCESSFUL       = "0";
        public const string RESULT_CANCELED_DISCARDED  = "1";
        public const string RESULT_CANCELED_SAVED      = "2";
        public const string RESULT_NOEMAIL          = "3";

        #region IConfigurable implementation
        public void Configure(IDictionary<string, object> dictionary)
        {
            AutoConfigurable.AutoConfigureObject(this, dictionary);
        }

        public void Reconfigure(IDictionary<string, object> dictionary)
        {
            Configure(dictionary);
        }
        #endregion


        protected static EmailManager m_instance = null;
        public static EmailManager Instance {get {return m_instance;}}

        void Awake()
        {
            // Each Awake overwrites the static, so the last instance awakened is returned.
            // Instance is null until some Awake runs.
            m_instance = this;
        }


        public static void SetResultCallback( DelegateEmailResult emailCallback)
        {
            mEmailCallback = emailCallback;
        }

        public void SendCustomerSupportEmail(string dmoid)
        {
            // With mAppName "Foo" the subject is "Foo" Support, with the quotes kept. The body
            // uses <br/> breaks and puts dmoid, version, device and OS below the do-not-delete
            // marker.
            string subjectLine = "\"" + mAppName + "\" Support";
            string messageBody = "<br/>";
            messageBody += "Please describe the issue you were experiencing below:<br/><br/><br/>-----Do Not Delete Below This Line-----<br/>";
            messageBody += dmoid + "<br/>";
            messageBody += "Game Version: " + EnvironmentManager.BundleVersion.ToString() + "<br/>";
            messageBody += "Device: " + SystemInfo.deviceName + " " + SystemInfo.deviceModel + "<br/>";
            messageBody += "OS: " + SystemInfo.operatingSystem;

            ComposeEmail(mCustomerSupportEmailAddress, subjectLine,messageBody);
        }

        public virtual void ComposeEmail(string emailAddress, string subject, string body)
        {
            Logger.LogDebug(this, "Sending email to "+emailAddress, Logger.TagFlags.NO_TAG);
            Logger.LogDebug(this, "---Subject = "+subject, Logger.TagFlags.NO_TAG);
            Logger.LogDebug(this, "---Body = "+body, Logger.TagFlags.NO_TAG);

            // On this base class SetMessageObjectName is empty, so the call has an effect only in
            // subclasses.
            SetMessageObjectName(name);
            try
            {
                // EscapeDataString percent-encodes subject and body, so a space becomes %20 and
                // "&" becomes %26, and they cannot split the query string. The address is not
                // escaped.
                Application.OpenURL("mailto:" + emailAddress + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body));
            }
            catch (Exception e)
            {
                Logger.LogFatal(this, "Mail error :: " + e.Message, Logger.TagFlags.NO_TAG);
            }       
        }

        public virtual void SetMessageObjectName(string objname)
        {
        }


        public void OnEmailDone(string message)
        {
            Logger.LogDebug(this, "Email program closed with message = "+message, Logger.TagFlags.NO_TAG);
            if (mEmailCallback != null)
            {
                // Only "0" gives true. Any other code, such as "1", gives false along with the raw
                // message.
                mEmailCallback(message == RESULT_SUCCESSFUL, message);
            }
        }
    }
}
