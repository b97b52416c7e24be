/*
 * Polls a remote configuration service in two steps and reports what it finds through events.
 * Request queues a last-updated URL and a config URL, and StartRequest dequeues one URL per step
 * and runs SendRequest as a coroutine on the supplied MonoBehaviour. The first response goes to
 * ParseTimestamp, which asks UpdateServerModifiedCallback whether the server data is newer and, if
 * it is, fetches the config. That second response waits in the www field, flagged by
 * hasUnprocessedData, until ParseUpdate parses it and raises UpdateCallback. Queues, URLs and
 * flags are static, so all instances share them, and each constructor resets the queues, URLs and
 * endpoint.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using RensaVel.CoreUnitySystems;

namespace RensaVel.GCS
{
	internal class GcsRequester : IGcsRequester
	{
	    /// <summary>
	    /// Holds the last dateLastModified parsed from a response; it is passed to
	    /// UpdateServerModifiedCallback and pushed onto timeQueue when a cycle finishes.
	    /// </summary>
	    public DateTime updateModified;
	    public static string genericURL;
	    public static string lastUpdatedURL;
	    /// <summary>
	    /// Holds the URLs still to fetch in the current cycle. Its count tells SendRequest which
	    /// response it has: while the config URL is still queued the response is the timestamp
	    /// check, and once the queue is empty it is the config itself.
	    /// </summary>
	    private static Queue<string> urlQueue = new Queue<string>();
	    private static Queue<DateTime> timeQueue = new Queue<DateTime>();
	    /// <summary>
	    /// Request refreshes this from Application.internetReachability; between calls the
	    /// reachability setter can override it, which affects the StartRequest calls made from the
	    /// parse coroutines.
	    /// </summary>
	    private static bool internetReachable = true;
	    private static bool exceptionThrown = false;
	    private static bool cacheUpdated = false;
	    private static string baseURL = string.Empty;
		private static string headerKey = string.Empty;
		/// <summary>
		/// Set when a request is sent and cleared when the cycle ends or fails; Request starts
		/// nothing while it is true.
		/// </summary>
		private static bool processRequest = false;
		/// <summary>
		/// True while a downloaded config response sits unparsed in www; ParseUpdate clears it.
		/// </summary>
		private static bool newDataAvailable = false;
		/// <summary>
		/// Exposed as hasCompletedDownload. The constructor is the only code here that sets it back
		/// to false.
		/// </summary>
		private static bool downloadStatus = false;
		/// <summary>
		/// Chosen by setApiEndpoint. V1 responses carry a "response" block with timestamp and
		/// status, and V2 requests need an extra hashed header.
		/// </summary>
		private static bool isUsingAPIV1 = true;
		/// <summary>
		/// Assigned only when settings.APIVersion is 2; being static, it otherwise keeps whatever
		/// an earlier instance set.
		/// </summary>
		private static string mAppSecret = null;
		private static string mGCSKey = null;

	    public event RequestUpdateHandler UpdateCallback;
	    public event RequestVoidHandler UpdateCompleteCallback;
	    public event RequestVoidHandler StatusDoneCallback;
	    public event RequestVoidHandler UpdateCacheModifiedCallback;
	    public event RequestTimeChangedHandler UpdateServerModifiedCallback;
	    public event RequestTimeChangedHandler ServerRespondedCallback;

	    private MonoBehaviour gcsObject;
	    private bool isCheckingNewDB = false;
		/// <summary>
		/// Holds the current or last request. After the config download it is deliberately left set
		/// so ParseUpdate can read its text; onDone and ParseUpdate null it.
		/// </summary>
		private WWW www = null;

		public GcsRequester(MonoBehaviour gameObject, GcsSettings settings) 
		{
			gcsObject = gameObject;
			urlQueue = new Queue<string>();
			timeQueue = new Queue<DateTime>();
			genericURL = string.Empty;
			lastUpdatedURL = string.Empty;
			downloadStatus = false;

			if(settings.APIVersion == 2)
			{
				mAppSecret = settings.appSecret;
			}

			// The endpoint must be chosen before the URLs below are built, because they start with
			// baseURL. It also sets isUsingAPIV1 for this server.
			setApiEndpoint(settings);
			
			//---------Set up lasupdatedURL and URL -----------
	        lastUpdatedURL = baseURL + "lastupdated/" + settings.appName;

	        // With appName "MyGame", gcsAppVersion 5 and statuses DevFeat then Staged, the result
	        // is
	        // getconfig/MyGame?appVersionCode=5&propertyStatus=live&propertyStatus=dev-feat&propertyStatus=staged
	        // after baseURL.
	        genericURL = baseURL + "getconfig/" + settings.appName + "?appVersionCode="+ settings.gcsAppVersion + "&propertyStatus=live";
	        addDataStatuses(settings);     
		}

		/// <summary>
		/// Resets isUsingAPIV1 to true first, so only the V2 cases turn it off; any server value
		/// not listed falls to the default V1 endpoint.
		/// </summary>
		private void setApiEndpoint(GcsSettings settings)
		{
			isUsingAPIV1 = true;
			switch (settings.server)
			{
				case ServerStatus.ServerStatus_Dev_V1:
					baseURL = "https://int.configservice.example/dev/gcs/v1/";
					headerKey = " FD <DEV_V1_API_KEY>";
					break;
				case ServerStatus.ServerStatus_QAFunc_V1:
					baseURL = "https://int.configservice.example/qafunc/gcs/v1/";
					headerKey = " FD <QAFUNC_V1_API_KEY>";
					break;
				case ServerStatus.ServerStatus_Staging_V1:
					baseURL = "https://stage.configservice.example/stage/gcs/v1/";
					headerKey = " FD <STAGING_V1_API_KEY>";
					break;
				case ServerStatus.ServerStatus_QALoad_V1:
					baseURL = "https://int.configservice.example/qa/gcs/v1/";
					headerKey = " FD <QALOAD_V1_API_KEY>";
					break;
				case ServerStatus.ServerStatus_Dev_V2:
					baseURL = "https://int.configservice.example/dev/gcs/v2/";
					headerKey = " FD <DEV_V2_API_KEY>";
					isUsingAPIV1 = false;
					break;
				case ServerStatus.ServerStatus_QAFunc_V2:
					baseURL = "https://int.configservice.example/qafunc/gcs/v2/";
					headerKey = " FD <QAFUNC_V2_API_KEY>";
					isUsingAPIV1 = false;
					break;
				case ServerStatus.ServerStatus_Staging_V2:
					baseURL = "https://stage.configservice.example/stage/gcs/v2/";
					headerKey = " FD <STAGING_V2_API_KEY>";
					isUsingAPIV1 = false;
					break;
				case ServerStatus.ServerStatus_QALoad_V2:
					baseURL = "https://int.configservice.example/qa/gcs/v2/";
					headerKey = " FD <QALOAD_V2_API_KEY>";
					isUsingAPIV1 = false;
					break;
				case ServerStatus.ServerStatus_Prod_V2:
					baseURL = "https://api.configservice.example/gcs/v2/";
					headerKey = " FD <PROD_V2_API_KEY>";
					isUsingAPIV1 = false;
					break;
				default: //ServerStatus_Prod_V1
					baseURL = "https://api.configservice.example/gcs/v1/";
					headerKey = " FD <PROD_V1_API_KEY>";
					break;
			}
		}

		/// <summary>
		/// Appends one propertyStatus parameter per list entry, in list order. Live adds nothing
		/// because the constructor already includes it, and a repeated entry is appended again.
		/// </summary>
		private void addDataStatuses(GcsSettings settings)
		{
			foreach (DataStatus status in settings.dataStatuses)
			{
				switch (status)
				{
					case DataStatus.DataStatus_DevFeat:
						genericURL += "&propertyStatus=dev-feat";
					    break;
					case DataStatus.DataStatus_DevTune:
						genericURL += "&propertyStatus=dev-tune";
						break;
					case DataStatus.DataStatus_QAFeat:
						genericURL += "&propertyStatus=qa-feat";
						break;
					case DataStatus.DataStatus_QATune:
						genericURL += "&propertyStatus=qa-tune";
						break;
					case DataStatus.DataStatus_Staged:
						genericURL += "&propertyStatus=staged";
						break;
					case DataStatus.DataStatus_Hotfix:
						genericURL += "&propertyStatus=hotfix";
						break;
					default: //DataStatus_Live
						break;
				}
			}
		}
		
        /// <summary>
        /// Starts a check cycle if none is running. The cycle runs asynchronously, and its outcome
        /// arrives through the events and status properties.
        /// </summary>
        public void Request()
        {
	        internetReachable = Application.internetReachability != NetworkReachability.NotReachable;
            // A non-empty queue means a cycle is still in progress. Reachability is refreshed
            // before this return either way.
            if (urlQueue != null && urlQueue.Count > 0)
            {
                return;
            }

            if (urlQueue == null)
            {
                urlQueue = new Queue<string>();
            }

            if (timeQueue == null)
            {
                timeQueue = new Queue<DateTime>();
            }

			if (internetReachable == true && processRequest == false)
			{
	            // The last-updated URL must be queued before the config URL, because SendRequest
	            // decides how to handle a response from how many URLs remain.
	            urlQueue.Enqueue(lastUpdatedURL);
	            urlQueue.Enqueue(genericURL);
				StartRequest();
			}
        }

	    /// <summary>
	    /// Advances the cycle by one step: it sends the next queued URL, or finishes the cycle when
	    /// the queue is empty or the network is unreachable.
	    /// </summary>
	    private void StartRequest()
	    {
	        if (internetReachable)
	        {
	            //make sure queue isn't empty
	            if (urlQueue.Count != 0)
	            {
					string url = urlQueue.Dequeue();
	                gcsObject.StartCoroutine(SendRequest(url));
	            }
	            else
	            {
	                // Reached after the config has been handled. Pushing updateModified onto
	                // timeQueue and clearing cacheUpdated prepares for the next cycle.
	                downloadStatus = true;
	                timeQueue.Enqueue(updateModified);
	                cacheUpdated = false;
	                exceptionThrown = false;
	            }
	        }
	        else
	        {
	            if (urlQueue.Count > 0)
	            {
	                urlQueue.Clear();
	            }
	            downloadStatus = true;
	        }
	    }

	    /// <summary>
	    /// Sends one GET with an Authorization header, plus a hash header for V2, and routes the
	    /// response by queue count.
	    /// </summary>
	    private IEnumerator SendRequest(string url)
	    {
	        isCheckingNewDB = true;
			processRequest = true;

			Hashtable headers = new Hashtable();
			headers.Add("Authorization", headerKey);

			if (isUsingAPIV1 == false)
			{
				// Calculate GCS Hash
				string urlSubstring = url.Substring(url.IndexOf("/v2/"));
				// Hashes the secret plus "/api" plus the URL from its first "/v2/" onward. With
				// secret "s" and URL path "/v2/lastupdated/MyGame", the hashed string is
				// "s/api/v2/lastupdated/MyGame".
				string gcsHashString = mAppSecret + "/api" + urlSubstring;
				mGCSKey = GcsUtils.getSHA1String(gcsHashString);
				headers.Add("gcs-api-key", mGCSKey);
			}
	        www = new WWW(url, null, headers);

	        RensaVel.CoreUnitySystems.Logger.LogDebug(this, "starting request: " + www.url, RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
	        // Resumes on a later frame once the download has finished or failed.
	        yield return www;

	        if (www != null)
	        {
	            Boolean noErrors = www.isDone && www.error == null && www.text != null;
	            if (www.error != null)
	            {
	                RensaVel.CoreUnitySystems.Logger.LogFatal(this, "www error =" + www.error.ToString(), RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
	            }
	            if (noErrors == true)
	            {
	                // The config URL is still queued, so this was the timestamp check.
	                if (urlQueue.Count > 0)
	                {
	                    gcsObject.StartCoroutine(ParseTimestamp(www.text));
	                }
	                else
	                {
	                    // This was the config download. The text stays in www, and the cycle
	                    // pauses here until ParseUpdate runs.
	                    isCheckingNewDB = false;
	                    newDataAvailable = true;
	                }
	            }
	            else
	            {
	                // On a failure at either step, the queue is emptied so the next Request can
	                // start a fresh cycle.
	                isCheckingNewDB = false;
	                RensaVel.CoreUnitySystems.Logger.LogFatal(this, "[ELVOFEN_GCS] Server Response was null", RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
	                onDone();
	                processRequest = false;
	                // clearing the queue if the request failed.
	                if (urlQueue.Count > 0)
	                {
	                    urlQueue.Clear();
	                }
	            }
	        }
	    }

	    /// <summary>
	    /// Reads dateLastModified from the timestamp response and either continues to the config
	    /// download or ends the cycle.
	    /// </summary>
	    private IEnumerator ParseTimestamp(string response)
	    {
	        string serverStatus = "OK";
	        Dictionary<string, object> jObject = null;
	        Dictionary<string, object> responseObject = null;
	        Dictionary<string, object> resultObject = null;
	        Dictionary<string, object> metaObject = null;
	        exceptionThrown = false;

	        try
	        {
	            RensaVel.CoreUnitySystems.Logger.LogDebug(this, "[ELVOFEN_GCS] response = " + response, RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
	            jObject = (Dictionary<string, object>)RensaVel.CoreUnitySystems.Json.parse(response);
	            RensaVel.CoreUnitySystems.Logger.LogDebug(this, "[ELVOFEN_GCS] done deserializing", RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);

				// V2 responses have no status block, so serverStatus stays "OK" for them and only
				// a parse exception can fail this step.
				if (isUsingAPIV1)
				{
		            responseObject = (Dictionary<string, object>)jObject["response"];
		            DateTime timeStamp = DateTime.Parse(responseObject["timestamp"].ToString());
		            onServerResponded(timeStamp);
		            serverStatus = responseObject["status"].ToString();
				}

	            resultObject = (Dictionary<string, object>)jObject["result"];
	            metaObject = (Dictionary<string, object>)resultObject["meta"];
	            updateModified = DateTime.Parse(metaObject["dateLastModified"].ToString());
	        }
	        catch (Exception ex)
	        {
	            // Probably json parsing issue
	            isCheckingNewDB = false;
	            RensaVel.CoreUnitySystems.Logger.LogFatal(this, "[ELVOFEN_GCS] Error in json parsing 1 " + ex, RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
	            exceptionThrown = true;
	        }

	        // Waits one frame between parsing and acting on the result.
	        yield return null;

	        if (serverStatus == "OK" && exceptionThrown == false)
	        {
	            // A subscriber returning true means the server data is newer. Without a subscriber
	            // this returns false and the cycle stops here.
	            if (onServerModifiedUpdate(updateModified))
	            {
	                // New Database
	                onCacheModifiedUpdate();
	                RensaVel.CoreUnitySystems.Logger.LogDebug(this, "new DB", RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
	                // Dequeues and sends the config URL.
	                StartRequest();
	            }
	            else
	            {
	                // No new DB
	                RensaVel.CoreUnitySystems.Logger.LogDebug(this, "No new DB", RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
	                isCheckingNewDB = false;
	                processRequest = false;
	                // Clearing the queue marks the download complete without fetching the config.
	                if (urlQueue.Count > 0)
	                {
	                    cancelAllRequests();
	                }
	            }
	        }
	        else
	        {
	            isCheckingNewDB = false;
	            processRequest = false;
	            cancelAllRequests();
	            // Only a V1 response can get here, so responseObject is set. When an exception was
	            // thrown instead, the cycle ends without StatusDoneCallback.
	            if (serverStatus != "OK" && exceptionThrown == false)
	            {
	                string message = responseObject["message"].ToString();
	                RensaVel.CoreUnitySystems.Logger.LogFatal(this, "Bad request to Server " + message, RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
	                onDone();
	            }
	        }
	    }

	    /// <summary>
	    /// Parses the config response left in www by SendRequest, then finishes the cycle through
	    /// StartRequest.
	    /// </summary>
	    public IEnumerator ParseUpdate()
	    {
	        yield return null;

	        // On failure, the cycle is marked complete and processRequest stays set.
	        Boolean noErrors = www.isDone && www.error == null && www.text != null;
	        if (noErrors == false)
	        {
	            downloadStatus = true;
	            newDataAvailable = false;
	            yield break;
	        }

	        string response = www.text;
	        // Clearing www makes a later TimeOut call a no-op for this request.
	        www = null;

	        string serverStatus = "OK";
	        Dictionary<string, object> resultObject = null;
	        Dictionary<string, object> metaObject = null;
	        Dictionary<string, object> jObject = null;
	        Dictionary<string, object> responseObject = null;
	        exceptionThrown = false;
	        try
	        {
	            RensaVel.CoreUnitySystems.Logger.LogDebug(this, "[ELVOFEN_GCS] response = " + response, RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
	            jObject = (Dictionary<string, object>)RensaVel.CoreUnitySystems.Json.parse(response);

				if (isUsingAPIV1)
				{
		            responseObject = (Dictionary<string, object>)jObject["response"];
		            DateTime timeStamp = DateTime.Parse(responseObject["timestamp"].ToString());
		            serverStatus = responseObject["status"].ToString();
		            onServerResponded(timeStamp);
				}

	            resultObject = (Dictionary<string, object>)jObject["result"];
	            metaObject = (Dictionary<string, object>)resultObject["meta"];
	            updateModified = DateTime.Parse(metaObject["dateLastModified"].ToString());
	        }
	        catch (Exception ex)
	        {
	            RensaVel.CoreUnitySystems.Logger.LogFatal(this, "[ELVOFEN_GCS] Error in json parsing 1 " + ex, RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
	            exceptionThrown = true;
	        }

	        if (serverStatus == "OK" && exceptionThrown == false)
	        {
	            // Asks the subscriber a second time with the config's own dateLastModified. Only a
	            // true answer leads to UpdateCallback.
	            if (onServerModifiedUpdate(updateModified))
	            {
	                // New Database
	                onCacheModifiedUpdate();

	                //walk through each section and store it
	                if (urlQueue.Count == 0)
	                {
	                    RensaVel.CoreUnitySystems.Logger.LogDebug(this, "[ELVOFEN_GCS] walking through sections", RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
	                    onUpdateCache(resultObject);
	                    cacheUpdated = true;
	                }
	            }
	            else if (urlQueue.Count > 0)
	            {
	                cancelAllRequests();
	            }
	        }
	        else if (serverStatus != "OK" && exceptionThrown == false)
	        {
	            string message = responseObject["message"].ToString();
	            RensaVel.CoreUnitySystems.Logger.LogFatal(this, "Bad request to Server " + message, RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
	            //if GCS return an error, we're still done here	            
	            onDone();
	        }

	        // UpdateCompleteCallback fires only when this parse raised no exception and the cache
	        // was updated.
	        if (exceptionThrown == false)
	        {
	            if (cacheUpdated == true)
	            {
	                onUpdateCompleted();
	            }
	        }

			processRequest = false;

			RensaVel.CoreUnitySystems.Logger.LogDebug(this, " ParseUpdate done = ", RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
			newDataAvailable = false;
			// With the queue empty, this call sets hasCompletedDownload and clears cacheUpdated.
			StartRequest();
	    }

	    /// <summary>
	    /// Meant for external code to call. It acts only while a request is in flight and www is
	    /// still set; it aborts the download, fires StatusDoneCallback and empties the queue.
	    /// </summary>
	    public void TimeOut()
	    {
	        if (isSyncing && (www != null))
	        {
	            isCheckingNewDB = false;
	            RensaVel.CoreUnitySystems.Logger.LogFatal(this, "[ELVOFEN_GCS] Server Timeout", RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
	            www.Dispose();
	            onDone();
				processRequest = false;
	            // clearing the queue after the timeout.
	            if (urlQueue.Count > 0)
	            {
	                urlQueue.Clear();
	            }
	        }
	    }

	    /// <summary>
	    /// Drops the remaining URLs and reports the download as complete, so Request can start
	    /// over.
	    /// </summary>
	    protected void cancelAllRequests()
	    {
	        urlQueue.Clear();
	        downloadStatus = true;
	    }

	    private void onUpdateCache(IDictionary<string, object> data)
	    {
	        if (UpdateCallback != null)
	        {
	            UpdateCallback(data, EventArgs.Empty);
	        }
	    }

	    private void onDone()
	    {
	        if (StatusDoneCallback != null)
	        {
                StatusDoneCallback(EventArgs.Empty);
	        }
            www = null;
	    }

	    private void onCacheModifiedUpdate()
	    {
	        if (UpdateCacheModifiedCallback != null)
	        {
	            UpdateCacheModifiedCallback(EventArgs.Empty);
	        }
	    }

	    /// <summary>
	    /// Returns the subscriber's answer. With several subscribers, C# returns the last one's
	    /// result.
	    /// </summary>
	    private bool onServerModifiedUpdate(DateTime serverTime)
	    {
	        if (UpdateServerModifiedCallback != null)
	        {
	            return UpdateServerModifiedCallback(serverTime, EventArgs.Empty);
	        }
	        return false;
	    }

	    private void onServerResponded(DateTime responseTimestamp)
	    {
	        if (ServerRespondedCallback != null)
	        {
	            ServerRespondedCallback(responseTimestamp, EventArgs.Empty);
	        }
	    }

	    private void onUpdateCompleted()
	    {
	        if (UpdateCompleteCallback != null)
	        {
	            UpdateCompleteCallback(EventArgs.Empty);
	        }
	    }

	    /// <summary>
	    /// This value lasts only until the next Request, which reads the platform reachability
	    /// again.
	    /// </summary>
	    public bool reachability
	    {
	        set
	        {
	            internetReachable = value;
	        }
	    }

	    public bool hasCompletedDownload
	    {
	        get
	        {
	            return downloadStatus;
	        }
	    }

	    public bool isSyncing
	    {
	        get
	        {
	            return isCheckingNewDB;
	        }
	    }

		public bool hasUnprocessedData
		{
			get 
			{
				return newDataAvailable; 
			}
		}
	}
}
