/*
 * Sends one form-encoded POST to a MIGS server and returns the decoded JSON reply through the
 * onCompleted event. The caller constructs it with credentials and a MonoBehaviour, then calls
 * setUrl and setParameters, optionally setTrafficReducerCode and setAttachedData, subscribes to
 * onCompleted, and finally calls start. That order matters because the request coroutine reads all
 * of these fields when it runs. The request runs as a Unity coroutine on the supplied
 * MonoBehaviour. The reply's ETag is kept so the caller can read it afterwards.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cytera.MIGS
{
    public class MIGSServerConnection
    {
        /// <summary>
        /// The handler receives the connection itself, so it can read getETagValue and
        /// getAttachedData, and the decoded reply, which is null when the request failed or the
        /// body could not be parsed.
        /// </summary>
        public delegate void onCompletedHandler(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject);
        public event onCompletedHandler onCompleted;

        string                          mUrl;
        string                          mDataField;
        /// <summary>
        /// Caller data that travels with the connection and comes back unchanged from
        /// getAttachedData; the request never sends it.
        /// </summary>
        Dictionary<string, object>      mAttachedData;
        string                          mAuthHeader;
        string                          mPrivateKey;
        string                          mAppVersion;
        string                          mAppLayer;
        string                          mGameId;
        /// <summary>
        /// SHA-1 hex of the signed text, sent as the migs-handshake header; it stays null when no
        /// private key was given.
        /// </summary>
        string                          mHandshakeValue;
        string                          mTrafficReducerCode;
        /// <summary>
        /// The last ETag response header seen; it keeps its value across requests whose reply has
        /// none.
        /// </summary>
        string                          mETagValue;

        MonoBehaviour                   mGameObject;

        public MIGSServerConnection(MonoBehaviour gameObject, string authHeader, string privateKey, string appVersion, string appLayer, string gameId)
        {
            mGameObject = gameObject;
            mAuthHeader = authHeader;
            mPrivateKey = privateKey;
            mAppVersion = appVersion;
            mAppLayer = appLayer;
            mGameId = gameId;
        }

        public void setUrl(string url)
        {
            mUrl = url;
            MIGSUtils.debugLog("MIGSServerConnection: url=" + mUrl);
        }

        public string getETagValue()
        {
            return mETagValue;
        }

        public void setTrafficReducerCode(string trafficReducerCode)
        {
            mTrafficReducerCode = trafficReducerCode;
        }

        /// <summary>
        /// Adds the version, layer and game id to the caller's own dictionary. Dictionary.Add
        /// throws if any of those keys is already present, so pass a fresh dictionary on each call.
        /// </summary>
        public void setParameters(Dictionary<string, object> parameters)
        {
            if (mAppVersion != null)
            {
                parameters.Add("appVersion", mAppVersion);
            }
            if (mAppLayer != null)
            {
                parameters.Add("layer", mAppLayer);
            }

            parameters.Add("gameId", mGameId);

            // The handshake signs the same JSON that goes in the form field, with "data=" in front
            // and the private key appended, and SHA-1 turns it into 40 lowercase hex digits.
            string handshakeText = "data=" + parameters.toMIGSJson();

            if (mPrivateKey != null)
            {
                mHandshakeValue = MIGSUtils.getSHA1String(handshakeText + mPrivateKey);
            }

            mDataField = parameters.toMIGSJson();
            MIGSUtils.debugLog("MIGSServerConnection: data=" + mDataField);
        }

        public void setAttachedData(Dictionary<string, object> data)
        {
            mAttachedData = data;
        }

        public Dictionary<string, object> getAttachedData()
        {
            return mAttachedData;
        }

        public void start()
        {
            MIGSUtils.debugLog("MIGSServerConnection: start()");

            // Returns at once; the result arrives later through onCompleted, which must have a
            // subscriber by the time the request finishes.
            mGameObject.StartCoroutine(_runRequest());
        }

        IEnumerator _runRequest()
        {
            MIGSUtils.debugLog("MIGSServerConnection: _runRequest()");

            //create form data
            WWWForm postData = new WWWForm();
            postData.AddField("data", mDataField);

            //create hashtable for headers (using an object for a header will add the ToString() of that object as the header's value.)
            Hashtable headers = new Hashtable();
            headers.Add("Authorization", mAuthHeader);
            headers.Add("Content-Type", "application/x-www-form-urlencoded");

            //add migs-handshake header if there is an API key set
            if (mHandshakeValue != null)
            {
                headers.Add("migs-handshake", mHandshakeValue);
            }

            //if there is a traffic reducer code set, add it.
            if (mTrafficReducerCode != null)
            {
                // If-None-Match is the HTTP conditional-request header; its value here is whatever
                // was passed to setTrafficReducerCode.
                headers.Add("If-None-Match", mTrafficReducerCode);
            }

            //create a WWW object
            WWW www = new WWW(mUrl, postData.data, headers);
            // Suspends the coroutine until the request completes; nothing below runs before that.
            yield return www;

            //set up response values
            Dictionary<string, object> responseJSONObject = null;
            // A reply is usable only when it has finished, has no error and has a body.
            bool noErrors = www.isDone && www.error == null && www.text != null;

            //if there were no errors, store the response text, the ETag, and de-JSON the response.
            if (noErrors)
            {
                try
                {
                    // Indexing throws when the reply has no ETag, leaving the previous value in
                    // place. The engine gives header names upper-cased.
                    mETagValue = www.responseHeaders["ETAG"];
                }
                catch (Exception)
                {
                }

                MIGSUtils.debugLog("RESPONSE=" + www.text);

                try
                {
                    if (www.text != null)
                    {
                        // A body that is valid JSON but not an object makes the cast throw, and it
                        // lands in the catch below just like malformed text.
                        responseJSONObject = www.text.dictionaryFromMIGSJson();
                    }
                }
                catch (Exception exception)
                {
                    MIGSUtils.errorLog("MIGSServerConnection: deserialization exception " + mUrl + " exception=" + exception);
                    noErrors = false;
                }
            }
            else if (www.error != null)
            {
                MIGSUtils.errorLog("MIGSServerConnection: NetAgent.RunRequest  www.error=" + www.error);
            }
            // Raised on every path, success or failure; responseJSONObject is still null unless
            // decoding succeeded.
            onCompleted(this, responseJSONObject);
        }
    }
}
