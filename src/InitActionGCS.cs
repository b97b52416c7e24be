/*
 * Starts the GCS service at startup and finishes the init action once it is ready. When the
 * configuration enables GCS and an instance exists, Perform builds GcsSettings from the
 * configuration values, then starts, unlocks and loads the instance. Loading reports back through
 * GCSCheckDone, which either has new data processed with GCSInitDone as the callback or calls
 * GCSInitDone directly. GCSInitDone calls OnComplete whatever the result, so Perform's
 * WaitTillComplete ends either way.
 */
using System.Collections;

using System.Collections.Generic;
using RensaVel.GCS;
using RensaVel.CoreUnitySystems;


public class InitActionGCS : InitAction
{
    public InitActionGCS()
        : base()
    { }


    /// <summary>
    /// Perform contains no yield, so init, lockCache and load run as soon as Perform is called, and
    /// only the enumerator from WaitTillComplete is iterated. init receives the settings and the
    /// check callback before load starts.
    /// </summary>
    public override IEnumerator Perform() {

        if (Configurator.IsSystemEnabled(typeof(RensaVel.GCS.GCS)) && GCS.Instance != null)
        {
            GCS.Instance.init(GetGcsSettings(Configurator), new GCSEventHandler(GCSCheckDone));
            GCS.Instance.lockCache(false);
            GCS.Instance.load();
        }
        else
        {
            // Completing at once lets startup go on without GCS when it is disabled or has no
            // instance.
            OnComplete();
        }

        // The action finishes when OnComplete runs from GCSInitDone, or above when GCS is off.
        return WaitTillComplete();
    }

    /// <summary>
    /// AppName, Server, Status, DefaultLanguage and DevonSection are read with the indexer, while
    /// TimeOutTime and APIVersion are optional. Example: with APIVersion 2 and Server "staging",
    /// the settings get ServerStatus_Staging_V2 and AppSecret; without APIVersion they get V1, no
    /// secret and a warning.
    /// </summary>
    private GcsSettings GetGcsSettings(Configurator configurator)
    {
        var dataDic = Configurator.GetDictionaryForSystem(typeof(GCS));
        object timeOutTimeObj = null;
        int apiVersion = 1; // default = V1
        string appSecret = null;
        string appName = dataDic["values"].AsDic()["AppName"] as string;
        string server = dataDic["values"].AsDic()["Server"] as string;
        string status = dataDic["values"].AsDic()["Status"] as string;
        string defaultLang = dataDic["values"].AsDic()["DefaultLanguage"] as string;
        string defaultSection = dataDic["values"].AsDic()["DevonSection"] as string;


        // A TimeOutTime value must be a boxed int for the cast, and it sets the static
        // GCS.TimeOutTime; otherwise the current default is kept.
        dataDic["values"].AsDic().TryGetValue("TimeOutTime", out timeOutTimeObj);
        if (timeOutTimeObj != null)
        {
            GCS.TimeOutTime = (int)timeOutTimeObj;
            Logger.LogDebug(this, "GCS timeout time set to " + GCS.TimeOutTime, Logger.TagFlags.CORE);
        }
        else
        {
            Logger.LogDebug(this, "GCS timeout time default to " + GCS.TimeOutTime, Logger.TagFlags.CORE);
        }
        
        
        // The out variable is reused for APIVersion, so it is cleared first, and AppSecret is read
        // only when APIVersion is present.
        timeOutTimeObj = null;
        dataDic["values"].AsDic().TryGetValue("APIVersion", out timeOutTimeObj);
        if (timeOutTimeObj != null)
        {
            apiVersion = (int)timeOutTimeObj;
            appSecret = dataDic["values"].AsDic()["AppSecret"] as string;
        }
        else
        {
            Logger.LogWarning(this, "Please update your config for GCS: RensaVel->Configuration->Upgrade Configurations with Latest Version", Logger.TagFlags.INIT);
        }
        
        
        GcsSettings gcsSettings = new GcsSettings();
        gcsSettings.appName = appName;
        gcsSettings.gcsAppVersion = EnvironmentManager.BundleVersion.ToString();
        gcsSettings.server = GetGcsEnv(server, apiVersion);
        gcsSettings.dataStatuses = GetGcsStatusList(status);
        gcsSettings.appSecret = appSecret;
        gcsSettings.APIVersion = apiVersion;
        gcsSettings.defaultLanguage = defaultLang;
        gcsSettings.defaultSectionDevon = defaultSection;
        // Every "Documents" in the path becomes "Library", so ".../Documents" turns into
        // ".../Library/Caches"; a path without it only gets "/Caches" appended.
        gcsSettings.appDataCacheDirectory = UnityEngine.Application.persistentDataPath.Replace("Documents", "Library") + "/Caches";
        gcsSettings.gcsAppDataCacheDirectory = gcsSettings.appDataCacheDirectory + "/GCS";


        return gcsSettings;
    }

