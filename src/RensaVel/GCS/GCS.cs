using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using RensaVel.CoreUnitySystems;
using UnityEngine;

namespace RensaVel.GCS
{
    /// <summary>
    /// Unity wrapping class for GCS SDK. Contains convenient subscript operator for accessing cache.
    /// </summary>
    public class GCS : MonoBehaviour
    {
        // client facing interface

        public const string GCS_INIT_SUCCESS = "Done";
        /// <summary>
        /// Given to the init callback with false when the sync timer runs out; GCS_INIT_SUCCESS
        /// goes with true.
        /// </summary>
        public const string GCS_INIT_CANCELED = "Canceled";

        public static GCS Instance;
        
        public static bool ForceDisableGCS = false;

        ///<summary>
        /// if server request times out, GCS will notify apps on what's going on
        ///</summary>
        protected static float mTimeOutTime = 45.0f;

        /// <summary>
        /// Read only when sync starts, so a change affects later syncs. Zero or less disables the
        /// timeout, because Update counts down only while the timer is positive.
        /// </summary>
        public static float TimeOutTime {
            set { mTimeOutTime = value; }
            get { return mTimeOutTime; }
        }

        protected GcsSettings m_settings;
        protected GcsCache m_cache;
        protected bool isCheckingNewCache = false;
        protected bool isParsing = false;

        protected IDictionary<string, object> GameConfigDataDefault;
        protected IDictionary<string, object> GameConfigData;

        protected GCSEventHandler callback;
        protected GCSEventHandler parseDoneCallback;


        public float mTimer;

        public void init (GcsSettings settings, GCSEventHandler cbk)
        {
            m_settings = settings;

            // Order matters: UpdateCacheBacking may delete the cache directory, and
            // CheckCacheBacking then checks for and creates the cache files again.
            UpdateCacheBacking ();

            CheckCacheBacking ();

            // if already doing something, ignore it
            if (isCheckingNewCache == true) {
                Logger.LogWarning (this, "!!!GCS Init called when Init is in progress!!!!", Logger.TagFlags.CORE);
                return;
            }
            // Cleared by Update when syncing stops or the timer expires, which lets init run
            // again.
            isCheckingNewCache = true;

            m_cache = new GcsCache (settings, this);

            string statuses = string.Empty;

            foreach (DataStatus s in settings.dataStatuses) {
                statuses += s.ToString () + ", ";
            }

            // get cache and bundled text asset ready

            m_cache.reachability = Application.internetReachability != NetworkReachability.NotReachable;

            Logger.LogInfo (this, "!!!GCS Init in C##, appname = " + settings.appName + " server = " + settings.server.ToString () + " ver = " + settings.gcsAppVersion, Logger.TagFlags.CORE);

            Logger.LogDebug (this, "=== Current GCS server is " + settings.server.ToString () + " Status = " + statuses + " ver = " + settings.gcsAppVersion, Logger.TagFlags.CORE);
            callback = cbk;
            // first, sync cache
            sync ();
        }

        /// <summary>
        /// Queries key value from cached GameConfigData.
        /// If key doesn't exist, GCS will query defaults stored in bundle.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="sectionCode">Section code.</param>
        /// <param name="propertyCode">Property code.</param>
        public object queryValue (string sectionCode, string propertyCode, bool enforceType, string language)
        {
            // Needs init to have run, since m_cache is null before that. A null language falls
            // back to the settings' default language.
            return m_cache.queryValue (sectionCode, propertyCode, enforceType, language);
        }

        public IDictionary<string, object> querySection (string sectionCode, string language)
        {
            return m_cache.querySection (sectionCode, language);
        }

        public string queryLocalizedString (string textId, string language)
        {
            return m_cache.queryLocalizedString (textId, language);
        }

        public IDictionary<string, object> cache ()
        {
            if (m_cache != null) {
                return m_cache.cache;
            } else {
                return null;
            }

        }

        /// <summary>
        /// Retrieves GCS datasets from server.
        /// </summary>
        public void sync ()
        {
            // sync with GCS server to update game configs
            m_cache.sync ();
            //we also need to reset the timer here
            mTimer = mTimeOutTime;
        }

        /// <summary>
        /// Parses raw JSON into usable datasets.
        /// </summary>
        public void process (GCSEventHandler cbk)
        {
            // Update fires cbk once, with true and an empty string, after the download has
            // completed and no unprocessed data remains.
            isParsing = true;
            parseDoneCallback = cbk;
            m_cache.process ();
        }

        public bool hasUnprocessedData {
            get {
                return m_cache.hasUnprocessedData;
            }
        }

        ///<summary>
        /// prevents any data retrieval from server
        ///</summary>
        public void lockCache (bool toggle)
        {
            if (toggle) {
                m_cache.lockCache ();
            }
            else {
                m_cache.unlockCache ();
            }
        }

        public void reset ()
        {
            GameConfigData = null;
        }

        public void load ()
        {
        }

        /// <summary>
        /// OSXPlayer always returns true, even with ForceDisableGCS set.
        /// </summary>
        public bool IsCurrentPlatform()
        {
            //desktop can test GCS
			if (Application.platform == RuntimePlatform.OSXPlayer)
			{
				return true;
			}
			
            //check runtime bools
            if (ForceDisableGCS)
            {
                return false;
            }
			
            return true;
        }

