/*
 * Puts a GcsRequester and a JSON response handler behind one object that GCS drives. The
 * requester's server-response event records the server time. sync issues a request unless the
 * handler is updating. process runs the requester's ParseUpdate as a coroutine on the host
 * MonoBehaviour. Status properties forward to the requester, while queries, the cache and the lock
 * state forward to the handler. A null language in a query becomes the settings' default.
 */
using System;
using System.Collections.Generic;
using RensaVel.CoreUnitySystems;
using UnityEngine;

namespace RensaVel.GCS
{
    public class GcsCache
    {

        public const string gcsVersion = "1.1.0 20131014";

        GcsSettings m_settings;
        MonoBehaviour m_unityObject;
        GcsRequester m_requester;
        IGcsResponseHandler m_handler;

        /// <summary>
        /// Holds default(DateTime) until the first ServerRespondedCallback arrives.
        /// </summary>
        DateTime m_lastServerCheck;

        public GcsCache (GcsSettings settings, MonoBehaviour gameObject)
        {
            m_settings = settings;
            m_unityObject = gameObject; // since this is a non monobehavior class, we must pass in mono behavior class to use coroutine.

            //we log this because apps will probably have multiple versions of gcs 
            //included from their own plugins. This also lets us know at a glance which version it is
            Logger.LogDebug (this, "[ELVOFEN_GCS] " + gcsVersion, Logger.TagFlags.CORE);

            m_requester = new GcsRequester (m_unityObject, settings);
            // Each server response overwrites m_lastServerCheck, and the handler always returns
            // true.
            m_requester.ServerRespondedCallback += onServerResponded;
            m_handler = new GcsResponseHandlerJson (settings);
            // The handler is given the same requester that this cache drives.
            m_handler.requester = m_requester;
        }

        bool onServerResponded (DateTime serverTime, EventArgs args)
        {

            m_lastServerCheck = serverTime;

            return true;
        }

        public void sync (bool force = false)
        {

            Logger.LogDebug (this, "[ELVOFEN_GCS] GCS Sync requested.", Logger.TagFlags.CORE);

            // If the handler is mid-update and force is false, no request goes out, though "Sync
            // requested" is still logged. GCS.sync never passes force.
            if (force || !m_handler.isUpdating) {
                Logger.LogDebug (this, "[ELVOFEN_GCS] server request issued.", Logger.TagFlags.CORE);
                m_requester.Request ();  
            }

        }

        public object queryValue (string sectionCode, string propertyCode, bool enforceType = false, string language = null)
        {

            // default to device locale or English
            string lang = (language != null) ? language : m_settings.defaultLanguage;
        
            return m_handler.queryValue (sectionCode, propertyCode, enforceType, lang);
        }

        public IDictionary<string, object> querySection (string sectionCode, string language = null)
        {

            // default to locale or English
            string lang = (language != null) ? language : m_settings.defaultLanguage;
        
            return m_handler.querySection (sectionCode, lang);
        }

        public string queryLocalizedString (string textId, string langCode)
        {
            // The text id is looked up as a property of the defaultSectionDevon section.
            object obj = queryValue (m_settings.defaultSectionDevon, textId, false, langCode);

            if (obj is string) {
                return obj as string;
            }

            // Non-string values are converted, so an int 5 becomes "5", and a missing value
            // becomes an empty string.
            return (obj != null) ? obj.ToString () : string.Empty;
        }

        public void TimeOut ()
        {
            // When the requester is not syncing this does nothing, so a late timeout cannot cancel
            // a finished sync.
            if (m_requester.isSyncing) {
                m_requester.TimeOut ();
            }
        }

        public bool hasCompletedDownload {
            get {
                return m_requester.hasCompletedDownload;
            }
        }

        /// <summary>
        /// Write-only. GCS sets it from Application.internetReachability before calling sync.
        /// </summary>
        public bool reachability {
            set {
                m_requester.reachability = value;
            }
        }

        public void process ()
        {
            // GCS.Update detects the end of parsing by polling hasCompletedDownload and
            // hasUnprocessedData.
            m_unityObject.StartCoroutine (m_requester.ParseUpdate ());
        }

        public bool hasUnprocessedData {
            get {
                return m_requester.hasUnprocessedData;
            }
        }

        public bool isSyncing {
            get {
                return m_requester.isSyncing;
            }
        }

        public void lockCache ()
        {
            // The lock lives on this handler, so it is not carried over when GCS.init builds a new
            // GcsCache.
            m_handler.lockStatus = true;
        }

        public void unlockCache ()
        {
            m_handler.lockStatus = false;
        }

        #region getters

        public IDictionary<string, object> cache {
            get {
                return m_handler.cache;
            }
        }

        public DateTime lastServerCheck {
            get {
                return m_lastServerCheck;
            }
        }

        /// <summary>
        /// lastModifiedCache comes from the handler and lastModifiedServer from the requester, so
        /// the two can be compared.
        /// </summary>
        public DateTime lastModifiedCache {
            get {
                return m_handler.lastModified;
            }
        }

        public DateTime lastModifiedServer {
            get {
                return m_requester.updateModified;
            }
        }

        #endregion
    }
}
