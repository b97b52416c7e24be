/*
 * Sends analytics events. The public Log turns a flat argument list into a dictionary. The private
 * Log stamps it with the device id, writes every entry to the debug log, then routes it by
 * AnalyticsType to the shared analytics instance; NONE and SIZE match no case and reach only the
 * debug log.
 */
using RensaVel.CoreUnitySystems;
using System.Collections.Generic;

public static class GameAnalytics
{
    public enum AnalyticsType
    {
        NONE,
        GAME_ACTION,
        TIMING,
        AD_ACTION,
        SIZE
    }

    private static void Log(AnalyticsType type, Dictionary<string, object> data)
    {
        // The key is written into the dictionary the caller passed, replacing any player_id it
        // already held.
        data["player_id"] = EnvironmentManager.UDID;

        string debugData = "GameAnalytics-Log: data=";
        foreach (KeyValuePair<string, object> entry in data)
        {
            debugData += entry.Key + ":" + entry.Value + ",";
        }

        // Log to console for debugging
        Logger.LogDebug(typeof(GameAnalytics), debugData, Logger.TagFlags.NO_TAG);
        
        // Log Analytics events
        switch(type)
        {
            // Game actions go through their own call; the other two types share one call and
            // differ only in the context string.
            case AnalyticsType.GAME_ACTION:
                Cytera.ELVOFENAnalytics.ELVOFENAnalytics.SharedAnalytics.LogGameAction(data);
                break;

            case AnalyticsType.TIMING:
                Cytera.ELVOFENAnalytics.ELVOFENAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("timing", data);
                break;

            case AnalyticsType.AD_ACTION:
                Cytera.ELVOFENAnalytics.ELVOFENAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("ad_action", data);
                break;
        }
    }

    public static void Log(AnalyticsType type, params object[] args)
    {
        // Note that the build-in params object[] args only work for strings
        Dictionary<string, object> data = Util.Dict(args);
        // When Util.Dict returns null the event is dropped without any logging.
        if (data != null)
        {
            Log(type, data);
        }
    }
}