        protected void Awake ()
        {		
            //check if we're outside of a valid platform and disable this behavior if so.
            if (!IsCurrentPlatform())
            {
                enabled = false;
                return;
            }
			
            // The first instance wins; later ones stay alive but do not replace Instance.
            if (Instance != null) {
                return;
            }
					
            Instance = this;
            // initializing here causes problems with caching and setInstance->queryValue causing Instance to be null
            DontDestroyOnLoad (this.gameObject);
        }


        protected void Update ()
        {
            // Parse completion is polled every frame, and the callback is cleared so it fires
            // once.
            if (isParsing && m_cache.hasCompletedDownload && !m_cache.hasUnprocessedData) {
                isParsing = false;

                if (parseDoneCallback != null) {
                    parseDoneCallback (true, string.Empty);
                    parseDoneCallback = null;
                }
            }

            if (isCheckingNewCache) {
                // The countdown runs only while the timer is positive; at zero, only the end of
                // syncing finishes the check.
                if (mTimer > 0) {
                    mTimer -= Time.deltaTime;
                    // On timeout the requester is stopped and the init callback gets false with
                    // GCS_INIT_CANCELED, once. Returning skips the success check in the same
                    // frame.
                    if (mTimer <= 0) { 
                        //we hit a timeout 
                        m_cache.TimeOut ();
                        isCheckingNewCache = false;
                        if (callback != null) {
                            callback (false, GCS_INIT_CANCELED);
                            callback = null;
                        }
                        mTimer = 0.0f;
                        return;
                    }
                }
                // Success here only means the requester stopped syncing before the timer ran out.
                if (!m_cache.isSyncing) {					
                    mTimer = 0.0f;
                    isCheckingNewCache = false;
                    if (callback != null) {                    
                        callback (true, GCS_INIT_SUCCESS);
                        callback = null;
                    }
                }
            }
        }

        /// <summary>
        /// Example: a cached DataVersion of 3 against a bundled 5 wipes gcsAppDataCacheDirectory
        /// and copies the bundled text over DataVersion.txt. An equal or higher cached value keeps
        /// the cache.
        /// </summary>
        protected void UpdateCacheBacking ()
        {            
            if (m_settings != null) {
                string filePath = m_settings.appDataCacheDirectory + "/DataVersion.txt";

                if (File.Exists (filePath)) {
                    // retrieve the cached version                  
                    try {
                        string text = File.ReadAllText (filePath);
                        // A version text that fails to parse counts as 0, so any positive bundled
                        // version triggers a reset.
                        int cachedVersion = GetCachedGcsVersionFromString (text);

                        TextAsset textData = (TextAsset)Resources.Load ("GCS/DataVersion", typeof(TextAsset));
                        string resourcesText = textData.text;
                        int resourcesVersion = GetCachedGcsVersionFromString (resourcesText);

                        if (cachedVersion < resourcesVersion) {
                            string cachePath = m_settings.gcsAppDataCacheDirectory;
                            // the asset version is more recent so delete the cached file

                            if (Directory.Exists (cachePath)) {
                                Directory.Delete (cachePath, true);
                            }

                            File.WriteAllText (filePath, resourcesText);
                        }
                    } catch (Exception e) {
                        Logger.LogFatal (this, e.Message, Logger.TagFlags.CORE);
                    }
                } else {
                    // check if the data version file exists
                    // if the file doesn't exist we want to delete the directory containing the cache file (because it's returning false from File.Exists),then write our default info to it.
                    string cachePath = m_settings.gcsAppDataCacheDirectory;


                    if (Directory.Exists (cachePath)) {
                        Directory.Delete (cachePath, true);
                    }

                    GcsUtils.CheckAndCreateCacheFiles (m_settings.appDataCacheDirectory, "GCS/DataVersion", "DataVersion.txt");

                }
            }
        }

        /// <summary>
        /// Expects "name = N;" text. Outer spaces and semicolons are trimmed, and the part between
        /// the first and any second '=' is parsed: "version = 12;" gives 12. An unparsable value
        /// logs a warning and gives 0.
        /// </summary>
        private int GetCachedGcsVersionFromString (string text)
        {
            text = text.Trim (new char[]{ ' ', ';' });
            string[] splitStrings = text.Split (new char[]{ '=' });

            string result = splitStrings.Length > 1 ? splitStrings [1].Trim () : string.Empty;
            int version = 0;

            try {
                version = int.Parse (result);
            } catch (Exception e) {
                Logger.LogWarning (this, e.Message, Logger.TagFlags.CORE);
            }

            return version;
        }

        protected bool CheckCacheBacking ()
        {
            // Version.txt is checked on every call, while GCS.cache is only created when missing.
            // Always returns true.
            if (m_settings != null) {
                String cachePath = m_settings.gcsAppDataCacheDirectory;

                String filePath = cachePath + "/GCS.cache";
                GcsUtils.CheckAndCreateCacheFiles (cachePath, "GCS/Version", "Version.txt");

                if (!File.Exists (filePath)) {
                    GcsUtils.CheckAndCreateCacheFiles (cachePath, "GCS/GCS", "GCS.cache");
                }
            }
            return true;
        }
    }
}
