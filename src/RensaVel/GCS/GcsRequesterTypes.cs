/*
 * Event signatures a requester raises, plus server and data status enums. The update and
 * time-changed handlers return bool, while the void handlers carry only EventArgs.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace RensaVel.GCS
{
    public delegate bool RequestUpdateHandler(IDictionary<string, object> data, EventArgs args);
    public delegate void RequestVoidHandler(EventArgs args);
    public delegate bool RequestTimeChangedHandler(System.DateTime timeArg, EventArgs args);

    /// <summary>
    /// Six events. One carries update data as a string-keyed dictionary, two carry a DateTime, and
    /// three carry only EventArgs.
    /// </summary>
    public interface IGcsRequester
    {
        event RequestUpdateHandler UpdateCallback;
        event RequestVoidHandler UpdateCompleteCallback;
        event RequestVoidHandler StatusDoneCallback;
        event RequestVoidHandler UpdateCacheModifiedCallback;
        event RequestTimeChangedHandler UpdateServerModifiedCallback;
        event RequestTimeChangedHandler ServerRespondedCallback;
    }

    /// <summary>
    /// Ten server statuses: the same five entries, in the same order, once in a V1 set and once in
    /// a V2 set.
    /// </summary>
    public enum ServerStatus
    {
        ServerStatus_Dev_V1,
        ServerStatus_Staging_V1,
        ServerStatus_QAFunc_V1,
        ServerStatus_QALoad_V1,
        ServerStatus_Prod_V1,
        ServerStatus_Dev_V2,
        ServerStatus_Staging_V2,
        ServerStatus_QAFunc_V2,
        ServerStatus_QALoad_V2,
        ServerStatus_Prod_V2,
    }
    /// <summary>
    /// Seven data status values.
    /// </summary>
    public enum DataStatus
    {
        DataStatus_DevFeat,
        DataStatus_DevTune,
        DataStatus_Staged,
        DataStatus_QAFeat,
        DataStatus_QATune,
        DataStatus_Hotfix,
        DataStatus_Live
    }
}