    /// <summary>
    /// Any apiVersion other than 2 selects V1, and any other serverType, null included, selects
    /// dev. Example: ("qa", 2) gives ServerStatus_QAFunc_V2, while ("prod", 1) gives
    /// ServerStatus_Dev_V1.
    /// </summary>
    private static ServerStatus GetGcsEnv(string serverType, int apiVersion)
    {
        ServerStatus server;
        if (apiVersion == 2)
        {
            if (serverType == "production")
            {
                server = ServerStatus.ServerStatus_Prod_V2;
            }
            else if (serverType == "qa" || serverType == "qafunc")
            {
                server = ServerStatus.ServerStatus_QAFunc_V2;
            }
            else if (serverType == "staging")
            {
                server = ServerStatus.ServerStatus_Staging_V2;
            }
            else
            {
                server = ServerStatus.ServerStatus_Dev_V2;
            }
        }
        else
        {
            if (serverType == "production")
            {
                server = ServerStatus.ServerStatus_Prod_V1;
            }
            else if (serverType == "qa" || serverType == "qafunc")
            {
                server = ServerStatus.ServerStatus_QAFunc_V1;
            }
            else if (serverType == "staging")
            {
                server = ServerStatus.ServerStatus_Staging_V1;
            }
            else
            {
                server = ServerStatus.ServerStatus_Dev_V1;
            }
        }

        return server;
    }

    /// <summary>
    /// Matching is by substring and follows the order of the checks, not of the input. Example:
    /// "live,hotfix" gives [Hotfix, Live], and a string with no known name gives an empty list.
    /// </summary>
    public static IList<DataStatus> GetGcsStatusList(string serverStatus)
    {
        IList<DataStatus> dataStatus = new List<DataStatus>();
        if (serverStatus.Contains("devfeature"))
            dataStatus.Add(DataStatus.DataStatus_DevFeat);
        if (serverStatus.Contains("devtuning"))
            dataStatus.Add(DataStatus.DataStatus_DevTune);
        if (serverStatus.Contains("hotfix"))
            dataStatus.Add(DataStatus.DataStatus_Hotfix);
        if (serverStatus.Contains("qatuning"))
            dataStatus.Add(DataStatus.DataStatus_QATune);
        if (serverStatus.Contains("qafeature"))
            dataStatus.Add(DataStatus.DataStatus_QAFeat);
        if (serverStatus.Contains("staged"))
            dataStatus.Add(DataStatus.DataStatus_Staged);
        if (serverStatus.Contains("live"))
            dataStatus.Add(DataStatus.DataStatus_Live);

        return dataStatus;
    }

    /// <summary>
    /// The success flag reaches GCSInitDone directly only when there is nothing to process;
    /// otherwise process reports to GCSInitDone itself.
    /// </summary>
    public void GCSCheckDone(bool success, string result)
    {
        Logger.LogDebug(this, "GCSCheckDone done", Logger.TagFlags.CORE);
        // if success and there is new data, we should parser the data
        if (GCS.Instance.hasUnprocessedData)
        {
            Logger.LogDebug(this, "InitActionGCS do parsing", Logger.TagFlags.CORE);
            GCS.Instance.process(new GCSEventHandler(GCSInitDone));
        }
        else
        {
            Logger.LogDebug(this, "InitActionGCS no parsing", Logger.TagFlags.CORE);
            GCSInitDone(success, result);
        }
    }

    public void GCSInitDone(bool success, string result)
    {
        Logger.LogDebug(this, "InitActionGCS GCSInitDone success = " + success, Logger.TagFlags.CORE);
        OnComplete();
    }


}
