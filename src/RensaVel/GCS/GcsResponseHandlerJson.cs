/*
 * Caches GCS data as sections of properties with values per language, backed by a JSON file that
 * Version.txt points to. The constructor loads the cached file if Version.txt says one exists. A
 * requester's callbacks replace the write cache with converted API V1 data and then save it,
 * rewriting Version.txt. Queries read only the read cache, which is rebuilt from the write cache
 * on the next query once a save has marked it stale and the lock has been released.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using RensaVel.CoreUnitySystems;

namespace RensaVel.GCS 
{
    internal class GcsResponseHandlerJson : IGcsResponseHandler
    {
        public GcsResponseHandlerJson(GcsSettings settings)
        {
            m_settings = settings;
            // needToSyncRead starts true so that a cache loaded from disk reaches the read cache
            // on the first query after unlocking. okToSwitchPath stays false until lockStatus is
            // set to false, so queries return null until then.
            needToSyncRead = true;
            isUpdating = false;

            m_directoryPath = settings.gcsAppDataCacheDirectory;
            Logger.LogDebug(this, "Directory path = " + m_directoryPath, Logger.TagFlags.CORE);
            Logger.LogDebug(this, "calling CreateDirectory", Logger.TagFlags.CORE);
            System.IO.Directory.CreateDirectory(m_directoryPath);
            Logger.LogDebug(this, "done calling CreateDirectory", Logger.TagFlags.CORE);
            m_pathsFilename = m_directoryPath + "/Version.txt";

            //
            // try to read in cache from disk
            //
            var writePath = getWritePath();
            // The cache file is read only when Version.txt carries the line "Cache~true". Without
            // Version.txt, the write cache stays null.
            if (fileOnDiskIsCache())
            {
                m_writeCache = ingestCacheFromDisk(writePath);
            }
            if (m_writeCache == null)
            {
                Logger.LogDebug(this, "No cache was read in from disk.", Logger.TagFlags.CORE);
            } 
            else
            {
                Logger.LogDebug(this, "Read in cache with " + m_writeCache.Keys.Count.ToString() + "sections", Logger.TagFlags.CORE);
            }
        }

        private string status { get; set; }
        private bool needToSyncRead { get; set; }
        private bool okToSwitchPath { get; set; }

        //
        // we read soley from this cache, when needed we sync it up
        // with the write cache
        //
        public IDictionary<string, object> cache
        {
            // This is null until the first sync, and it keeps its snapshot while the write cache
            // is replaced.
            get { return m_readCache; }
        }

        public DateTime lastModified
        {
            get { return m_lastModified; }
            private set { m_lastModified = value; }
        }

        public bool isUpdating { get; private set; }

        /// <summary>
        /// Assigning a requester subscribes five handlers, so updates only arrive once a requester
        /// has been set.
        /// </summary>
        public IGcsRequester requester
        {
            private get { return m_requester; }
            set 
            {
                m_requester = value;
                m_requester.UpdateCallback += new RequestUpdateHandler(onUpdate);
                m_requester.UpdateCompleteCallback += new RequestVoidHandler(onUpdateDone);
                m_requester.StatusDoneCallback += new RequestVoidHandler(onRequestDone);
                m_requester.UpdateServerModifiedCallback += new RequestTimeChangedHandler(onServerUpdateNewer);
                m_requester.ServerRespondedCallback += new RequestTimeChangedHandler(onServerResponded);
            }
        }

        ~GcsResponseHandlerJson()
        {
            if (m_requester != null)
            {
                m_requester.UpdateCallback -= new RequestUpdateHandler(onUpdate);
                m_requester.UpdateCompleteCallback -= new RequestVoidHandler(onUpdateDone);
                m_requester.StatusDoneCallback -= new RequestVoidHandler(onRequestDone);
                m_requester.UpdateServerModifiedCallback -= new RequestTimeChangedHandler(onServerUpdateNewer);
                m_requester.ServerRespondedCallback -= new RequestTimeChangedHandler(onServerResponded);
            }
        }

        /// <summary>
        /// Returning true tells the requester the data was accepted. An update without a "sections"
        /// key leaves the cache as it was.
        /// </summary>
        internal bool onUpdate(IDictionary<string, object> data, EventArgs args)
        {
            UpdateCache(data);
            return true;
        }

        internal void onUpdateDone(EventArgs args)
        {
            CompleteUpdate();
        }

        internal void onRequestDone(EventArgs args)
        {
            status = "done";
        }

        /// <summary>
        /// Compares against the Last Modified value stored in Version.txt, not against the
        /// in-memory property. When the stored time is earlier, the server time becomes
        /// lastModified, and it is persisted with the next save.
        /// </summary>
        internal bool onServerUpdateNewer(DateTime serverTime, EventArgs args)
        {
            DateTime local = getLastModifiedFile();

            int comp = DateTime.Compare(local, serverTime);
            if (comp < 0)
            {
                lastModified = serverTime;
                // set flag: we have an update to process later (on app swtich)
                return true;
            }

            return false;
        }

        /// <summary>
        /// The timestamp is kept only in memory and is written as the Server Time line by the next
        /// save.
        /// </summary>
        internal bool onServerResponded(DateTime serverTime, EventArgs args)
        {
            m_serverTimestamp = serverTime;
            return true;
        }

        /// <summary>
        /// true locks the cache: okToSwitchPath becomes false, and queries keep serving the current
        /// read cache.
        /// </summary>
        public bool lockStatus
        { 
            set 
            {
                okToSwitchPath = !value; 
                Logger.LogDebug(this, "[ELVOFEN_GCS] cache locked = " + okToSwitchPath, Logger.TagFlags.NO_TAG);
            }
        }

        // these are the API V1 symantics (values -> lang)
        static private string Values_Key = "values";
        static private string Type_Key = "type";

        /// <summary>
        /// Flattens property groups away. Example: [{code:"ui", propertyGroups:[{code:"g",
        /// properties:[{code:"title", type:"text", values:[{language:"ge", value:"Hallo"}]}]}]}]
        /// becomes {"ui": {"title": {"type":"text", "values":{"ge":"Hallo"}}}}. Entries missing a
        /// required key are skipped. A section with no valid properties becomes an empty
        /// dictionary. Duplicate codes keep the last entry.
        /// </summary>
        private static IDictionary<string,object> ConvertApiV1(IList sections)
        {
            // walk sections
            if (sections == null) return null;

            IDictionary<string, object> convertedSections = new Dictionary<string, object>(); 

            foreach (var sc in sections)
            {
                IDictionary section = sc as IDictionary;
                if (section != null 
                    && section.Contains("code")
                    && section.Contains("propertyGroups")
                    && section["propertyGroups"] is IList)
                {
                    // we have a section we want to look into...
                    string sectionName = section["code"] as string;

                    IDictionary<string,object> convertedSection = new Dictionary<string,object>();
                    IList propertyGroups = section["propertyGroups"] as IList;
                    if (propertyGroups != null)
                    {
                        foreach (var pg in propertyGroups)
                        {
                            IDictionary propGroup = pg as IDictionary;
                            if (propGroup != null 
                                && propGroup.Contains("code")
                                && propGroup.Contains("properties")
                                && propGroup["properties"] is IList)
                            {
                                IList properties = propGroup["properties"] as IList;
                                foreach (var p in properties)
                                {
                                    IDictionary property = p as IDictionary;
                                    if (property != null 
                                        && property.Contains("code")
                                        && property.Contains("values")
                                        && property["values"] is IList)
                                    {
                                        string propertyName = property["code"] as string;

                                        IDictionary<string,object> convertedProperty = new Dictionary<string, object>() ;

                                        // add property type in
                                        if (property.Contains("type")) { convertedProperty["type"] = property["type"]; }

                                        IDictionary<string,object> convertedValues = new Dictionary<string, object>();

                                        IList values = property["values"] as IList;

                                        foreach (var v in values)
                                        {
                                            if (v is IDictionary)
                                            {
                                                IDictionary languageValue = v as IDictionary;
                                                if (languageValue != null
                                                    && languageValue.Contains("language")
                                                    && languageValue.Contains("value"))
                                                {
                                                    string lang = languageValue["language"] as string;
                                                    convertedValues[lang] = languageValue["value"];
                                                }
                                            }
                                        }

                                        convertedProperty[Values_Key] = convertedValues;
                                        convertedSection[propertyName] = convertedProperty;
                                    }
                                }
                            }
                        }
                    }

                    // A section is added even when none of its properties qualified, so querying
                    // it later finds the section but no values.
                    convertedSections[sectionName] = convertedSection;
                }
            }

            // we don't need the root layer anymore... the sections just live in a dictionary now
            return convertedSections;
        }

        /// <summary>
        /// Replaces the whole write cache with a new dictionary, so the read cache's earlier
        /// snapshot is not affected. isUpdating stays true until a save succeeds.
        /// </summary>
        private void UpdateCache(IDictionary<string, object> mapOfSections)
        {
            if (mapOfSections != null && mapOfSections.ContainsKey("sections"))
            {
                IDictionary<string, object> cache = ConvertApiV1(mapOfSections["sections"] as IList);
                isUpdating = true;
                m_writeCache = cache;
            }
        }

        /// <summary>
        /// A failed save leaves isUpdating true and needToSyncRead unchanged, so queries keep the
        /// previous data.
        /// </summary>
        private void CompleteUpdate()
        {
            var writePath = getWritePath();
            bool success = saveCacheToDisk(writePath, m_writeCache);
            if (success)
            {
                needToSyncRead = true;
                isUpdating = false;
            }
            else
            {
                Logger.LogDebug(this, "Error writing cache out to disk.", Logger.TagFlags.CORE);
            }
        }

        /// <summary>
        /// A read or parse failure is logged and returns null. Content that is not a JSON object
        /// also returns null, through the as cast.
        /// </summary>
        private IDictionary<string, object> ingestCacheFromDisk(string filename)
        {
            if (filename == null) return null;

            string data = null;
            try
            {
                data = System.IO.File.ReadAllText(filename);
            }
            catch (Exception e)
            {
                Logger.LogFatal(this, "Error reading cache file on disk. " + e.Message, Logger.TagFlags.CORE);
                return null;
            }

            if (data != null)
            {
                try
                {
                    var cache = Json.parse(data) as IDictionary<string, object>;
                    Logger.LogDebug(this, "Returning deserialized cache from disk.", Logger.TagFlags.CORE);
                    return cache;
                }
                catch (Exception e)
                {
                    Logger.LogFatal(this, "Error encountered deserializing cache on disk. " + e.Message, Logger.TagFlags.CORE);
                }
            }

            Logger.LogDebug(this, "Returning null from ingesting cache on disk", Logger.TagFlags.CORE);
            return null;
        }

        /// <summary>
        /// The cache file is written before Version.txt, so Version.txt is only updated after the
        /// data it describes has been stored.
        /// </summary>
        private bool saveCacheToDisk(string filename, IDictionary<string, object> cache)
        {
            // serialize
            string data = null;
            try
            {
                data = Json.serialize(cache);
            }
            catch (Exception e)
            {
                Logger.LogFatal(this, "Ran into issues serializing cache to JSON string to write to disk:" + e.Message, Logger.TagFlags.CORE);
                return false;
            }

            if (data == null)
            {
                Logger.LogDebug(this, "Serialized form of cache was null. Not writing to disk.", Logger.TagFlags.CORE);
                return false;
            }

            // write file
            try
            {
                Logger.LogDebug(this, "Writing serialized cache out to " + filename, Logger.TagFlags.CORE);
                System.IO.File.WriteAllText(filename, data);
            }
            catch (Exception e)
            {
                Logger.LogFatal(this, "Ran into problem serializing cache to disk on device:" + e.Message, Logger.TagFlags.CORE);
                return false;
            }

            // persist current path (filename)
            string writePathContent = buildPathsFilenameContent(filename);
            System.IO.File.WriteAllText(m_pathsFilename, writePathContent);

            return true;
        }

        /// <summary>
        /// Stores the path relative to the cache directory by removing the first occurrence of the
        /// directory. Example: "/c/GCS/GCS.cache" with directory "/c/GCS" gives "/GCS.cache". The
        /// lines follow the form key~value and are read back by extractFromPathsFilenameContent.
        /// </summary>
        private string buildPathsFilenameContent(string writePath)
        {
            int start = writePath.IndexOf(m_directoryPath);
            string relativeSubdir = (start < 0) ? writePath : writePath.Remove(start, m_directoryPath.Length);
            string content = "Server Time~" 
                        + m_serverTimestamp.ToString() + System.Environment.NewLine + "Version~"
                        + m_settings.gcsAppVersion + System.Environment.NewLine + "Last Modified~"
                        + lastModified.ToString() + System.Environment.NewLine + "WritePath~"
                        + relativeSubdir + System.Environment.NewLine + "Cache~true" + System.Environment.NewLine;

            return content;
        }

        /// <summary>
        /// The prefix "Last" matches the "Last Modified~" line. The fallback date is earlier than
        /// any real server time, so the first onServerUpdateNewer check reports the server as
        /// newer.
        /// </summary>
        internal DateTime getLastModifiedFile()
        {
            string line = extractFromPathsFilenameContent("Last");
            if (line != null)
            {
                return DateTime.Parse(line);
            }

            // return epoch
            return DateTime.Parse("01/01/0001 01:01:01");
        }

        private bool fileOnDiskIsCache()
        {
            string content = extractFromPathsFilenameContent("Cache");
            if (content != null && content == "true")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// With no WritePath line (no Version.txt yet), the write path is GCS.cache in the directory.
        /// </summary>
        private string getWritePath()
        {
            // The stored relative path is appended straight to the directory, which is why
            // buildPathsFilenameContent keeps its leading slash: "/c/GCS" + "/GCS.cache".
            string fPath = m_directoryPath;

            // currently not archiving pathless cache
            string path = extractFromPathsFilenameContent("WritePath");
            if (path != null)
            {
                fPath += path;
            }
            else
            {
                fPath += "/GCS.cache";
            }

            return fPath;
        }

        /// <summary>
        /// Returns the text after the first '~' on the last line that starts with linePrefix. It
        /// returns null when Version.txt is missing, no line matches or reading fails.
        /// </summary>
        private string extractFromPathsFilenameContent(string linePrefix)
        {
            string info = null;
            if (System.IO.File.Exists(m_pathsFilename))
            {
                try
                {
                    char[] delim = new char[1];
                    delim[0] = '~';
                    StreamReader fileInString = System.IO.File.OpenText(m_pathsFilename);

                    string line;
                    while ((line = fileInString.ReadLine()) != null)
                    {
                        if (line.StartsWith(linePrefix))
                        {
                            // A value that contains '~' is cut at that character, because only
                            // split[1] is kept.
                            string[] split = line.Split(delim);
                            if (split.Length > 1)
                            {
                                info = split[1];
                            }
                        }
                    }
                    fileInString.Close();
                }
                catch (Exception e)
                {
                    Logger.LogFatal(this, "[ELVOFEN_GCS] " + e.Message, Logger.TagFlags.CORE);
                }
            }

            return info;
        }

        /// <summary>
        /// Copies only the top-level section references into a new dictionary. Because updates
        /// replace the write cache instead of editing it, the read cache stays stable between
        /// syncs.
        /// </summary>
        private void SyncReadCache()
        {
            if (m_readCache != null)
            {
                m_readCache = null;
            }

            m_readCache = new Dictionary<string, object>();

            if (m_writeCache != null)
            {
                foreach (var sectionName in m_writeCache.Keys)
                {
                    m_readCache[sectionName] = m_writeCache[sectionName];
                }
            }

            needToSyncRead = false;
        }

        /// <summary>
        /// For type "numeric", a string is parsed with float.Parse, so "3.5" becomes 3.5f and an
        /// unparsable string stays a string; non-string values are returned unchanged. For any
        /// other type, non-string values become their ToString text.
        /// </summary>
        private object convertToType(object inputObject, string objectType)
        {
            var value = inputObject;

            if (objectType != null && objectType == "numeric")
            {
                if (value is string)
                {
                    try
                    {
                        value = float.Parse(value as string);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (!(value is string))
            {
                return value.ToString();
            }

            return value;
        }

        /// <summary>
        /// The language defaults to the settings' defaultLanguage. The method returns null when the
        /// section, the property or the language is missing, and also when the stored value is
        /// null. Types are converted only when enforceType is set.
        /// </summary>
        public object queryValue(string sectionCode, string propertyCode, bool enforceType = false, string language = null)
        {
            string lang = (language != null) ? language : m_settings.defaultLanguage;

            // The read cache is refreshed here, and only here and in querySection, so new data
            // appears on the first query after a save and an unlock.
            if (needToSyncRead && okToSwitchPath)
            {
                SyncReadCache();
            }

            if (m_readCache != null && m_readCache.ContainsKey(sectionCode))
            {
                // get section
                var sectionObj = m_readCache[sectionCode];

                // look in section for property
                var section = sectionObj as IDictionary<string, object>;
                foreach (var propertyName in section.Keys)
                {
                    if (propertyName == propertyCode)
                    {
                        // get property
                        var paramObj = section[propertyName] as IDictionary<string, object>;

                        // get values dictionary
                        var valuesDict = paramObj[Values_Key] as IDictionary<string, object>;

                        if (valuesDict.ContainsKey(lang))
                        {
                            var value = valuesDict[lang];
                            if (enforceType && value != null)
                            {
                                value = convertToType(value, paramObj.ContainsKey(Type_Key) ? paramObj[Type_Key] as string : null);
                            }

                            return value;
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Returns property → value for one language. Properties without that language are left
        /// out, so an existing section can give an empty dictionary, while a missing section gives
        /// null. Values are not type-converted.
        /// </summary>
        public IDictionary<string,object> querySection(string sectionCode, string language = null)
        {
            string lang = (language != null) ? language : m_settings.defaultLanguage;

            if (needToSyncRead && okToSwitchPath)
            {
                SyncReadCache();
            }

            if (m_readCache != null && m_readCache.ContainsKey(sectionCode))
            {
                IDictionary<string, object> sectionDict = new Dictionary<string, object>();

                // get section
                var sectionObj = m_readCache[sectionCode];

                // look in section for property
                var section = sectionObj as IDictionary<string, object>;
                foreach (var propertyName in section.Keys)
                {
                    // get property
                    var propertyObj = section[propertyName] as IDictionary<string, object>;

                    // get values dictionary
                    var valuesDict = propertyObj[Values_Key] as IDictionary<string, object>;

                    if (valuesDict.ContainsKey(lang))
                    {
                        sectionDict[propertyName] = valuesDict[lang];
                    }
                }

                return sectionDict;
            }

            return null;
        }

        //
        // members
        //

        private IGcsRequester m_requester;

        //
        // remember the device settings object
        //
        protected GcsSettings m_settings;

        //
        // caching members
        //
        protected string m_directoryPath;
        /// <summary>
        /// Points to Version.txt in the cache directory, the index that getWritePath and the
        /// timestamp checks read.
        /// </summary>
        protected string m_pathsFilename;

        //
        // caches
        //
        protected IDictionary<string, object> m_readCache;
        /// <summary>
        /// Holds the newest converted or loaded data, and it is the only cache written to disk.
        /// </summary>
        protected IDictionary<string, object> m_writeCache;
        private DateTime m_lastModified;
        private DateTime m_serverTimestamp;
    }
}
