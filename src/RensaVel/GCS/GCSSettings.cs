using System.Collections.Generic;

namespace RensaVel.GCS
{
    public class GcsSettings
    {
        public string appName;
        public string gcsAppVersion;
        public ServerStatus server;
        public IList<DataStatus> dataStatuses;
        public string appSecret;
        public string apiEndpoint;
        public string apiKey;


        public string appDataCacheDirectory;
        public string gcsAppDataCacheDirectory;

        //
        // version field in "Defaults" root element
        //
        public int APIVersion = 1;

        // default language: code is 2 chars "ge"
        public string defaultLanguage = "ge";

        // Default Section
        public string defaultSectionDevon = "devon_Strings";
    }
}
