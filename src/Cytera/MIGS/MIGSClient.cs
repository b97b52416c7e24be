/*
 * Wraps a game-services backend for a Unity game, covering player profile sync, friend
 * leaderboards, store items, news, gifts, rewards, purchase verification and server time, all
 * cached as JSON files in a MIGS folder under the persistent data directory. Public calls answer
 * at once from those cached files. When the network is allowed, they also start an
 * MIGSServerConnection whose onCompleted handler later refreshes the cache and reports through the
 * IMIGSClient delegate. Construction must come first: it picks the server environment, requires
 * the MIGS directory to exist, and gets the ELVOFENId from data.json or from the server, which
 * most requests need. The methods share the ELVOFENId, the last error code, per-endpoint ETags and
 * a five-minute timer that marks the profile due for a flush on the next profile read or write.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using RensaVel.CoreUnitySystems;
using Cytera.MIGS.DeepEquals;

namespace Cytera.MIGS
{
	/// <summary>
	/// Holds one player's session: identity fields, cache directory, network permission and timers.
	/// Every request follows the same path: a public method builds a fresh connection and attaches
	/// request context with setAttachedData. A _send method then posts it to one endpoint with its
	/// handler subscribed to onCompleted. The matching _parse method reads that context back,
	/// updates the cache files and calls the delegate.
	/// </summary>
	public class MIGSClient 
	{
		#region Constants

		/// <summary>
		/// Numbered from 1, so default(ServerEnvironment), which is 0, falls into the default
		/// branch of the switch in _doInit and fails initialization with
		/// kErrorCodeInvalidParameters.
		/// </summary>
		public enum ServerEnvironment {
			Development = 1,
			QALoad,
			QAFunctional,
			Staging,
			Production
		};

		/// <summary>
		/// Numbered from 1, so the value 0 names neither order. getLeaderboard rejects it, and
		/// _getSortOrderFromDictionary returns it when a stored order can't be read back.
		/// </summary>
		public enum SortOrder {
			Ascending = 1,
			Descending
		};

		/// <summary>
		/// Each environment pairs a base URL with the auth header handed to every connection.
		/// _doInit appends a slash, kServerVersion and another slash to the base URL, so endpoint
		/// paths such as "store" are concatenated directly onto mServerUrl.
		/// </summary>
		private const string kDevelopmentServerUrl = "https://int.api.gameservices.example/dev/mobile/migs";
		private const string kDevelopmentServerAuthHeader = "FD YOUR_DEVELOPMENT_API_KEY:YOUR_DEVELOPMENT_API_SECRET";
		
		private const string kQALoadServerUrl = "https://int.api.gameservices.example/qa/mobile/migs/v1";
		private const string kQALoadServerAuthHeader = "FD YOUR_QA_LOAD_API_KEY:YOUR_QA_LOAD_API_SECRET";

		private const string kQAFunctionalServerUrl = "https://int.api.gameservices.example/qafunc/mobile/migs/v1";
		private const string kQAFunctionalServerAuthHeader = "FD YOUR_QA_FUNCTIONAL_API_KEY:YOUR_QA_FUNCTIONAL_API_SECRET";

		private const string kStagingServerUrl = "https://stage.api.gameservices.example/stage/mobile/migs";
		private const string kStagingServerAuthHeader = "FD YOUR_STAGING_API_KEY:YOUR_STAGING_API_SECRET";
		
		private const string kProductionServerUrl = "https://api.gameservices.example/mobile/migs/v1";
		private const string kProductionServerAuthHeader = "FD YOUR_PRODUCTION_API_KEY:YOUR_PRODUCTION_API_SECRET";

		private const string kServerVersion = "v1";

		private const int kMillisecondsPerSecond = 1000;
		/// <summary>
		/// 300 seconds; _restartProfileSyncTimer multiplies this by kMillisecondsPerSecond, giving
		/// a timer interval of 300000 ms.
		/// </summary>
		private const int kProfileSyncIntervalSeconds = 5 * 60; // 5 mins
		/// <summary>
		/// Used for lastResetDate and purchase timestamps, always formatted from DateTime.UtcNow;
		/// _selectProfile reads reset dates back with DateTime.Parse to order them.
		/// </summary>
		private const string kTimestampFormat = "yyyy-MM-dd HH:mm:ss";

		/// <summary>
		/// Used as externalIdType in the attached data of external-ID lookups and assignments.
		/// </summary>
		private const string kExternalIdTypeFacebook = "facebook";

		// The Apple and Google docs say that the device's ID may not be available, and if not, then
		// they return a bogus value. These values are checked in _getDeviceId()
		private const string kBadIDFV = "00000000-0000-0000-0000-000000000000";		// Apple iOS
		/// <summary>
		/// If the platform UDID matches any of these sentinels, _getDeviceId swaps it for a fresh
		/// random UUID, so such a device gets a different device ID each time one is derived.
		/// </summary>
		private const string kBadSerialNumber = "unknown";							// Google Android
		private const string kBadMACAddress = "02:00:00:00:00:00";					// Apple and Google

		// App stores
		private const string kAppStoreTypeAmazon = "amazonStoreId";
		/// <summary>
		/// Compared with appStoreIdName in _sendVerifyPurchaseRequest to pick a store-specific
		/// verify-purchase endpoint; any other name uses the plain verify-purchase endpoint.
		/// </summary>
		private const string kAppStoreTypeGoogle = "googleStoreId";
		private const string kAppStoreTypeFacebook = "facebookStoreId";

		/// <summary>
		/// Error codes are reported three ways: as the text of thrown exceptions in the form
		/// "errorCode=7", in mErrorCode for getLastError, and as the errorCode argument of delegate
		/// callbacks. They are static fields, not constants.
		/// </summary>
		public static int kErrorCodeNoError = 0;		// Everything went well
		public static int kErrorCodeInvalidParameters = 1; 	// The parameters passed in are nil or invalid
		public static int kErrorCodeMIGSDirectoryNotFound = 2;	// The app wasn't set up properly
		public static int kErrorCodeNoMACAddress = 3;	// Didn't/couldn't get the MAC address of the device
		public static int kErrorCodeNoRensaVelId = 4;	// Trying to getLeaderboard, but there is no Cytera Mobile ID
		public static int kErrorCodeMailComposerNotAvailable = 5;	// Can't open the mail composition window (device can't send email or screen is locked)
		public static int kErrorCodeSendMailFailed = 6;	// The user didn't send the email
		public static int kErrorCodeNoCachedData = 7;	// Trying to read from local cache, but it failed
		public static int kErrorCodeInternalError = 8;	// Something internal to the RensaVel instance went wrong
		public static int kErrorCodeConnectionError = 9;	// Something internal to the MIGSServerConnection instance went wrong
		public static int kErrorCodeDiskError = 10;	// Loading/Saving to Document Directory failed due to a disk write-failure
		public static int kErrorCodeInvalidJSON = 11;	// Couldn't parse the JSON
		public static int kErrorCodeInAppPurchaseNotAllowed = 12;	// The user isn't allowed to purchase via the App Store
		public static int kErrorCodeAppStorePurchaseCanceled = 13;	// User chooses "Cancel" while in the middle of a purchase" 
		public static int kErrorCodeAppStorePurchaseFailed = 14;	// AppStore failed to complete a pending purchase from the store's storeItems database
		public static int kErrorCodeAppStoreRestorePurchasesFailed = 15;	// AppStore failed to restore all purchases
		public static int kErrorCodeAppStoreProductAlreadyPurchased = 16;	// Didn't purchase this product, but platform still indicted that it was purchased
		public static int kErrorCodeAppStoreGetProductInfoFailed = 17;	// Couldn't get info for products
		public static int kErrorCodeAppStoreAcknowledgePurchaseFailed = 18;	// AppStore failed to acknowledge a purchase

		// http://en.wikipedia.org/wiki/List_of_HTTP_status_codes

		private static int kResponseCodeOK = 200;
		/// <summary>
		/// Compared with the responseCode field of the parsed response, read through
		/// _getResponseCode. A 304 means the ETag sent with the request still matched, so the
		/// handlers keep their cached file instead of rewriting it.
		/// </summary>
		private static int kResponseCodeSuccess = 204;
		private static int kResponseCodeNotModified = 304;
		private static int kResponseCodeNotFound = 404;
		private static int kResponseCodePreconditionFailed = 412;

		#endregion
		#region Fields

		/// <summary>
		/// Passed to every MIGSServerConnection made by _createMIGSServerConnection; _doInit
		/// rejects a null value.
		/// </summary>
		private MonoBehaviour mGameObject = null;
		/// <summary>
		/// Receives every asynchronous result and has the final say in profile conflicts through
		/// selectProfile and ensureProfileContainsFactorySettings. Response handlers call it
		/// without a null check, so it must be set.
		/// </summary>
		private IMIGSClient mDelegate = null;
		private string mGameId = null;
		/// <summary>
		/// Base URL ending in a slash, set by _doInit from the chosen ServerEnvironment.
		/// </summary>
		private string mServerUrl = null;
		private string mAuthHeader = null;
		private string mPrivateKey = null;
		private string mAppVersion = null;
		private string mAppLayer = null;
		/// <summary>
		/// Application.persistentDataPath plus /MIGS. Every cache file path is built from it.
		/// Nothing here creates the directory, so _doInit fails with
		/// kErrorCodeMIGSDirectoryNotFound when it is absent.
		/// </summary>
		private string mMIGSDirectory = null;
		private string mLanguageCode = null;
		/// <summary>
		/// Set to true only once _doInit succeeds. It gates the refresh requests of flushProfile,
		/// getLeaderboard, getStoreItems, getStoreItem, getNews and getGifts. Gift, reward,
		/// purchase, time and support-mail requests are sent without checking it.
		/// </summary>
		private bool mCanUseNetwork = false;

		/// <summary>
		/// Hashed identifier posted to user/find-or-create-dmoid. _doInit sets it from the argument
		/// or from _getDeviceId, and fabricateELVOFENId replaces it.
		/// </summary>
		private string mDeviceId = null;
		/// <summary>
		/// The account ID, from data.json or the server; null until one arrives. While it is null,
		/// send methods that need it log and send nothing, except the store and verify-purchase
		/// requests, which post "no_dmoid" in its place.
		/// </summary>
		private string mRensaVelId = null;
		/// <summary>
		/// Assigned only after a get-profile-with-external-id response completes without error, so
		/// it lags behind setFacebookId calls. _getLeaderboard copies it onto the user's entry as
		/// fbId.
		/// </summary>
		private string mFacebookId = null;
		/// <summary>
		/// Text of factory_profile.json read at startup. It is passed to the delegate each time the
		/// cached profile is rewritten, so factory fields can be merged back in.
		/// </summary>
		private string mFactoryProfileJSON = null;

		/// <summary>
		/// Last ETag per endpoint, keyed by endpoint path, or by "user/get-friends_" plus the
		/// parameter hash for friends requests. It lives only in memory and starts empty at each
		/// initialization, so the first request of each kind after launch is made with a null
		/// traffic reducer code.
		/// </summary>
		private Dictionary<string, object> mTrafficReducerCodes = null;
		/// <summary>
		/// Last error recorded by the public methods that reset it to kErrorCodeNoError on entry;
		/// getLastError returns it. setLanguageCode, setFacebookId and consumeGift throw without
		/// touching it.
		/// </summary>
		private int mErrorCode = kErrorCodeNoError;

		/// <summary>
		/// Static, so shared by all instances; _doInit resets it to false every time a client is
		/// constructed.
		/// </summary>
		private static bool mShowDebugLogging;
		/// <summary>
		/// True while _doInit runs. It makes _setRensaVelId defer onSetRensaVelId through a short
		/// timer instead of calling it inline.
		/// </summary>
		private bool mIsInitializing = false;
		/// <summary>
		/// Cleared by _doInit and read-and-cleared by getAndClearIsFreshInstall.
		/// </summary>
		private bool mIsFreshInstall = false;
		/// <summary>
		/// Recreated by each _restartProfileSyncTimer. Its Elapsed handler only sets
		/// mProfileSyncTimerHasElapsed; the flush itself happens on the next getProfile or
		/// updateProfile.
		/// </summary>
		private System.Timers.Timer mProfileSyncTimer;
		private bool mProfileSyncTimerHasElapsed = false;
		/// <summary>
		/// Created in _setRensaVelId during initialization to deliver onSetRensaVelId 100 ms later.
		/// </summary>
		private System.Timers.Timer mCallbackDelayTimer;

		#endregion
		#region Delegates and events

		public delegate void StoreItemsChangedDelegate();
		/// <summary>
		/// Raised from _parseGetStoreResponse when a downloaded store differs from the cached
		/// store.json.
		/// </summary>
		public event StoreItemsChangedDelegate StoreItemsChanged;

		#endregion

		#region Constructors

		/// <summary>
		/// Runs _doInit with a caller-supplied device ID, which is used as given for find-or-create
		/// when data.json holds no ELVOFENId. Throws "errorCode=N" when initialization fails.
		/// </summary>
		public MIGSClient(MonoBehaviour gameObject, IMIGSClient migsDelegate, string gameId, ServerEnvironment serverEnvironment, string privateKey, string appVersion, string appLayer, string deviceId) {
			this._doInit(gameObject, migsDelegate, gameId, serverEnvironment, privateKey, appVersion, appLayer, deviceId);
		}

		/// <summary>
		/// Leaves the device ID to _doInit, which derives it with _getDeviceId when no ELVOFENId is
		/// cached.
		/// </summary>
		public MIGSClient(MonoBehaviour gameObject, IMIGSClient migsDelegate, string gameId, ServerEnvironment serverEnvironment, string privateKey, string appVersion, string appLayer) {
			this._doInit(gameObject, migsDelegate, gameId, serverEnvironment, privateKey, appVersion, appLayer, null);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Null until the ELVOFENId has come from data.json or the server.
		/// </summary>
		public string getCurrentUsersELVOFENId() {
			return mRensaVelId;
		}

		/// <summary>
		/// Null throws with kErrorCodeInvalidParameters; any non-null string, including an empty
		/// one, is stored and later sent as the lang parameter.
		/// </summary>
		public void setLanguageCode(string languageCode) {
			if(languageCode != null) {
				mLanguageCode = languageCode;
			} else {
				throw new Exception("errorCode=" + kErrorCodeInvalidParameters);
			}
		}

		// Returns false instead of throwing, so callers can check for failure
		public bool setLanguageCodeNoExceptions(string languageCode) {
			bool rc = false;
			try {
				this.setLanguageCode(languageCode);
				rc = true;
			}
			catch(Exception) {
				rc = false;
			}
			return rc;
		}

		/// <summary>
		/// Returns true only when a non-empty ID differs from mFacebookId, and in that case starts
		/// the external-ID lookup whose outcome arrives through onSetFacebookId. An empty string or
		/// the current ID returns false and sends nothing; null throws.
		/// </summary>
		public bool setFacebookId(string facebookId, string authToken) {
			MIGSUtils.debugLog("setFacebookId");

			bool facebookIdChanged = false;

			if(facebookId != null) {
				// mFacebookId changes only after the server answers, so a second call with the
				// same new ID before then sends a second lookup.
				if(mFacebookId == null || mFacebookId.CompareTo(facebookId) != 0) {
					if(facebookId.Length > 0) {
						facebookIdChanged = true;
						this._externalIdChangeDetected(kExternalIdTypeFacebook, facebookId, authToken);
					}
				}
			} else {
				MIGSUtils.errorLog("setFacebookId error: missing 'facebookId' parameter");
				throw new Exception("errorCode=" + kErrorCodeInvalidParameters);
			}
			return facebookIdChanged;
		}

		/// <summary>
		/// False covers both an unchanged ID and a null argument, so the result alone doesn't tell
		/// them apart.
		/// </summary>
		public bool setFacebookIdNoExceptions(string facebookId, string authToken) {
			bool rc = false;

			try {
				rc = this.setFacebookId(facebookId, authToken);
			}
			catch(Exception) {
				rc = false;
			}
			return rc;
		}

		/// <summary>
		/// Reads profile.json, not the server, and throws kErrorCodeNoCachedData when the file is
		/// missing. If the sync timer is due, this read also triggers flushProfile, but the value
		/// returned is still the local copy read before that.
		/// </summary>
		public string getProfile(string[] fieldNames) {
			MIGSUtils.debugLog("getProfile");
			mErrorCode = kErrorCodeNoError;
			string profileContentStr = null;

			string jsonString = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/profile.json");
			if(jsonString != null) {
				// _getFieldsFromJSONString trims the profile to fieldNames, or keeps all of it
				// when fieldNames is null or empty.
				profileContentStr = this._getFieldsFromJSONString(jsonString, fieldNames);
			} else {
				MIGSUtils.errorLog("getProfile error: profile.json not found");
				mErrorCode = kErrorCodeNoCachedData;
			}

			if(mErrorCode == kErrorCodeNoError) {
				// Flushing only after the read means the caller never waits on the network.
				if(mProfileSyncTimerHasElapsed) {
					MIGSUtils.debugLog("mProfileSyncTimerHasElapsed == true");
					this.flushProfile();
				} else {
					MIGSUtils.debugLog("mProfileSyncTimerHasElapsed == false");
				}
			} else {
				throw new Exception("errorCode=" + mErrorCode);
			}

			return profileContentStr;
		}
		
		/// <summary>
		/// Null on any failure; getLastError still holds the code that getProfile recorded.
		/// </summary>
		public string getProfileNoExceptions(string[] fieldNames) {
			string rc = null;
			try {
				rc = this.getProfile(fieldNames);
			}
			catch(Exception) {
				rc = null;
			}
			return rc;
		}

		/// <summary>
		/// Does nothing while mCanUseNetwork is false and leaves mProfileSyncTimerHasElapsed set,
		/// so a later profile access retries the flush.
		/// </summary>
		public void flushProfile() {
			MIGSUtils.debugLog("flushProfile");
			if(mCanUseNetwork) {
				// Restarting first clears mProfileSyncTimerHasElapsed, so profile accesses in the
				// next five minutes don't start more flushes.
				this._restartProfileSyncTimer();
				MIGSServerConnection connection = this._createMIGSServerConnection();
				// The Cytera Mobile ID can still be null during app launch, so request one first
				if(mRensaVelId != null) {
					this._sendGetProfileRequest(connection);
				} else {
					// The find-or-create response handler also chooses between the local and
					// server profile and writes profile.json, so this branch still syncs the
					// profile.
					this._sendFindOrCreateELVOFENIdRequest(connection);
				}
			}
		}

		/// <summary>
		/// Overwrites profile.json with factory_profile.json, stamps it with a UTC lastResetDate
		/// and forces a flush. That date later lets _selectProfile prefer this reset over an older
		/// server profile. Exceptions from updateProfile are swallowed here, though getLastError
		/// still shows their code.
		/// </summary>
		public void resetProfile() {
			MIGSUtils.debugLog("resetProfile");
			_restoreFactoryProfileCacheFile();
			DateTime timestamp = DateTime.UtcNow;
			string timestampStr = timestamp.ToString(kTimestampFormat);
			// Builds a one-field object, lastResetDate set to the current UTC time in
			// kTimestampFormat, by string concatenation; that format holds no quotes or
			// backslashes, so nothing needs escaping.
			string resetDateStr = "{\"lastResetDate\":\"" + timestampStr + "\"}";
			
			// Set before updateProfile, so its success path calls flushProfile right away.
			mProfileSyncTimerHasElapsed = true;
			
			try {
				this.updateProfile(resetDateStr);
			} catch(Exception) {
			}
		}
		
		// jsonString: a string containing a JSON profile object which will be merged together with the current profile
		public void updateProfile(string newJSONString) {
			// Validates newJSONString, merges its top-level keys into profile.json, writes the
			// file, and flushes if the sync timer has elapsed. The steps run in order and each is
			// skipped once mErrorCode is set. Any error throws "errorCode=N" at the end, so
			// invalid input never touches the file.
			MIGSUtils.debugLog("updateProfile");

			mErrorCode = kErrorCodeNoError;
			string profileStr = null;
		
			// Test that this is valid JSON
			Dictionary<string, object> testJSONObject = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(newJSONString);
			// Only a null result from the parser counts as invalid JSON here.
			if(testJSONObject == null) {
				MIGSUtils.errorLog("updateProfile error: Couldn't parse JSON");
				mErrorCode = kErrorCodeInvalidJSON;
			}
			
			// Load the current profile
			if(mErrorCode == kErrorCodeNoError) {
				profileStr = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/profile.json");
				if(profileStr == null) {
					MIGSUtils.errorLog("updateProfile error: couldn't find profile.json");
					mErrorCode = kErrorCodeNoCachedData;
				}
			}

			// Update the profile
			if(mErrorCode == kErrorCodeNoError) {
				// Shallow merge: {"coins":5,"stats":{"a":1}} updated with {"stats":{"b":2}} gives
				// {"coins":5,"stats":{"b":2}}, so nested objects are replaced whole.
				profileStr = _updateJSONWithJSON(profileStr, newJSONString);
				if(!MIGSFileIO.WriteStringToFile(mMIGSDirectory + "/profile.json", profileStr)) {
					MIGSUtils.errorLog("updateProfile error: couldn't write to profile.json");
					mErrorCode = kErrorCodeDiskError;
				}
			}

			if(mErrorCode == kErrorCodeNoError) {
				if(mProfileSyncTimerHasElapsed) {
					// It's time to try a full sync with the server
					this.flushProfile();
				}
			} else {
				throw new Exception("errorCode=" + mErrorCode);
			}
		}

		public bool updateProfileNoExceptions(string newJSONString) {
			bool rc = false;
			try {
				this.updateProfile(newJSONString);
				rc = true;
			}
			catch(Exception) {
				rc = false;
			}
			return rc;
		}

		/// <summary>
		/// Returns a leaderboard page built from the cached friends file and the local profile.
		/// When the network is allowed, it then asks the server for fresh friends, and the
		/// refreshed page arrives later through onGetLeaderboard. Without a friends cache the
		/// immediate result is null. Throws "errorCode=N" on invalid arguments, a missing ELVOFENId
		/// or an unreadable profile.
		/// </summary>
		public string getLeaderboard(string[] fieldNames, string fieldToSortOn, SortOrder sortOrder, int numEntriesToReturn, int numEntriesAfterUser) {
			MIGSUtils.debugLog("getLeaderboard");

			mErrorCode = kErrorCodeNoError;
			string leaderboardStr = null;
			string fieldNamesStr = null;
			List<Dictionary<string, object>> friendsArray = null;
			Dictionary<string, object> userEntry = null;
			string profileStr = null;

			// All checks run and each overwrites mErrorCode, so the last failing check decides the
			// code. For example, a null fieldToSortOn with no ELVOFENId reports
			// kErrorCodeNoRensaVelId.
			if(fieldToSortOn == null){
				MIGSUtils.errorLog("getLeaderboard error: fieldName parameter is missing");
				mErrorCode = kErrorCodeInvalidParameters;
			}
			if(sortOrder != SortOrder.Ascending && sortOrder != SortOrder.Descending){
				MIGSUtils.errorLog("getLeaderboard error: sortOrder parameter is missing");
				mErrorCode = kErrorCodeInvalidParameters;
			}
			if(numEntriesToReturn <= 0){
				MIGSUtils.errorLog("getLeaderboard error: numEntriesToReturn is missing");
				mErrorCode = kErrorCodeInvalidParameters;
			}

			if(mRensaVelId == null){
				MIGSUtils.errorLog("getLeaderboardWithFieldName error: No ELVOFENId has been set");
				mErrorCode = kErrorCodeNoRensaVelId;
			}

			if(mErrorCode == kErrorCodeNoError){
				// Create a string from the array 
				fieldNamesStr = string.Empty;
				// Joins the names with commas, so ["score","level"] becomes "score,level" and null
				// gives an empty string. This string plus fieldToSortOn is hashed into both the
				// friends cache filename and the ETag key, so both must be built from the same
				// text.
				if(fieldNames != null) {
					for(int x = 0; x < fieldNames.Length; x++){
						fieldNamesStr += fieldNames[x];
						if(x < fieldNames.Length - 1) {
							fieldNamesStr += ',';
						}
					}
				}
            
				// Load the current friends array
				friendsArray = this._getFriendsArrayFromCache(fieldNamesStr, fieldToSortOn);

				if(friendsArray == null) {
					MIGSUtils.debugLog("getLeaderboard: couldn't load friends_*.json (OK)");
				}
			}

			if(mErrorCode == kErrorCodeNoError) {
				// Load the user's entry (from the profile.json)
				profileStr = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/profile.json");
				if(profileStr == null) {
					MIGSUtils.errorLog("getLeaderboard error: couldn't load profile.json");
					mErrorCode = kErrorCodeNoCachedData;
				}
			}
			
			// Trims the user's profile to the same fields the friends carry, so all entries have
			// the same shape; with null fieldNames the whole profile is used.
			if(mErrorCode == kErrorCodeNoError && fieldNames != null) {
				profileStr = _getFieldsFromJSONString(profileStr, fieldNames);
			}
			
			if(mErrorCode == kErrorCodeNoError){
				// _getLeaderboard later adds rank and marker keys to this parsed object.
				userEntry = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(profileStr);
				if(userEntry == null){
					MIGSUtils.errorLog("getLeaderboard error: couldn't parse profile.json");
					mErrorCode = kErrorCodeInvalidJSON;
				}
			}
			
			if(mErrorCode == kErrorCodeNoError) {
				// Assume we have everything we need
				leaderboardStr = this._getLeaderboard(friendsArray, userEntry, fieldToSortOn, sortOrder, numEntriesToReturn, numEntriesAfterUser);

				if(mCanUseNetwork) {
					// Contact the MIGS server to get the latest possible friends
					MIGSServerConnection connection = this._createMIGSServerConnection();

					Dictionary<string, object> connectionData = new Dictionary<string, object>();
					connectionData.Add("leaderboardFieldsToReturn", fieldNamesStr);
					connectionData.Add("leaderboardFieldToSortOn", fieldToSortOn);
					// Stored as a boxed SortOrder, which _getSortOrderFromDictionary unboxes back
					// in the send and response steps.
					connectionData.Add("leaderboardSortOrder", sortOrder);
					connectionData.Add("leaderboardNumEntriesToReturn", numEntriesToReturn);
					connectionData.Add("leaderboardNumEntriesAfterUser", numEntriesAfterUser);
					// The profile is attached as a string, not as userEntry, because
					// _getLeaderboard has already added keys to userEntry;
					// _parseGetFriendsResponse parses its own unmodified copy.
					connectionData.Add("leaderboardUserProfile", profileStr);

					connection.setAttachedData(connectionData);
					this._sendGetFriendsRequest(connection);
				}
			} else {
				throw new Exception("errorCode=" + mErrorCode);
			}
			return leaderboardStr;
		}

		public string getLeaderboardNoExceptions(string[] fieldNames, string fieldToSortOn, SortOrder sortOrder, int numEntriesToReturn, int numEntriesAfterUser) {
			string leaderboardStr = null;
			try {
				leaderboardStr = getLeaderboard(fieldNames, fieldToSortOn, sortOrder, numEntriesToReturn, numEntriesAfterUser);
			}
			catch(Exception) {
				leaderboardStr = null;
			}
			return leaderboardStr;
		}

		/// <summary>
		/// Returns the cached store.json filtered to one category (all of it when category is null
		/// or empty), or null when there is no cache. The background refresh raises
		/// StoreItemsChanged when the store changed.
		/// </summary>
		public string getStoreItems(string category, bool applyIncentives) {
			MIGSUtils.debugLog("getStoreItems");
			string storeItemsStr = this._getStoreItemsFromCache(category);
			
			if(mCanUseNetwork) {
				// Get the latest from the server
				MIGSServerConnection connection = this._createMIGSServerConnection();
				this._sendGetStoreRequest(connection);
			}
			return storeItemsStr;
		}

		/// <summary>
		/// Looks up one item by its internalId in store.json and returns it as JSON, or null when
		/// there is no cache or no match; a null internalId throws. When the network is allowed, a
		/// refresh of the whole store follows.
		/// </summary>
		public string getStoreItem(string internalId) {
			MIGSUtils.debugLog("getStoreItem");
			mErrorCode = kErrorCodeNoError;
			string storeItemStr = null;

			if(internalId == null) {
				MIGSUtils.errorLog("getStoreItem error: missing 'internalId' parameter");
				mErrorCode = kErrorCodeInvalidParameters;
			}

			if(mErrorCode == kErrorCodeNoError) {
				string jsonString = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/store.json");
				if(jsonString != null) {
					storeItemStr = this._getStoreItemFromJSONString(jsonString, "internalId", internalId);
				} else {
					MIGSUtils.debugLog("getStoreItem: no cache file (OK)");
				}
			
				if(mCanUseNetwork) {
					// Get the latest from the server
					MIGSServerConnection connection = this._createMIGSServerConnection();
					this._sendGetStoreRequest(connection);
				}
			}

			if(mErrorCode != kErrorCodeNoError) {
				throw new Exception("errorCode=" + mErrorCode);
			}

			return storeItemStr;
		}

		public string getStoreItemNoExceptions(string internalId) {
			string rc = null;
			try {
				rc = this.getStoreItem(internalId);
			}
			catch(Exception) {
				rc = null;
			}
			return rc;
		}

		/// <summary>
		/// The only request sent is get-misc-configuration. The subject and extra text ride along
		/// as attached data, and the response handler builds and opens a mailto URL using the
		/// support address from the server.
		/// </summary>
		public void emailCustomerSupport(string subject, string additionalBodyText) {
			mErrorCode = kErrorCodeNoError;

			if(mErrorCode == kErrorCodeNoError) {
				MIGSServerConnection connection = this._createMIGSServerConnection();
				Dictionary<string, object> connectionData = new Dictionary<string, object>();
				connectionData.Add("subject", subject);
				connectionData.Add("bodyText", additionalBodyText);
				connection.setAttachedData(connectionData);
				this._sendGetMiscConfigurationRequest(connection);
			} else {
				throw new Exception("errorCode=" + mErrorCode);
			}
		}

		public bool emailCustomerSupportNoExceptions(string subject, string additionalBodyText) {
			bool rc = false;
			try {
				this.emailCustomerSupport(subject, additionalBodyText);
				rc = true;
			}
			catch(Exception) {
				rc = false;
			}
			return rc;
		}

		/// <summary>
		/// Returns the raw text of news.json, {"news":[...]} as written by _parseGetNewsResponse,
		/// or null with no cache. The refresh only updates the file, so new news shows up on a
		/// later call.
		/// </summary>
		public string getNews() {
			MIGSUtils.debugLog("getNews");
			string newsStr = null;
			
			string jsonString = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/news.json");
			if(jsonString != null) {
				newsStr = jsonString;
			} else {
				MIGSUtils.debugLog("getNews: no cache file (OK)");
			}
			if(mCanUseNetwork) {
				// Get the latest from the server
				MIGSServerConnection connection = this._createMIGSServerConnection();
				this._sendGetNewsRequest(connection);
			}
			return newsStr;
		}

		/// <summary>
		/// Returns the raw text of gifts.json, {"gifts":[...]}, or null with no cache. As with
		/// news, the refresh only updates the file for later calls.
		/// </summary>
		public string getGifts() {
			MIGSUtils.debugLog("getGifts");
			string giftsStr = null;
			
			string jsonString = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/gifts.json");
			if(jsonString != null) {
				giftsStr = jsonString;
			} else {
				MIGSUtils.debugLog("getGifts: no cache file (OK)");
			}
			if(mCanUseNetwork) {
				// Get the latest from the server
				MIGSServerConnection connection = this._createMIGSServerConnection();
				this._sendGetGiftsRequest(connection);
			}
			return giftsStr;
		}

		/// <summary>
		/// Gift IDs must be positive; zero or less throws kErrorCodeInvalidParameters without
		/// setting mErrorCode. The result arrives through onConsumeGift, unless no ELVOFENId is
		/// known, in which case _sendConsumeGiftRequest logs and sends nothing.
		/// </summary>
		public void consumeGift(int giftId) {
			MIGSUtils.debugLog("consumeGift");

			if(giftId > 0) {
				MIGSServerConnection connection = this._createMIGSServerConnection();
				Dictionary<string, object> connectionData = new Dictionary<string, object>();
				connectionData.Add("giftId", giftId);
				connection.setAttachedData(connectionData);
				this._sendConsumeGiftRequest(connection);
			} else {
				MIGSUtils.errorLog("consumeGift error: missing 'giftId' paramerer");
				throw new Exception("errorCode=" + kErrorCodeInvalidParameters);
			}
		}

		public bool consumeGiftNoExceptions(int giftId) {
			bool rc = false;
			try {
				this.consumeGift(giftId);
				rc = true;
			}
			catch(Exception) {
				rc = false;
			}
			return rc;
		}

		/// <summary>
		/// The result arrives through onGetRewardsBalance; without an ELVOFENId nothing is sent and
		/// no callback follows.
		/// </summary>
		public void getRewardsBalance() {
			MIGSUtils.debugLog("getRewardsBalance");

			MIGSServerConnection connection = this._createMIGSServerConnection();
			this._sendGetRewardRequest(connection);
		}

		/// <summary>
		/// amount is posted under the field name currency; the balance in the reply arrives through
		/// onConsumeRewards.
		/// </summary>
		public void consumeRewards(int amount) {
			MIGSUtils.debugLog("consumeRewards");
			MIGSServerConnection connection = this._createMIGSServerConnection();
			Dictionary<string, object> connectionData = new Dictionary<string, object>();
			connectionData.Add("amount", amount);
			connection.setAttachedData(connectionData);
			this._sendConsumeRewardRequest(connection);
		}

		/// <summary>
		/// The result arrives through onGetServerTime as a timestamp string.
		/// </summary>
		public void getServerTime() {
			MIGSUtils.debugLog("getServerTime");

			MIGSServerConnection connection = this._createMIGSServerConnection();
			this._sendGetServerTimeRequest(connection);
		}

		public bool getCanUseNetwork() {
			return mCanUseNetwork;
		}

		// Setting to true makes the next profile access perform a profile flush
		public void setCanUseNetwork(bool canUseNetwork) {
			mCanUseNetwork = canUseNetwork;
			if(mCanUseNetwork == true) {
				// Force the next profile update to call flushProfile()
				mProfileSyncTimerHasElapsed = true;
			}
		}

		// This method should rarely be used in production, since fabricating a new Cytera
		// Mobile Id will wipe out the user's prior profile and leaderboard data.
		public void fabricateELVOFENId(string profileNickname) {
			// Starts a brand-new account. It resets profile.json to factory, deletes data.json so
			// the old ELVOFENId isn't reused at the next launch, derives a new device ID from the
			// nickname, and asks find-or-create for the matching account. mRensaVelId keeps its
			// old value until that response replaces it.
			MIGSUtils.debugLog("fabricateELVOFENId");

			this._restoreFactoryProfileCacheFile();
			
			// Delete the data.json, so it will delete the cached ELVOFENId
			this._deleteDataStorageFile();
			
			// profileNickname must not be null, since ToLower dereferences it. Lowercasing lets
			// "Random" and "DeviceId" hit the special cases.
			profileNickname = profileNickname.ToLower();
			if(profileNickname.CompareTo("random") == 0) {
				// Generate a random UUID
				profileNickname = MIGSUtils.getUUID();
			} else if(profileNickname.CompareTo("deviceid") == 0) {
				// For use when the QA team is testing with multiple phones
				profileNickname = this._getDeviceId();
			}
            
			// The chosen text is hashed again, so "deviceid" yields the MD5 of an already hashed
			// device ID, and the same nickname always gives the same device ID.
			string md5String = MIGSUtils.getMD5String(profileNickname);
			mDeviceId = md5String;
			
			MIGSServerConnection connection = this._createMIGSServerConnection();
			this._sendFindOrCreateELVOFENIdRequest(connection);
		}

		/// <summary>
		/// Needs internalId and transactionId; price may be null. The request carries a UTC
		/// timestamp, goes out only when an ELVOFENId is known, and its response is only logged.
		/// </summary>
		public void recordAppStorePurchase(string internalId, string transactionId, string price) {
			mErrorCode = kErrorCodeNoError;
			if(mErrorCode == kErrorCodeNoError && internalId == null) {
				MIGSUtils.errorLog("recordAppStorePurchase: missing 'internalId' parameter");
				mErrorCode = kErrorCodeInvalidParameters;
			}
			if(mErrorCode == kErrorCodeNoError && transactionId == null) {
				MIGSUtils.errorLog("recordAppStorePurchase: missing 'transactionId' parameter");
				mErrorCode = kErrorCodeInvalidParameters;
			}

			if(mErrorCode == kErrorCodeNoError) {
				// Get timestamp
				DateTime timestamp = DateTime.UtcNow;
				string timestampStr = timestamp.ToString(kTimestampFormat);
				// Record entry on MIGS Server's userData
				MIGSServerConnection connection = this._createMIGSServerConnection();
				
				Dictionary<string, object> connectionData = new Dictionary<string, object>();
				connectionData.Add("internalId", internalId);
				connectionData.Add("transactionId", transactionId);
				connectionData.Add("price", price);
				connectionData.Add("timestamp", timestampStr);
				connection.setAttachedData(connectionData);
				
				this._sendRecordPurchaseRequest(connection);
			} else {
				throw new Exception("errorCode=" + kErrorCodeInternalError);	
			}
		}

		// The debug log is hidden by default
		public static void setShowDebugLog(bool show) {
			mShowDebugLogging = show;
		}
		
		/** @return TRUE then the debug log will be displayed on the screen */
		public static bool getShowDebugLog() {
			return mShowDebugLogging;
		}

		/* appStoreIdName: one of the app store id names (amazonStoreId, googleStoreId, facebookStoreId, ...)
		 * jsonObject: a dictionary which is re-used to send a request to the MIGS Server's 'verify-purchase' end-point.
		 *   It holds errorCode, internalId, receiptData, transactionId, useSandbox and price.
		 *   Any errorCode other than kErrorCodeNoError is treated as an invalid receipt.
		 */
		public void verifyAppStoreReceipt(string appStoreIdName, Dictionary<string, object> jsonObject) {
			// Checks the store's own result in jsonObject and, when it reports no error, forwards
			// the receipt to the server; the answer reaches onVerifyAppStoreReceipt from
			// _parseVerifyPurchaseResponse. Failures found here go to the delegate at once instead
			// of being thrown, with internalId null when the parameters themselves were missing.
			mErrorCode = kErrorCodeNoError;
			if(appStoreIdName == null) {
				MIGSUtils.errorLog("verifyAppStoreReceipt: missing 'appStoreIdName' parameter");
				mErrorCode = kErrorCodeInvalidParameters;
			}
			if(jsonObject == null) {
				MIGSUtils.errorLog("verifyAppStoreReceipt: missing 'jsonObject' parameter");
				mErrorCode = kErrorCodeInvalidParameters;
			}
            
			int errorCode = kErrorCodeNoError;
			string internalId = null;
			string receiptData = null;
			string transactionId = null;
			bool sandbox = false;
			string price = null;
			
			if(mErrorCode == kErrorCodeNoError) {
				if(jsonObject != null) {
					errorCode = MIGSUtils.getIntFromDictionary(jsonObject, "errorCode");
					internalId = MIGSUtils.getStringFromDictionary(jsonObject, "internalId");
					receiptData = MIGSUtils.getStringFromDictionary(jsonObject, "receiptData");
					transactionId = MIGSUtils.getStringFromDictionary(jsonObject, "transactionId");
					sandbox = MIGSUtils.getBoolFromDictionary(jsonObject, "useSandbox");
					price = MIGSUtils.getStringFromDictionary(jsonObject, "price");

					// internalId, transactionId and price travel in the attached data, so the
					// response handler can record the purchase and name the item to the delegate.
					if(errorCode == kErrorCodeNoError) {
						MIGSServerConnection connection = this._createMIGSServerConnection();
						Dictionary<string, object> connectionData = new Dictionary<string, object>();
						connectionData.Add("appStoreIdName", appStoreIdName);
						connectionData.Add("internalId", internalId);
						connectionData.Add("receiptData", receiptData);
						connectionData.Add("transactionId", transactionId);
						connectionData.Add("sandbox", sandbox);
						connectionData.Add("price", price);
						connection.setAttachedData(connectionData);
						this._sendVerifyPurchaseRequest(connection);
					} else {
						// The store-side error code is passed to the delegate unchanged.
						mErrorCode = errorCode;
					}
					
				} else {
					MIGSUtils.errorLog("verifyAppStoreReceipt: couldn't parse JSON");
					mErrorCode = kErrorCodeInternalError;
				}
			}
			
			if(mErrorCode != kErrorCodeNoError) {
				mDelegate.onVerifyAppStoreReceipt(internalId, mErrorCode);
			}
		}

		// Checks MIGS Server for any new purchases made on Facebook (i.e. with 1-Click Checkout)
		public void getNewFacebookPurchases() {
			MIGSUtils.debugLog("getNewFacebookPurchases");

			MIGSServerConnection connection = this._createMIGSServerConnection();
			// The result arrives as a newPurchases string through onGetNewFacebookPurchases.
			this._sendGetNewFacebookPurchases(connection);
		}

		// Tell MIGS Server that a Facebook purchase has been delivered
		public void acknowledgePurchase(string transactionId) {
			MIGSUtils.debugLog("acknowledgePurchase");

			// The transaction ID is echoed back to onAcknowledgePurchase, so the caller can match
			// the reply to its purchase.
			MIGSServerConnection connection = this._createMIGSServerConnection();
			Dictionary<string, object> connectionData = new Dictionary<string, object>();
			connectionData.Add("transactionId", transactionId);
			connection.setAttachedData(connectionData);
			this._sendAcknowledgePurchaseRequest(connection);
		}

		/// <summary>
		/// Reflects only methods that assign mErrorCode, and the next such call overwrites it.
		/// </summary>
		public int getLastError() {
			return mErrorCode;
		}

		/// <summary>
		/// Reading clears the flag, so only the first caller sees true.
		/// </summary>
		public bool getAndClearIsFreshInstall() {
			bool isFreshInstall = mIsFreshInstall;
			mIsFreshInstall = false;

			return isFreshInstall;
		}

		/// <summary>
		/// Orders leaderboard entries by the integer value of one field, in either direction. When
		/// the user's entry ties with a friend, the user comes first; two tied friends compare
		/// equal, and List.Sort doesn't keep their input order.
		/// </summary>
		private class LeaderboardEntryComparer : IComparer<Dictionary<string, object>>{
			private string mFieldToSortOn;
			private SortOrder mSortOrder;
			
			public LeaderboardEntryComparer(string fieldToSortOn, SortOrder sortOrder) {
				mFieldToSortOn = fieldToSortOn;
				mSortOrder = sortOrder;
			}
			
			// Returns 1 if object1 is the user's entry, 2 if object2 is, otherwise 0
			private int _getUsersEntry(Dictionary<string, object> object1, Dictionary<string, object> object2) {
				// Reads the migsLeaderboardIsUser marker. The unboxing cast succeeds only for a
				// boxed int; a missing key or other type leaves 0. object1 is checked first and
				// wins if both are marked.
				int object1IsUser = 0;
				int  object2IsUser = 0;
				int usersEntry = 0;
				
				try {
					object1IsUser = (int)object1["migsLeaderboardIsUser"];
				}
				catch(Exception) {
				}
				if(object1IsUser == 1) {
					usersEntry = 1;
				} else {
					try {
						object2IsUser = (int)object2["migsLeaderboardIsUser"];
					}
					catch(Exception) {
					}
				}
				if(object2IsUser == 1) {
					usersEntry = 2;
				}
				return usersEntry;
			}
			
			// Helper function that deals with null and non-numeric values
			private int _getEntryValue(Dictionary<string, object> object1, string fieldToSortOn) {
				// Turns a field into an int for comparison. A missing key or null value counts as
				// 0, a number or numeric string goes through Convert.ToInt32, and anything else
				// logs and counts as 0, so such entries sort as if they scored zero.
				int entry = 0;
				object content = null;
				try {
					content = object1[fieldToSortOn];
				}
				catch(Exception) {
				}
				
				if(content != null) {
					try {
						entry = Convert.ToInt32(content);
					}
					catch(Exception) {
						MIGSUtils.errorLog("Leaderboard error: fieldToSortOn is neither a number of a numeric string");
					}
				}
				return entry;
			}

			/// <summary>
			/// With values 3 and 5, Ascending returns -1 so 3 comes first, and Descending returns 1
			/// so 5 comes first. With equal values and object1 as the user, both orders return -1,
			/// keeping the user above friends with the same score.
			/// </summary>
			public int Compare(Dictionary<string, object> object1, Dictionary<string, object> object2) {
				int result = 0;
				
				// On equal values the user's entry is placed first
				int usersEntry = this._getUsersEntry(object1, object2);
				int value1 = this._getEntryValue(object1, mFieldToSortOn);
				int value2 = this._getEntryValue(object2, mFieldToSortOn);
				
				if(mSortOrder == SortOrder.Ascending) {
					if(value1 > value2) {
						result = 1;
					} else if(value1 < value2) {
						result = -1;
					} else if(usersEntry == 1) {
						result = -1;
					} else if(usersEntry == 2) {
						result = 1;
					}
				} else {
					if(value1 > value2) {
						result = -1;
					} else if(value1 < value2) {
						result = 1;
					} else if(usersEntry == 1) {
						result = -1; 
					} else if(usersEntry == 2) {
						result = 1;
					}
				}
				return result;
			}
		}

		#endregion
		#region Private methods


		/// <summary>
		/// A null or empty category returns the file text unchanged, which _parseGetStoreResponse
		/// relies on to compare against the whole cache; returns null when store.json is missing.
		/// </summary>
		private string _getStoreItemsFromCache(string category) {
			string storeJSONStr = null;
			string jsonString = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/store.json");
			if (jsonString != null) {
				storeJSONStr = this._getStoreItemsFromJSONString(jsonString, category);
			} else {
				MIGSUtils.debugLog("_getStoreItemsFromCache: no cache file (OK)");
			}
			return storeJSONStr;
		}

		// Lets the delegate merge the factory settings into the cached profile.json
		private void _loadAndMergeFactoryProfileFieldsIntoProfile() {
			// Called after every server-driven rewrite of profile.json and when a cached ELVOFENId
			// is found at launch. The delegate's result is written back without a JSON check, and
			// a missing profile or a failed write is only logged.
			MIGSUtils.debugLog("_loadAndMergeFactoryProfileFieldsIntoProfile");
			int errorCode = kErrorCodeNoError;
			string profileJSONString = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/profile.json");
			
			if(profileJSONString == null) {
				MIGSUtils.debugLog("_loadAndMergeFactoryProfileFieldsIntoProfile error: couldn't load profile.json");
				errorCode = kErrorCodeInternalError;
			}
			if(errorCode == kErrorCodeNoError) {
				string updatedProfileJSON = this.mDelegate.ensureProfileContainsFactorySettings(profileJSONString, mFactoryProfileJSON);
                
				// Write the (updated) Full profile to the profile.json
				if(!MIGSFileIO.WriteStringToFile(mMIGSDirectory + "/profile.json", updatedProfileJSON)) {
					MIGSUtils.debugLog(" _loadAndMergeFactoryProfileFieldsIntoProfile error: couldn't write profile.json");
				}
			}
		}

		/// <summary>
		/// One new connection per request, so each carries its own onCompleted handler, attached
		/// data and traffic reducer code.
		/// </summary>
		private MIGSServerConnection _createMIGSServerConnection() {
			return new MIGSServerConnection(mGameObject, mAuthHeader, mPrivateKey, mAppVersion, mAppLayer, mGameId);
		}

		/// <summary>
		/// Validates the arguments, selects the environment, locates the cache directory, then
		/// obtains the ELVOFENId. All argument checks run and the last failure sets errorCode.
		/// Later stages are skipped once errorCode is set, and any failure throws "errorCode=N" at
		/// the end.
		/// </summary>
		private void _doInit(MonoBehaviour gameObject, IMIGSClient migsDelegate, string gameId, ServerEnvironment serverEnvironment, string privateKey, string appVersion, string appLayer, string deviceId) {
			mIsInitializing = true;
			mIsFreshInstall = false;
			MIGSUtils.infoLog("Initializing version " + MIGSClientVersion.kVersionNumber + " " + MIGSClientVersion.kVersionDate);
			// Reset on every construction, so debug logging must be turned on again after creating
			// a client.
			setShowDebugLog(false);
			int errorCode = kErrorCodeNoError;

			// Check the delegate and gameId parameters
			if(gameObject != null) {
				mGameObject = gameObject;
			} else {
				MIGSUtils.errorLog("Initialization error: missing gameObject parameter");
				errorCode = kErrorCodeInvalidParameters;
			}
			
			if(migsDelegate != null) {
				mDelegate = migsDelegate;
			} else {
				MIGSUtils.errorLog("Initialization error: missing migsDelegate parameter");
				errorCode = kErrorCodeInvalidParameters;
			}
			
			if(gameId != null) {
				mGameId = gameId;
			} else {
				MIGSUtils.errorLog("Initialization error: missing gameId parameter");
				errorCode = kErrorCodeInvalidParameters;
			}
			
			// Set the MIGS server environment
			switch(serverEnvironment){
			// Each case builds mServerUrl from the base URL, "/", kServerVersion and "/", and
			// takes the matching auth header.
			case ServerEnvironment.Development:
				mServerUrl = kDevelopmentServerUrl + "/" + kServerVersion + "/";
				mAuthHeader = kDevelopmentServerAuthHeader;
				MIGSUtils.infoLog("(on development server)");
				break;
			case ServerEnvironment.QALoad:
				mServerUrl = kQALoadServerUrl + "/" + kServerVersion + "/";
				mAuthHeader = kQALoadServerAuthHeader;
				MIGSUtils.infoLog("(on qa load server)");
				break;
			case ServerEnvironment.QAFunctional:
				mServerUrl = kQAFunctionalServerUrl + "/" + kServerVersion + "/";
				mAuthHeader = kQAFunctionalServerAuthHeader;
				MIGSUtils.infoLog("(on qa functional server)");
				break;
			case ServerEnvironment.Staging:
				mServerUrl = kStagingServerUrl + "/" + kServerVersion + "/";
				mAuthHeader = kStagingServerAuthHeader;
				MIGSUtils.infoLog("(on staging server)");
				break;
			case ServerEnvironment.Production:
				mServerUrl = kProductionServerUrl + "/" + kServerVersion + "/";
				mAuthHeader = kProductionServerAuthHeader;
				MIGSUtils.infoLog("(on production server)");
				break;
			default:
				MIGSUtils.errorLog("Initialization error: serverEnvironment parameter is required");
				errorCode = kErrorCodeInvalidParameters;
				break;
			}
			
			// Set the privateKey
			if(privateKey != null) {
				mPrivateKey = privateKey;
			} else {
				MIGSUtils.errorLog("Initialization error: missing privateKey parameter");
				errorCode = kErrorCodeInvalidParameters;
			}
			
			// A null appVersion passes and leaves mAppVersion null, and that null is then passed
			// to connections and printed in support mail. A non-null value must pass
			// validateVersionString.
			if(appVersion != null) {
				if(MIGSUtils.validateVersionString(appVersion)) {
					mAppVersion = appVersion;
				} else {
					MIGSUtils.errorLog("Initialization error: appVersion needs to be numeric (like '1' or '1.2' or '1.2.34')");
					errorCode = kErrorCodeInvalidParameters;
				}
			}

			// appLayer is stored as given, null included.
			mAppLayer = appLayer;

			if(errorCode == kErrorCodeNoError) {
				setLanguageCode("en_US"); // Default
				
				// Determine the directory to save files to
				string path = this._getMIGSDirectoryPath();
				
				// The directory must already exist. _loadFactoryProfileCacheFile then seeds
				// profile.json on first launch.
				if(path != null) {
					mMIGSDirectory = path;
					this._loadFactoryProfileCacheFile();
				} else {
					MIGSUtils.errorLog("Initialization error: MIGS directory does not exist");
					errorCode = kErrorCodeMIGSDirectoryNotFound;
				}
			}
			
			if(errorCode == kErrorCodeNoError) {
				// Network use is switched on only after every check passes, so a failed
				// construction leaves it false.
				mCanUseNetwork = true;
            
				// Opens the first five-minute window; until it elapses, or setCanUseNetwork(true)
				// forces one, profile accesses don't flush.
				this._restartProfileSyncTimer();
				
				// Fresh ETag store for this session.
				mTrafficReducerCodes = new Dictionary<string, object>();
            
				// Look in cache for a saved "permanent" ELVOFENId
				string key = "ELVOFENId";
				// Looks up "ELVOFENId" in data.json, the same key _setRensaVelId writes.
				string storedRensaVelId = this._readStringFromDataStorage(key);
				if(storedRensaVelId != null) {
					MIGSUtils.debugLog("Found the ELVOFENId in the local cache: '" + storedRensaVelId + "'");
					// Check local profile cache for any factory settings
					bool writeToLocalCache = false;
					// writeToLocalCache is false because the ID was just read from data.json.
					// Since mIsInitializing is still true, the delegate call is deferred by the
					// 100 ms timer.
					this._setRensaVelId(storedRensaVelId, writeToLocalCache);
					this._loadAndMergeFactoryProfileFieldsIntoProfile();
				} else {
					// With no cached ID, a caller-supplied device ID takes precedence over the
					// derived one.
					if(deviceId == null){ 
						deviceId = this._getDeviceId();
					}
					
					if(deviceId != null) {
						MIGSUtils.debugLog("Didn't find the ELVOFENId in the local cache, so request one from the server (with device ID " + "'" + deviceId + "')");
						mDeviceId = deviceId;
						
						MIGSServerConnection connection = this._createMIGSServerConnection();
						// The ELVOFENId and server profile come back later through
						// _parseFindOrCreateELVOFENIdResponse.
						this._sendFindOrCreateELVOFENIdRequest(connection);
					} else {
						// _getDeviceId returns null only when the platform UDID is null.
						MIGSUtils.errorLog("Initialization error: couldn't get the device's MAC address");
						errorCode = kErrorCodeNoMACAddress;
					}

				} 
			}
			
			if(errorCode != kErrorCodeNoError) {
				throw new Exception("errorCode=" + errorCode);
			}
            
			mIsInitializing = false;
		}

		/// <summary>
		/// Unboxes the stored value as SortOrder. A missing key, null dictionary or other boxed
		/// type returns default(SortOrder), which is 0 and names neither order.
		/// </summary>
		private static SortOrder _getSortOrderFromDictionary(Dictionary<string, object> dictionary, string key) {

			SortOrder result = default(SortOrder);
			try {
				result = (SortOrder)dictionary[key];
			}
			catch(Exception) {
			}
			return result;
		}

		/// <summary>
		/// Chooses which profile to keep when the local and server copies differ, by lastResetDate.
		/// If both dates exist and differ, the later one wins; if only one side has a date, that
		/// side wins. With equal dates, no dates, or dates that fail to parse, the delegate's
		/// selectProfile decides. A null or unparseable delegate answer, or a parse exception on
		/// either input, falls back to the local profile.
		/// </summary>
		private string _selectProfile(string localProfileString, string serverProfileString) {
			int errorCode = kErrorCodeNoError;
			string result = null;
			string localLastResetDateStr = null;
			string serverLastResetDateStr = null;
			Dictionary<string, object> localProfileDictionary = null;
			Dictionary<string, object> serverProfileDictionary = null;

			try {
				localProfileDictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(localProfileString);
			}
			catch (Exception ex) {
				errorCode = kErrorCodeInvalidJSON;
				MIGSUtils.errorLog("_selectProfile error: couldn't parse the local profile: " + ex);
			}

			if(errorCode == kErrorCodeNoError){
				try {
					serverProfileDictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(serverProfileString);
				}
				catch (Exception ex) {
					errorCode = kErrorCodeInvalidJSON;
					MIGSUtils.errorLog("_selectProfile error: couldn't parse the server profile: " + ex);
				}
			}
			
			// Get the lastResetDate values (if any)
			if(errorCode == kErrorCodeNoError){
				try {
					localLastResetDateStr = MIGSUtils.getStringFromDictionary(localProfileDictionary, "lastResetDate");
				}
				catch(Exception) {
				}
			}

			if(errorCode == kErrorCodeNoError){
				try {
					serverLastResetDateStr = MIGSUtils.getStringFromDictionary(serverProfileDictionary, "lastResetDate");
				}
				catch(Exception) {
				}
				
				// Pick the profile with the most recent lastResetDate (if any)
				if(localLastResetDateStr != null && serverLastResetDateStr != null) {
					// The string comparison only tests equality; ordering uses the parsed DateTime
					// values, so identical strings go straight to the delegate.
					if(localLastResetDateStr.CompareTo(serverLastResetDateStr) != 0) {
						try {
							// A parse exception leaves result null, which hands the choice to the
							// delegate.
							DateTime localDate = DateTime.Parse(localLastResetDateStr);
							DateTime serverDate = DateTime.Parse(serverLastResetDateStr);
							
							if(localDate.CompareTo(serverDate) > 0) {
								result = localProfileString;
							} else {
								result = serverProfileString;
							}
						}
						catch(Exception) {
						}
					}
				} else if(localLastResetDateStr != null && serverLastResetDateStr == null) {
					// The local profile has a lastResetDate, but the server's doesn't
					result = localProfileString;
				} else if(serverLastResetDateStr != null && localLastResetDateStr == null) {
					// The server's profile has a lastResetDate, but the local profile doesn't
					result = serverProfileString;
				}
					
				if(result == null) {
					// Neither profile gave us a conclusion to go with, so let the delegate have the final say
					result = mDelegate.selectProfile(localProfileString, serverProfileString);
					
					if(result != null) {
						// Make sure the delegate didn't return something invalid
						Dictionary<string, object> testProfile = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(result);
						// The delegate's answer is parsed as a check because the callers write it
						// to profile.json.
						if(testProfile == null){
							// Since the delegate returned invalid JSON, just go with the local profile
							MIGSUtils.errorLog("_selectProfile error: couldn't parse the selectProfile result (using local profile instead)");
							result = localProfileString;
						}
					} else {
						MIGSUtils.errorLog("_selectProfile error: selectProfile result is null (using local profile instead)");
						result = localProfileString;
					}
				}
			} else {
				// There was an error, so default to the local profile (since that *should* always work)
				MIGSUtils.errorLog("_selectProfile error: defaulting to the local profile because of an error");
				result = localProfileString;
			}

			return result;
		}

		/// <summary>
		/// Example: items with categories "coins", "gems" and "coins" and category "coins" give
		/// {"storeItems":[first, third]}, in their original order. Items with no category never
		/// match. Returns null when the JSON or its storeItems list can't be read.
		/// </summary>
		private string _getStoreItemsFromJSONString(string jsonString, string category) {
			MIGSUtils.debugLog("_getStoreItemsFromJSONString");
			string result = null;
			
			if(category != null && category.Length > 0) {
				Dictionary<string, object> wholeJSONToplevelDictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString);
				if(wholeJSONToplevelDictionary != null) {
					List<Dictionary<string, object>> storeItemsArray = MIGSUtils.getListFromDictionary(wholeJSONToplevelDictionary, "storeItems");
					if(storeItemsArray != null) {
						List<Dictionary<string, object>> matchingItemsJSONArray = new List<Dictionary<string, object>>();
						for(int x = 0; x < storeItemsArray.Count; x++) {
							Dictionary<string, object> storeItemDictionary = storeItemsArray[x];
							if(storeItemDictionary != null) {
								string itemCategory = MIGSUtils.getStringFromDictionary(storeItemDictionary, "category");
								if(itemCategory != null && itemCategory.CompareTo(category) == 0) {
									matchingItemsJSONArray.Add(storeItemDictionary);
								}
							}
						}
						result = MIGSMiniJsonExtensions.toMIGSJson(new Dictionary<string, object> { {"storeItems", matchingItemsJSONArray} });
					}
				}
			} else {
				result = jsonString;
			}
			return result;
		}

		/// <summary>
		/// Returns the first item whose keyName field equals keyValue as a JSON string, or null
		/// when nothing matches or there is no storeItems list.
		/// </summary>
		private string _getStoreItemFromJSONString(string jsonString, string keyName, string keyValue) {
			MIGSUtils.debugLog("_getStoreItemFromJSONString");
			string result = null;
			
			Dictionary<string, object> wholeJSONToplevelDictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString);
			if(wholeJSONToplevelDictionary != null) {
				List<Dictionary<string, object>> storeItemsArray = MIGSUtils.getListFromDictionary(wholeJSONToplevelDictionary, "storeItems");
				if(storeItemsArray != null) {
					for(int x = 0; x < storeItemsArray.Count; x++) {
						Dictionary<string, object> storeItemDictionary = storeItemsArray[x];
						string itemKeyValue = MIGSUtils.getStringFromDictionary(storeItemDictionary, keyName);
						if(itemKeyValue != null && itemKeyValue.CompareTo(keyValue) == 0) {
							result = MIGSMiniJsonExtensions.toMIGSJson(storeItemDictionary);
							break;
						}
					}
				}
			}
            
			return result;
		}

		/// <summary>
		/// Same lookup as _getStoreItemFromJSONString, read from store.json and returned as a
		/// dictionary, or null.
		/// </summary>
		private Dictionary<string, object> _getStoreItemFromKeyValue(string keyName, string keyValue) {
			Dictionary<string, object> result = null;
			string jsonString = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/store.json");
			if(jsonString != null) {
				string gotJSONString = this._getStoreItemFromJSONString(jsonString, keyName, keyValue);
				if(gotJSONString != null) {
					result = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(gotJSONString);
				}
			}
			return result;
		}

		/// <summary>
		/// Each fields/sort pair has its own cache file. Returns null when the file is missing,
		/// which is expected before the first get-friends response, or when it can't be parsed.
		/// </summary>
		private List<Dictionary<string, object>> _getFriendsArrayFromCache(string fieldNamesStr, string fieldToSortOn) {
			List<Dictionary<string, object>> friendsArray = null;

			int errorCode = kErrorCodeNoError;
			string friendsCacheFilename = this._getFriendsCacheFilename(fieldNamesStr, fieldToSortOn);
			string friendsJSONString = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/" + friendsCacheFilename);
			if(friendsJSONString == null) {
				MIGSUtils.debugLog("_getFriendsArrayFromCache: No friends cache file found (OK)");
				errorCode = kErrorCodeNoCachedData;
			}
			
			if(errorCode == kErrorCodeNoError){
				Dictionary<string, object> jsonDictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(friendsJSONString);
				if(jsonDictionary != null){
					friendsArray = MIGSUtils.getListFromDictionary(jsonDictionary, "friends");
				} else {
					MIGSUtils.errorLog("_getFriendsArrayFromCache error: Missing 'friends' field");
				}
			}
			
			return friendsArray;
		}

		/// <summary>
		/// Uses the same MD5 input as _getFriendsCacheFilename, so a friends cache file and its
		/// ETag key always belong to the same parameter pair. For example, "score,level" with
		/// fieldToSortOn "score" hashes "score,levelscore".
		/// </summary>
		private string _getFriendsParametersHash(string fieldNames, string fieldToSortOn) {
			string inputStr = fieldNames;
			inputStr += fieldToSortOn;
			string resultMD5String = MIGSUtils.getMD5String(inputStr);
			return resultMD5String;
		}

		/// <summary>
		/// Produces friends_&lt;md5&gt;.json from the same concatenation as
		/// _getFriendsParametersHash.
		/// </summary>
		private string _getFriendsCacheFilename(string fieldNames, string fieldToSortOn) {
			MIGSUtils.debugLog("_getFriendsCacheFilename");
			
			string inputStr = fieldNames;
			inputStr += fieldToSortOn;
			string hashStr = MIGSUtils.getMD5String(inputStr);
			string filenameStr = "friends_" + hashStr + ".json";
			return filenameStr;
		}

		// Assigns the Facebook ID as an external ID of the current account on the MIGS server
		// (not to be confused with the public setFacebookId function)
		private void _setFacebookId(string facebookId, string authToken) {
			// Sends assign-external-id for the current account; its handler then forwards the auth
			// token to update-friends.
			MIGSUtils.debugLog("_setFacebookId ==> SERVER");
			MIGSServerConnection connection = this._createMIGSServerConnection();
			Dictionary<string, object> connectionData = new Dictionary<string, object>();
			connectionData.Add("externalIdType", kExternalIdTypeFacebook);
			connectionData.Add("externalId", facebookId);
			connectionData.Add("extraData", authToken);

			connection.setAttachedData(connectionData);
			this._sendAssignExternalIdRequest(connection);
		}

		/// <summary>
		/// File.Copy with overwrite true replaces profile.json whole, and it throws if
		/// factory_profile.json is missing.
		/// </summary>
		private void _restoreFactoryProfileCacheFile() {
			// Copies the default 'factory_profile.json' over-top of the current 'profile.json'
			string profileCachePath = mMIGSDirectory + "/profile.json";
			string factoryProfileCachePath = mMIGSDirectory + "/factory_profile.json";
			this._copyFile(factoryProfileCachePath, profileCachePath);
		}

		// Delete the data.json cache file
		private void _deleteDataStorageFile() {
			// Removing data.json drops the cached ELVOFENId, so the next launch asks the server
			// again unless a new ID is written first.
			string dataCachePath = mMIGSDirectory + "/data.json";
			MIGSFileIO.DeleteFile(dataCachePath);
		}

		/// <summary>
		/// Logs the status fields and returns querySuccess alone. responseCode isn't checked here,
		/// so handlers that care about 304 read it separately.
		/// </summary>
		private bool _requestSucceeded(Dictionary<string, object> jsonObject) {
			bool querySuccess = MIGSUtils.getBoolFromDictionary(jsonObject, "querySuccess");
			int responseCode = MIGSUtils.getIntFromDictionary(jsonObject, "responseCode");
			bool dataPresent = MIGSUtils.getBoolFromDictionary(jsonObject, "dataPresent");
			string message = MIGSUtils.getStringFromDictionary(jsonObject, "message");

			MIGSUtils.debugLog("\nquerySuccess=" + querySuccess + "\nresponseCode=" + responseCode + "\ndataPresent=" + dataPresent + "\nmessage=" + message);
			return querySuccess;
		}

		private int _getResponseCode(Dictionary<string, object> jsonObject) {
			int resultCode = MIGSUtils.getIntFromDictionary(jsonObject, "responseCode");
			return resultCode;
		}

		/// <summary>
		/// Asks get-profile-with-external-id which account owns the external ID. extraData, the
		/// auth token, stays in the attached data for the follow-up requests.
		/// </summary>
		private void _externalIdChangeDetected(string externalIdType, string externalId, string extraData) {
			// Contact the MIGS server to change profiles based on this External ID
			MIGSServerConnection connection = this._createMIGSServerConnection();
			Dictionary<string, object> connectionData = new Dictionary<string, object>();
			connectionData.Add("externalIdType", externalIdType);
			connectionData.Add("externalId", externalId);
			connectionData.Add("extraData", extraData);

			connection.setAttachedData(connectionData);
			this._sendGetProfileWithExternalIdRequest(connection);
		}

		/// <summary>
		/// Reads account.game_&lt;gameId&gt; from a response; for example, gameId "42" reads
		/// account.game_42. Returns null when either level is missing.
		/// </summary>
		private Dictionary<string, object> _getGameObjectFromJSON(Dictionary<string, object> jsonObject) {
			Dictionary<string, object> gameObject = null;
			Dictionary<string, object> accountObject = MIGSUtils.getDictionaryFromDictionary(jsonObject, "account");
			if(accountObject != null) {
				// Get the game-specific serverJSON, if any
				string key = "game_" + mGameId;
				gameObject = MIGSUtils.getDictionaryFromDictionary(accountObject, key);
			}
			return gameObject;
		}

		// Reads a string stored under the given key in data.json (e.g. the ELVOFENId)
		private string _readStringFromDataStorage(string key) {
			// Returns null when data.json is missing, can't be parsed, or lacks the key.
			string result = null;
			
			string jsonString = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/data.json");
			if(jsonString != null) {
				try {
					Dictionary<string, object> dataDictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString);
					result = MIGSUtils.getStringFromDictionary(dataDictionary, key);
				}
				catch(Exception) {
					MIGSUtils.errorLog("_readStringFromDataStorage error: Couldn't parse data.json");
				}
			} else {
				MIGSUtils.debugLog("_readStringFromDataStorage: Couldn't read data.json (OK)");
			}
			
			return result;
		}

		// Saves the string under the given key in data.json
		private void _writeStringToDataStorage(string str, string key) {
			MIGSUtils.debugLog("_writeStringToDataStorage key=" + key + " value=" + str);
			
			// Read-modify-write of data.json, so other keys survive. If the existing file can't be
			// parsed, the exception is caught and the file is left as it was, so the new value is
			// not stored.
			string jsonString = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/data.json");
			if(jsonString != null) {
				try {
					Dictionary<string, object> dataDictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString);
					// Add/update the string value
					if(dataDictionary.ContainsKey(key)) {
						dataDictionary[key] = str;
					} else {
						dataDictionary.Add(key, str);
					}
					MIGSFileIO.WriteStringToFile(mMIGSDirectory + "/data.json", MIGSMiniJsonExtensions.toMIGSJson(dataDictionary));
				}
				catch(Exception) {
					MIGSUtils.errorLog("_writeStringToDataStorage error: Couldn't parse data.json");
				}
			} else {
				// Create a new data dictionary
				Dictionary<string, object> dataDictionary2 = new Dictionary<string, object>();

				dataDictionary2.Add(key, str);
				// No data.json yet, so a new one holding just this key is written.
				MIGSFileIO.WriteStringToFile(mMIGSDirectory + "/data.json", MIGSMiniJsonExtensions.toMIGSJson(dataDictionary2));
			}
		}

		// Once we finish initialization by either having found the Cytera Mobile ID in the local cache, or via a call to the server,
		// we then call this function to store the Cytera Mobile ID, and call the delegate
		// * newRensaVelId: the new Cytera Mobile ID
		// * writeToLocalCache: true - normal case - cache the Cytera Mobile ID; false - don't cache, just use the ID temporarily
		private void _setRensaVelId(string newRensaVelId, bool writeToLocalCache) {
			MIGSUtils.debugLog("_setRensaVelId " + newRensaVelId);
			mRensaVelId = newRensaVelId;

			// Persisting writes the key "ELVOFENId", which _doInit reads at the next launch to
			// skip find-or-create.
			if(writeToLocalCache) {
				// Store ELVOFENId to permanent local storage
				string key = "ELVOFENId";
				this._writeStringToDataStorage(mRensaVelId, key);
			}
            
			// While the application is still setting up, the delegate call is delayed
			// so the application gets a chance to finish its own initialization first.
			if(mIsInitializing) {
				// Since we're initializing, call the delegate from a short timer
				mCallbackDelayTimer = new System.Timers.Timer(100.0);
				// System.Timers.Timer raises Elapsed on a thread-pool thread, so during
				// initialization onSetRensaVelId runs off the calling thread, 100 ms later.
				mCallbackDelayTimer.Elapsed += new ElapsedEventHandler(_handleCallbackDelayTimer);
				mCallbackDelayTimer.Start();
			} else {
				// Else call it synchronously
				mDelegate.onSetRensaVelId(mRensaVelId);
			}
		}

		/// <summary>
		/// Stops the delay timer before calling the delegate, so the callback fires once.
		/// </summary>
		private void _handleCallbackDelayTimer(System.Object source, ElapsedEventArgs e) {
			mCallbackDelayTimer.Stop();
			this.mDelegate.onSetRensaVelId(mRensaVelId);
		}

		/// <summary>
		/// Returns null when the directory doesn't exist, which _doInit turns into
		/// kErrorCodeMIGSDirectoryNotFound.
		/// </summary>
		private string _getMIGSDirectoryPath() {
			string result = Application.persistentDataPath + "/MIGS";
			if(!MIGSFileIO.DirectoryExists(result)) {
				result = null;
			}
			return result;
		}

		/// <summary>
		/// On first launch, copies factory_profile.json to profile.json, and in every case keeps
		/// its text in mFactoryProfileJSON. When the factory file is missing, it only logs an error
		/// and initialization goes on with mFactoryProfileJSON null.
		/// </summary>
		private void _loadFactoryProfileCacheFile() {
			// Copy the "factory_profile.json" to the profile.json in the MIGS Directory if there is none yet

			bool success = false;
			string factoryProfilePath = mMIGSDirectory + "/factory_profile.json";
			string profilePath = mMIGSDirectory + "/profile.json";
			if(System.IO.File.Exists(factoryProfilePath)) {
				if(System.IO.File.Exists(profilePath) == false) {
					// This is the first time that the app has launched
					// So we need to copy the default 'factory_profile.json' to the MIGS directory
					this._copyFile(factoryProfilePath, profilePath);
				}
				mFactoryProfileJSON = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/factory_profile.json");
				success = true;
			}
			if(success == false) {
				MIGSUtils.errorLog("Initialization error: Couldn't create profile.json because 'factory_profile.json' couldn't be found");
			}
		}

		private void _copyFile(string sourcePath, string destPath) {
			System.IO.File.Copy(sourcePath, destPath, true);
		}

		// 300 seconds = 5 minutes, the time until the profile is flushed to the MIGS Server
		private void _restartProfileSyncTimer() {     
			// Clears the due flag and replaces any previous timer, so each call starts a new
			// five-minute window.
			mProfileSyncTimerHasElapsed = false;
			if(mProfileSyncTimer != null) {
				mProfileSyncTimer.Stop();
				mProfileSyncTimer.Dispose();
			}
			// 300 × 1000 = 300000 ms.
			mProfileSyncTimer = new System.Timers.Timer(kProfileSyncIntervalSeconds * kMillisecondsPerSecond);
			mProfileSyncTimer.Elapsed += new ElapsedEventHandler(_handleProfileSyncTimer);
			mProfileSyncTimer.Start();
		}

		/// <summary>
		/// Runs on a thread-pool thread and only sets the flag, leaving the network work to the
		/// next getProfile or updateProfile on the caller's thread.
		/// </summary>
		private void _handleProfileSyncTimer(System.Object source, ElapsedEventArgs e) {
			MIGSUtils.debugLog("Profile sync timer has fired (the next call to getProfile or updateProfile will trigger a flushProfile)");
			mProfileSyncTimer.Stop();
			mProfileSyncTimerHasElapsed = true;
		}

		/* Builds the leaderboard JSON from:
		 1. The user's friends list
		 2. The user's entry (from profile.json)
		 3. The sortOrder, fieldToSortOn, and numEntriesToReturn
		*/
		private string _getLeaderboard(List<Dictionary<string, object>> friendsArray, Dictionary<string, object> userEntry, string fieldToSortOn, SortOrder sortOrder, int numEntriesToReturn, int numEntriesAfterUser) {
			
			// Filters the friends, adds the user, sorts, ranks from 1, and cuts out a page of at
			// most numEntriesToReturn entries placed so the user appears with up to
			// numEntriesAfterUser entries below. Returns {"leaderboard":[...]} JSON, or null when
			// friendsArray is null. userEntry and the kept friend dictionaries are changed in
			// place.
			MIGSUtils.debugLog("_getLeaderboard");
			string finalResult = null;
			if(friendsArray != null){
				// Build a new array, leaving out entries that can't be compared
				List<Dictionary<string, object>> newArray = new List<Dictionary<string, object>>();
				
				for(int x = 0; x < friendsArray.Count; x++){
					Dictionary<string, object> entry = friendsArray[x];
					
					// Friends lacking the sort field or an fbId are dropped; the user's own entry
					// isn't filtered this way.
					if(entry.ContainsKey(fieldToSortOn) && entry.ContainsKey("fbId")) {
						newArray.Add(entry);
					}
				}
                
				// Add the user to the leaderboard
				newArray.Add(userEntry);

				// Keys are added with Dictionary.Add, so userEntry must not already hold
				// migsLeaderboardIsUser, or fbId when mFacebookId is set, or Add throws
				// ArgumentException.
				userEntry.Add("migsLeaderboardIsUser", 1);
				// Add the Facebook ID so the user's profile image can be drawn
				if(mFacebookId != null){
					userEntry.Add("fbId", mFacebookId);
				}
				
				// Sort
				LeaderboardEntryComparer comparer = new LeaderboardEntryComparer(fieldToSortOn, sortOrder);  
				newArray.Sort(comparer);
                
				// Assign ranks, starting at 1
				int userEntryPosition = 0;

				// Ranks follow the sorted order, so tied entries still get distinct ranks. Friends
				// get migsLeaderboardIsUser 0 only now, after sorting; during the sort their
				// missing marker already counted as 0.
				for(int x = 0; x < newArray.Count; x++) { 
					int rank = x + 1;

					Dictionary<string, object> entry = newArray[x];
					entry.Add("migsLeaderboardRank", rank);
					
					// Reference comparison finds the user's own dictionary, which was added to
					// newArray above.
					if(entry == userEntry) {
						userEntryPosition = rank;
					} else {
						// Assign 0's to non-users
						entry.Add("migsLeaderboardIsUser", 0);
					}
				}
                
				// endIndex is a count of entries to copy, not an index.
				int startIndex = 0;
				int endIndex = newArray.Count;
                
				// Set the range
				if(endIndex > numEntriesToReturn) {
					// Use the smaller amount
					endIndex = numEntriesToReturn;
                    
					// How far down the list to begin
					int desiredStartIndex = userEntryPosition + numEntriesAfterUser;
					// Example: 10 entries, numEntriesToReturn 3, user at rank 6,
					// numEntriesAfterUser 1. The desired start is 6 + 1 = 7 and the start index is
					// 7 - 3 = 4, so ranks 5 to 7 are returned. With the user at rank 10, the
					// desired start is clamped to 10, giving ranks 8 to 10.
					if(desiredStartIndex > newArray.Count) {
						desiredStartIndex = newArray.Count;
					}
                    
					// Move up the desired start index by the number of returned entries				
					startIndex = desiredStartIndex - numEntriesToReturn;
					// Clamping covers users near the top: rank 1 with 1 after and 3 to return
					// gives 2 - 3 = -1, so ranks 1 to 3 are returned.
					if(startIndex < 0) {
						startIndex = 0;
					}
				}

				// Create the page of entries to return
				List<Dictionary<string, object>> pageArray = new List<Dictionary<string, object>>();

				// The start comes from a desired start no greater than the entry count, so start
				// plus count never runs past the end of newArray.
				int curPos = startIndex;
				for(int x = 0; x < endIndex; x++) {
					pageArray.Add(newArray[curPos]);
					curPos++;
				}

				finalResult = MIGSMiniJsonExtensions.toMIGSJson(new Dictionary<string, object> { {"leaderboard", pageArray} });
            
			} else {
				MIGSUtils.errorLog("_getLeaderboard error: friendsArray is nil");
			}
			return finalResult;
		}

		// Merges the top-level fields of newDataStr into jsonString
		private string _updateJSONWithJSON(string jsonString, string newDataStr) {
			// A null jsonString returns newDataStr unchanged; an unparseable jsonString returns
			// null.
			string mergedJSON = null;
			
			if(jsonString != null) {
				Dictionary<string, object> jsonDictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString);
				if(jsonDictionary != null) {
					Dictionary<string, object> newDictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(newDataStr);

					// Update (or add) top-level objects
					foreach(KeyValuePair<string, object> entry in newDictionary) {
						if(jsonDictionary.ContainsKey(entry.Key)) {
							jsonDictionary[entry.Key] = entry.Value;
						} else {
							jsonDictionary.Add(entry.Key, entry.Value);
						}
					}
					mergedJSON = MIGSMiniJsonExtensions.toMIGSJson(jsonDictionary);
				}
			} else {
				mergedJSON = newDataStr;
			}
			return mergedJSON;
		}
		
		// Returns a JSON string with only the requested fields (or all fields if none are given)
		private string _getFieldsFromJSONString(string jsonString, string[] fieldNames) {
			string partialJSON = null;

			Dictionary<string, object> objectDictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString);
			Dictionary<string, object> resultDictionary = objectDictionary;

			if(fieldNames != null && fieldNames.Length > 0 && objectDictionary != null) {
				resultDictionary = new Dictionary<string, object>();
				foreach(string key in fieldNames) {
					if(objectDictionary.ContainsKey(key)){
						object entry = objectDictionary[key];
						// Missing and null fields are left out: {"coins":5,"name":null} with
						// ["coins","name","xp"] gives {"coins":5}.
						if(entry != null){
							resultDictionary.Add(key, entry);
						}
					}
				}
			}

			partialJSON = MIGSMiniJsonExtensions.toMIGSJson(resultDictionary);
			return partialJSON;
		}

		// Returns the MD5 hash of the device's ID
		private string _getDeviceId() {
			// The hash input is the UDID plus "_migs"; for example, UDID "abc" hashes "abc_migs".
			// Returns null when the UDID is null.
			string result = null;
			string uid = EnvironmentManager.UDID;

			if(uid != null) {
				MIGSUtils.debugLog("_getDeviceId: uid='" + uid + "'");
                
				// Only these exact sentinel values are replaced; any other UDID is used as given.
				if(uid.Equals(kBadIDFV) || uid.Equals(kBadSerialNumber) || uid.Equals(kBadMACAddress)) {
					MIGSUtils.debugLog("_getDeviceId: bad uid...use another one instead");
					// Generate a temporary (non-device specific) ID
					uid = MIGSUtils.getUUID();
				}
                
				if(uid != null) {
					uid += "_migs";
					result = MIGSUtils.getMD5String(uid);
				}
			} else {
				MIGSUtils.errorLog("_getDeviceId error: couldn't get uid");
			}

			return result;
		}

		private void _sendVerifyPurchaseRequest(MIGSServerConnection connection) {
			string dmoid = mRensaVelId;
			// Verification goes ahead without an account, posting "no_dmoid" as the ID.
			if(dmoid == null) {
				MIGSUtils.debugLog("_sendVerifyPurchaseRequest: no Cytera Mobile ID (using a guest ID instead)");
				dmoid = "no_dmoid";
			}
			
			Dictionary<string, object> connectionData = connection.getAttachedData();
			if(connectionData != null) {
				string appStoreIdName = MIGSUtils.getStringFromDictionary(connectionData, "appStoreIdName");
				string receiptData = MIGSUtils.getStringFromDictionary(connectionData, "receiptData");
				bool useSandbox = MIGSUtils.getBoolFromDictionary(connectionData, "sandbox");
				string facebookAppId = MIGSUtils.getStringFromDictionary(connectionData, "facebookAppId");
				string facebookPaymentId = MIGSUtils.getStringFromDictionary(connectionData, "facebookPaymentId");
				
				// Default endpoint for names other than the three app store constants.
				string verifyUrl = mServerUrl + "verify-purchase";
				// Amazon, Google and Facebook use their own endpoints
				if(appStoreIdName.Equals(kAppStoreTypeAmazon)) {
					verifyUrl = mServerUrl + "verify-purchase/amazon";
				} else if(appStoreIdName.Equals(kAppStoreTypeGoogle)) {
					verifyUrl = mServerUrl + "verify-purchase/google";
				} else if(appStoreIdName.Equals(kAppStoreTypeFacebook)) {
					verifyUrl = mServerUrl + "verify-purchase/facebook";
				}

				Dictionary<string, object> post_vars = new Dictionary<string, object>();
				post_vars.Add("ELVOFENId", dmoid);
				post_vars.Add("receiptData", receiptData);
				post_vars.Add("sandbox", useSandbox);
				post_vars.Add("facebookAppId", facebookAppId);
				post_vars.Add("facebookPaymentId", facebookPaymentId);
				
				connection.onCompleted += _parseVerifyPurchaseResponse;
				connection.setUrl(verifyUrl);
				connection.setParameters(post_vars);
				connection.start();
			} else {
				MIGSUtils.errorLog("_sendVerifyPurchaseRequest error: No attached data");
			}
		}

		private void _sendFindOrCreateELVOFENIdRequest(MIGSServerConnection connection) {
			MIGSUtils.debugLog("_sendFindOrCreateELVOFENIdRequest");
			Dictionary<string, object> post_vars = new Dictionary<string, object>();
			// mDeviceId may be the hashed UDID, a caller-supplied ID, or the hash made by
			// fabricateELVOFENId.
			post_vars.Add("deviceId", mDeviceId);
			
			string endPoint = mServerUrl + "user/find-or-create-dmoid";
			
			connection.onCompleted += _parseFindOrCreateELVOFENIdResponse;
			connection.setUrl(endPoint);
			connection.setParameters(post_vars);
			connection.start();
		}

		/// <summary>
		/// Posts the ELVOFENId to user/get-profile with the ETag stored under "user/get-profile",
		/// if any; sends nothing when the ID is null.
		/// </summary>
		private void _sendGetProfileRequest(MIGSServerConnection connection) {
			MIGSUtils.debugLog("_sendGetProfileRequest");
			
			if(mRensaVelId != null) {
				string endPoint = mServerUrl + "user/get-profile";
				
				// Check if we have an ETag saved from last request
				string trafficReducerCode = MIGSUtils.getStringFromDictionary(mTrafficReducerCodes, "user/get-profile");
				
				Dictionary<string, object> post_vars = new Dictionary<string, object>();
				post_vars.Add("ELVOFENId", mRensaVelId);

				connection.onCompleted += _parseGetProfileResponse;
				connection.setUrl(endPoint);
				connection.setTrafficReducerCode(trafficReducerCode);
				connection.setParameters(post_vars);
				connection.start();
			} else {
				MIGSUtils.errorLog("_sendGetProfileRequest error: No Cytera Mobile ID");
			}
		}

		// Gets the profile for the user with the specified External ID
		private void _sendGetProfileWithExternalIdRequest(MIGSServerConnection connection) {
			// Only the type and ID are posted; the auth token in extraData stays in the attached
			// data for _parseGetProfileWithExternalIdResponse.
			string externalIdType = null;
			string externalId = null;
			Dictionary<string, object> connectionData = connection.getAttachedData();
			if(connectionData != null) {
				externalIdType = MIGSUtils.getStringFromDictionary(connectionData, "externalIdType");
				externalId = MIGSUtils.getStringFromDictionary(connectionData, "externalId");
				
				string endPoint = mServerUrl + "user/get-profile-with-external-id";
				
				Dictionary<string, object> post_vars = new Dictionary<string, object>();
				post_vars.Add("external_id_type", externalIdType);
				post_vars.Add("external_id", externalId);
				
				connection.onCompleted += _parseGetProfileWithExternalIdResponse;
				connection.setUrl(endPoint);
				connection.setParameters(post_vars);
				connection.start();
			} else {
				MIGSUtils.errorLog("_sendGetProfileWithExternalIdRequest error: no attached data");
			}
		}

		/// <summary>
		/// Posts the whole of profile.json as a gameFields object with the ELVOFENId. It sends
		/// nothing when the file is missing or unparseable, and logs when there is no ID.
		/// </summary>
		private void _sendUpdateProfileRequest(MIGSServerConnection connection) {
			string jsonString = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/profile.json");
			if(jsonString != null) {
				if(mRensaVelId != null) {
					string endPoint = mServerUrl + "user/update-profile";
					Dictionary<string, object> game_fields_dictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString);
					if(game_fields_dictionary != null) {
						Dictionary<string, object> post_vars = new Dictionary<string, object>();
						post_vars.Add("ELVOFENId", mRensaVelId);
						post_vars.Add("gameFields", game_fields_dictionary);
						
						connection.onCompleted += _parseUpdateProfileResponse;
						connection.setUrl(endPoint);
						connection.setParameters(post_vars);
						connection.start();
					}
				} else {
					MIGSUtils.errorLog("_sendUpdateProfileRequest error: No Cytera Mobile ID");
				}
			}
		}

		// The ETag is stored per leaderboardFieldsToReturn/leaderboardFieldToSortOn hash
		private void _sendGetFriendsRequest(MIGSServerConnection connection) {
			// Rebuilds the ETag key from the same hash as the friends cache filename, so each
			// fields/sort pair has its own key. Any sort order other than Descending is posted as
			// "asc".
			if(mRensaVelId != null) {
				Dictionary<string, object> connectionData = connection.getAttachedData();
				string fieldNamesStr = MIGSUtils.getStringFromDictionary(connectionData, "leaderboardFieldsToReturn");
				string fieldToSortOn = MIGSUtils.getStringFromDictionary(connectionData, "leaderboardFieldToSortOn");
				
				SortOrder sortOrder = _getSortOrderFromDictionary(connectionData, "leaderboardSortOrder");
				
				string endPoint = mServerUrl + "user/get-friends";
				
				// Based on the leaderboardFieldsToReturn, leaderboardFieldToSortOn hash
				string hashStr = _getFriendsParametersHash(fieldNamesStr, fieldToSortOn);
				string key = "user/get-friends_" + hashStr;
				string trafficReducerCode = MIGSUtils.getStringFromDictionary(mTrafficReducerCodes, key);
				
				string sortOrderStr = "asc";
				if(sortOrder == SortOrder.Descending) {
					sortOrderStr = "desc";
				}
				
				Dictionary<string, object> post_vars = new Dictionary<string, object>();
				post_vars.Add("ELVOFENId", mRensaVelId);
				post_vars.Add("friendFields", fieldNamesStr);
				post_vars.Add("sortBy", fieldToSortOn);
				post_vars.Add("sortDirection", sortOrderStr);
				
				connection.onCompleted += _parseGetFriendsResponse;
				connection.setUrl(endPoint);
				connection.setTrafficReducerCode(trafficReducerCode);
				connection.setParameters(post_vars);
				connection.start();
			} else {
				MIGSUtils.errorLog("_sendGetFriendsRequest error: No Cytera Mobile ID");
			}
		}

		// It will return all store items valid for the current user
		private void _sendGetStoreRequest(MIGSServerConnection connection) {
			// The store can be fetched before an account exists; "no_dmoid" is posted in place of
			// the ID.
			string dmoid = mRensaVelId;
			if(dmoid == null) {
				MIGSUtils.debugLog("_sendGetStoreRequest: No Cytera Mobile ID (using guest ID instead)");
				dmoid = "no_dmoid";
			}
			
			string endPoint = mServerUrl + "store";

			// Check if we have an ETag saved from last request
			string trafficReducerCode = MIGSUtils.getStringFromDictionary(mTrafficReducerCodes, "store");
			
			Dictionary<string, object> post_vars = new Dictionary<string, object>();
			post_vars.Add("ELVOFENId", dmoid);
			post_vars.Add("lang", mLanguageCode);
			// applyIncentives is always posted as true.
			post_vars.Add("applyIncentives", true);

			connection.onCompleted += _parseGetStoreResponse;
			connection.setUrl(endPoint);
			connection.setTrafficReducerCode(trafficReducerCode);
			connection.setParameters(post_vars);
			connection.start();
		}

		/// <summary>
		/// News needs no account; only the language and the last news ETag are sent.
		/// </summary>
		private void _sendGetNewsRequest(MIGSServerConnection connection) {
			string endPoint = mServerUrl + "game/get-news";

			// Check if we have an ETag saved from last request
			string trafficReducerCode = MIGSUtils.getStringFromDictionary(mTrafficReducerCodes, "game/get-news");

			Dictionary<string, object> post_vars = new Dictionary<string, object>();
			post_vars.Add("lang", mLanguageCode);
			connection.onCompleted += _parseGetNewsResponse;
			connection.setUrl(endPoint);
			connection.setTrafficReducerCode(trafficReducerCode);
			connection.setParameters(post_vars);
			connection.start();
		}
 
		/// <summary>
		/// Needs an ELVOFENId; sends it with the language and the last gifts ETag.
		/// </summary>
		private void _sendGetGiftsRequest(MIGSServerConnection connection) {
			if(mRensaVelId != null) {
				string endPoint = mServerUrl + "gift/get-gifts";

				// Check if we have an ETag saved from last request
				string trafficReducerCode = MIGSUtils.getStringFromDictionary(mTrafficReducerCodes, "gift/get-gifts");
				
				Dictionary<string, object> post_vars = new Dictionary<string, object>();
				post_vars.Add("lang", mLanguageCode);
				post_vars.Add("ELVOFENId", mRensaVelId);
				connection.onCompleted += _parseGetGiftsResponse;
				connection.setUrl(endPoint);
				connection.setTrafficReducerCode(trafficReducerCode);
				connection.setParameters(post_vars);
				connection.start();
			} else {
				MIGSUtils.errorLog("_sendGetGiftsRequest error: No Cytera Mobile ID");
			}
		}
 
		private void _sendConsumeGiftRequest(MIGSServerConnection connection) {
			if(mRensaVelId != null) {
				Dictionary<string, object> connectionData = connection.getAttachedData();
				if(connectionData != null) {
					int giftId = MIGSUtils.getIntFromDictionary(connectionData, "giftId");
					
					Dictionary<string, object> post_vars = new Dictionary<string, object>();
					post_vars.Add("giftId", giftId);
					post_vars.Add("ELVOFENId", mRensaVelId);

					string endPoint = mServerUrl + "gift/consume-gift";

					connection.onCompleted += _parseConsumeGiftResponse;
					connection.setUrl(endPoint);
					connection.setParameters(post_vars);
					connection.start();
				}
			} else {
				MIGSUtils.errorLog("_sendConsumeGiftRequest error: No Cytera Mobile ID");
			}
		}
 
		/// <summary>
		/// Posts the auth token from the attached data as fbAuth. Reached from
		/// _parseAssignExternalIdResponse; its response is only logged.
		/// </summary>
		private void _sendUpdateFriendsRequest(MIGSServerConnection connection) {
			if(mRensaVelId != null) {
				Dictionary<string, object> connectionData = connection.getAttachedData();
				if(connectionData != null) {
					string authToken = MIGSUtils.getStringFromDictionary(connectionData, "fbAuth");
					Dictionary<string, object> post_vars = new Dictionary<string, object>();
					post_vars.Add("ELVOFENId", mRensaVelId);
					post_vars.Add("fbAuth", authToken);
					
					string endPoint = mServerUrl + "user/update-friends";
					
					connection.onCompleted += _parseUpdateFriendsResponse;
					connection.setUrl(endPoint);
					connection.setParameters(post_vars);
					connection.start();
				}
			} else {
				MIGSUtils.errorLog("_sendUpdateFriendsRequest error: No Cytera Mobile ID");
			}
		}
 
		/// <summary>
		/// externalIdType and externalId come from the attached data built in _setFacebookId, which
		/// also holds the token that the response handler forwards.
		/// </summary>
		private void _sendAssignExternalIdRequest(MIGSServerConnection connection) {
			if(mRensaVelId != null) {
				Dictionary<string, object> connectionData = connection.getAttachedData();
				string externalIdType = MIGSUtils.getStringFromDictionary(connectionData, "externalIdType");
				string externalId = MIGSUtils.getStringFromDictionary(connectionData, "externalId");
				
				Dictionary<string, object> post_vars = new Dictionary<string, object>();
				post_vars.Add("ELVOFENId", mRensaVelId);
				post_vars.Add("external_id_type", externalIdType);
				post_vars.Add("external_id", externalId);
				
				string endPoint = mServerUrl + "user/assign-external-id";
				
				connection.onCompleted += _parseAssignExternalIdResponse;
				connection.setUrl(endPoint);
				connection.setParameters(post_vars);
				connection.start();
			} else {
				MIGSUtils.errorLog("_sendAssignExternalIdRequest error: No Cytera Mobile ID");
			}
		}

		private void _sendGetRewardRequest(MIGSServerConnection connection) {
			if(mRensaVelId != null) {
				Dictionary<string, object> post_vars = new Dictionary<string, object>();
				post_vars.Add("ELVOFENId", mRensaVelId);
				string endPoint = mServerUrl + "offer-reward/get-reward";
				
				connection.onCompleted += _parseGetRewardResponse;
				connection.setUrl(endPoint);
				connection.setParameters(post_vars);
				connection.start();
			} else {
				MIGSUtils.errorLog("_sendGetRewardRequest error: No Cytera Mobile ID");
			}
		}
 
		private void _sendConsumeRewardRequest(MIGSServerConnection connection) {
			if(mRensaVelId != null) {
				Dictionary<string, object> connectionData = connection.getAttachedData();
				int amount = MIGSUtils.getIntFromDictionary(connectionData, "amount");
				Dictionary<string, object> post_vars = new Dictionary<string, object>();
				post_vars.Add("ELVOFENId", mRensaVelId);
				post_vars.Add("currency", amount);

				string endPoint = mServerUrl + "offer-reward/consume-reward";
				
				connection.onCompleted += _parseConsumeRewardResponse;
				connection.setUrl(endPoint);
				connection.setParameters(post_vars);
				connection.start();
			} else {
				MIGSUtils.errorLog("_sendConsumeRewardRequest error: No Cytera Mobile ID");
			}
		}

		/// <summary>
		/// The time endpoint takes a fixed time=request parameter.
		/// </summary>
		private void _sendGetServerTimeRequest(MIGSServerConnection connection) {
			string endPoint = mServerUrl + "time";
			
			Dictionary<string, object> post_vars = new Dictionary<string, object>();
			post_vars.Add("time", "request");
			connection.onCompleted += _parseGetServerTimeResponse;
			connection.setUrl(endPoint);
			connection.setParameters(post_vars);
			connection.start();
		}
 
		/// <summary>
		/// Posts no parameters; the support address comes back in the response.
		/// </summary>
		private void _sendGetMiscConfigurationRequest(MIGSServerConnection connection) {
			string endPoint = mServerUrl + "game/get-misc-configuration";
			Dictionary<string, object> post_vars = new Dictionary<string, object>();
			connection.onCompleted += _parseGetMiscConfigurationResponse;
			connection.setUrl(endPoint);
			connection.setParameters(post_vars);
			connection.start();
		}
 
		/// <summary>
		/// price is posted under the name total, along with the UTC timestamp built by
		/// recordAppStorePurchase.
		/// </summary>
		private void _sendRecordPurchaseRequest(MIGSServerConnection connection) {
			if(mRensaVelId != null) {
				Dictionary<string, object> connectionData = connection.getAttachedData();
				string internalId = MIGSUtils.getStringFromDictionary(connectionData, "internalId");
				string timestamp = MIGSUtils.getStringFromDictionary(connectionData, "timestamp");
				string price = MIGSUtils.getStringFromDictionary(connectionData, "price");
				string transactionId = MIGSUtils.getStringFromDictionary(connectionData, "transactionId");
				
				Dictionary<string, object> post_vars = new Dictionary<string, object>();
				post_vars.Add("ELVOFENId", mRensaVelId);
				post_vars.Add("internalId", internalId);
				post_vars.Add("timestamp", timestamp);
				post_vars.Add("total", price);
				post_vars.Add("transactionId", transactionId);
				
				string endPoint = mServerUrl + "user/record-purchase";
				connection.onCompleted += _parseRecordPurchaseResponse;
				connection.setUrl(endPoint);
				connection.setParameters(post_vars);
				connection.start();
			} else {
				MIGSUtils.errorLog("_sendRecordPurchaseRequest error: No Cytera Mobile ID");
			}
		}
 
		private void _sendGetNewFacebookPurchases(MIGSServerConnection connection) {
			if(mRensaVelId != null) {
				Dictionary<string, object> post_vars = new Dictionary<string, object>();
				post_vars.Add("ELVOFENId", mRensaVelId);
				
				string endPoint = mServerUrl + "user/get-new-facebook-purchases";
				
				connection.onCompleted += _parseGetNewFacebookPurchasesResponse;
				connection.setUrl(endPoint);
				connection.setParameters(post_vars);
				connection.start();
			} else {
				MIGSUtils.errorLog("_sendGetNewFacebookPurchases error: No Cytera Mobile ID");
			}
		}
 
		/// <summary>
		/// Needs an ELVOFENId; posts it with the transaction ID read from the attached data.
		/// </summary>
		private void _sendAcknowledgePurchaseRequest(MIGSServerConnection connection) {
			if(mRensaVelId != null) {
				string endPoint = mServerUrl + "user/acknowledge-purchase";
				
				Dictionary<string, object> connectionData = connection.getAttachedData();
				string transactionId = MIGSUtils.getStringFromDictionary(connectionData, "transactionId");
				
				Dictionary<string, object> post_vars = new Dictionary<string, object>();
				post_vars.Add("ELVOFENId", mRensaVelId);
				post_vars.Add("tranactionId", transactionId);

				connection.onCompleted += _parseAcknowledgePurchaseResponse;
				connection.setUrl(endPoint);
				connection.setParameters(post_vars);
				connection.start();
			} else {
				MIGSUtils.errorLog("_sendAcknowledgePurchaseRequest error: No Cytera Mobile ID");
			}
		}

		// The server must return 200 or 204 for success; anything else is failure
		private void _parseVerifyPurchaseResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			// Reports to onVerifyAppStoreReceipt in every case. On a 200 or 204 it first calls
			// recordAppStorePurchase with the item, transaction and price carried in the attached
			// data. A 412 reports kErrorCodeAppStorePurchaseFailed and any other code
			// kErrorCodeConnectionError; querySuccess isn't consulted here.
			MIGSUtils.debugLog("_parseVerifyPurchaseResponse");
			
			int errorCode = kErrorCodeNoError;
			Dictionary<string, object> connectionData = connection.getAttachedData();
			string internalId = MIGSUtils.getStringFromDictionary(connectionData, "internalId");
			string transactionId = MIGSUtils.getStringFromDictionary(connectionData, "transactionId");
			string price = MIGSUtils.getStringFromDictionary(connectionData, "price");
			MIGSUtils.debugLog("_parseVerifyPurchaseResponse Transaction ID=" + transactionId);
			
			if(responseJSONObject == null) {
				MIGSUtils.errorLog("_parseVerifyPurchaseResponse error: didn't get MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			if(errorCode == kErrorCodeNoError) {
				int responseCode = _getResponseCode(responseJSONObject);
				if(responseCode == kResponseCodeOK || responseCode == kResponseCodeSuccess) {
					this.recordAppStorePurchase(internalId, transactionId, price);
				} else if(responseCode == kResponseCodePreconditionFailed) {
					MIGSUtils.errorLog("_parseVerifyPurchaseResponse error: store receipt is not valid");
					errorCode = kErrorCodeAppStorePurchaseFailed;
				} else {
					MIGSUtils.errorLog("_parseVerifyPurchaseResponse error: bad response code");
					errorCode = kErrorCodeConnectionError;
				}
			}
			
			// Pass back the result to the delegate
			mDelegate.onVerifyAppStoreReceipt(internalId, errorCode);
		}

		/// <summary>
		/// Builds a support email once the server supplies supportEmailAddress. Any failure is only
		/// logged, and no delegate is called either way.
		/// </summary>
		private void _parseGetMiscConfigurationResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetMiscConfigurationResponse");
			
			int errorCode = kErrorCodeNoError;
			string emailAddress = null;
			
			Dictionary<string, object> connectionData = connection.getAttachedData();
			string emailSubject = MIGSUtils.getStringFromDictionary(connectionData, "subject");
			string userText = MIGSUtils.getStringFromDictionary(connectionData, "bodyText");
			
			if(responseJSONObject == null) {
				MIGSUtils.errorLog("_parseGetMiscConfigurationResponse error: didn't get MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			
			if(errorCode == kErrorCodeNoError && !this._requestSucceeded(responseJSONObject)) {
				MIGSUtils.errorLog("_parseGetMiscConfigurationResponse error: didn't get a positive response");
				errorCode = kErrorCodeInternalError;
			}
			
			if(errorCode == kErrorCodeNoError) {
				emailAddress = MIGSUtils.getStringFromDictionary(responseJSONObject, "supportEmailAddress");
				if(emailAddress == null) {
					MIGSUtils.errorLog("_parseGetMiscConfigurationResponse error: couldn't get 'supportEmailAddress'");
					errorCode = kErrorCodeInternalError;
				}
			}
			
			// Open the mail program with a prepared support email
			if(errorCode == kErrorCodeNoError) {
				string lineFeedDelimiter = "\n";
				lineFeedDelimiter = "<br/>";
				
				// Body layout: the caller's text if any, a prompt, a separator line, then the
				// ELVOFENId, game version, device model and OS, each ended by the delimiter.
				string fullBody = string.Empty;
				if(userText != null && userText.Length > 0) {
					fullBody = userText + lineFeedDelimiter;
				}
				
				fullBody = fullBody + "Please describe the issue you were experiencing below:" + lineFeedDelimiter + lineFeedDelimiter;
				fullBody = fullBody + lineFeedDelimiter + "-----Do Not Delete Below This Line-----" + lineFeedDelimiter;
				
				if(mRensaVelId != null) {
					fullBody = fullBody + mRensaVelId + lineFeedDelimiter;
				}
				
				fullBody = fullBody + "Game Version: " + mAppVersion + lineFeedDelimiter;
				fullBody = fullBody + "Device: " + SystemInfo.deviceModel + lineFeedDelimiter;
				fullBody = fullBody + "OS: " + SystemInfo.operatingSystem;
				
				// Subject and body are percent-escaped with Uri.EscapeDataString, and a null
				// subject becomes empty.
				string mailURL = "mailto:" + emailAddress + "?subject=" + Uri.EscapeDataString(emailSubject ?? string.Empty) + "&body=" + Uri.EscapeDataString(fullBody);

				try {
					Application.OpenURL(mailURL);
				}
				catch(Exception ex) {
					MIGSUtils.errorLog("Mail error :: " + ex.Message);
				}
			}
		}
 
		// Handles the result of the find-or-create-dmoid request made during initialization
		private void _parseFindOrCreateELVOFENIdResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			// Also reached from flushProfile and fabricateELVOFENId. It stores account._id as the
			// ELVOFENId in data.json, so the delegate hears of it through onSetRensaVelId. It then
			// picks between the local profile and the server's game_<gameId> object, writes the
			// winner to profile.json, and lets the delegate merge factory fields. Failures are
			// only logged.
			MIGSUtils.debugLog("_parseFindOrCreateELVOFENIdResponse");
		
			int errorCode = kErrorCodeNoError;
			Dictionary<string, object> accountObject = null;
			string accountId = null;
			string jsonString = null;
			
			if(responseJSONObject == null) {
				MIGSUtils.errorLog("_parseFindOrCreateELVOFENIdResponse error: didn't get MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			if(errorCode == kErrorCodeNoError){
				if(this._requestSucceeded(responseJSONObject) != true) {
					MIGSUtils.errorLog("_parseFindOrCreateELVOFENIdResponse error: didn't get a positive response");
					errorCode = kErrorCodeInternalError;
				}
			}
			
			if(errorCode == kErrorCodeNoError) {
				accountObject = MIGSUtils.getDictionaryFromDictionary(responseJSONObject, "account");
				if(accountObject == null) {
					MIGSUtils.errorLog("_parseFindOrCreateELVOFENIdResponse error: no \"account\" object");
					errorCode = kErrorCodeInternalError;
				}
			}
			if(errorCode == kErrorCodeNoError) {
				try {
					accountId = MIGSUtils.getStringFromDictionary(accountObject, "_id");
					if(accountId == null) {
						MIGSUtils.errorLog("_parseFindOrCreateELVOFENIdResponse error: no \"_id\" object");
						errorCode = kErrorCodeInternalError;
					}
				}
				catch(Exception) {
					MIGSUtils.errorLog("_parseFindOrCreateELVOFENIdResponse error: couldn't parse the \"_id\" object");
					errorCode = kErrorCodeInternalError;
				}
			}
			if(errorCode == kErrorCodeNoError) {
				// Persisted, because this ID came from the server.
				bool writeToLocalCache = true;
				this._setRensaVelId(accountId, writeToLocalCache);

				jsonString = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/profile.json");
				
				if(jsonString == null) {
					MIGSUtils.errorLog("_parseFindOrCreateELVOFENIdResponse error: couldn't load profile.json");
					errorCode = kErrorCodeInternalError;
				}
			}
			
			if(errorCode == kErrorCodeNoError) {
				// Select between the local and the server's game profile and save it to profile.json
				string gameJSON = "{}";
				// A missing game object becomes {}, so an account without game data still goes
				// through _selectProfile, where the lastResetDate rules or the delegate decide.
				Dictionary<string, object> gameObject = this._getGameObjectFromJSON(responseJSONObject);
				if(gameObject != null) {
					gameJSON = MIGSMiniJsonExtensions.toMIGSJson(gameObject);
				}
				
				string mergedProfile = this._selectProfile(jsonString, gameJSON);
				if(!MIGSFileIO.WriteStringToFile(mMIGSDirectory + "/profile.json", mergedProfile)) {
					MIGSUtils.errorLog("_parseFindOrCreateELVOFENIdResponse error: couldn't write profile.json");
					errorCode = kErrorCodeInternalError;
				} else {
					this._loadAndMergeFactoryProfileFieldsIntoProfile();
				}
			}
		}
 
		/// <summary>
		/// Forwards the auth token from the attached data to update-friends whatever the response;
		/// responseJSONObject isn't inspected.
		/// </summary>
		private void _parseAssignExternalIdResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			Dictionary<string, object> dictionary = connection.getAttachedData();
			if(dictionary != null) {
				string authToken = MIGSUtils.getStringFromDictionary(dictionary, "extraData");
				
				MIGSServerConnection newConnection = this._createMIGSServerConnection();
				Dictionary<string, object> newDictionary = new Dictionary<string, object>();
				newDictionary.Add("fbAuth", authToken);
				newConnection.setAttachedData(newDictionary);
				
				this._sendUpdateFriendsRequest(newConnection);
			}
		}

		// The MIGS game server was polled, and we got a result
		private void _parseGetProfileResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			// If the server's game object deep-equals the local profile, nothing changes; if they
			// differ, _selectProfile picks one; with no server game data, the local profile wins.
			// The result is written to profile.json, factory fields are merged in, and
			// update-profile is sent whenever the written profile differs from the server copy.
			MIGSUtils.debugLog("_parseGetProfileResponse");
			
			int errorCode = kErrorCodeNoError;
			string localProfileStr = null;
			Dictionary<string, object> localProfileDictionary = null;
			Dictionary<string, object> accountObject = null;
			Dictionary<string, object> gameObject = null;

			string gameKey = "game_" + mGameId;

			string finalProfileString = null;
			// Compare returns true when the two objects are deep-equal, as used below.
			CompareObjects compareObjects = new CompareObjects();
			
			if(responseJSONObject == null) {
				MIGSUtils.errorLog("_parseGetProfileResponse error: no responseJSONObject");
				errorCode = kErrorCodeConnectionError;
			}
			if(errorCode == kErrorCodeNoError) {
				if(this._requestSucceeded(responseJSONObject) != true) {
					MIGSUtils.errorLog("_parseGetProfileResponse error: request failed");
					errorCode = kErrorCodeInternalError;
				}
			}
			
			if(errorCode == kErrorCodeNoError) {
				accountObject = MIGSUtils.getDictionaryFromDictionary(responseJSONObject, "account");
				if(accountObject == null) {
					MIGSUtils.errorLog("_parseGetProfileResponse error: couldn't find 'account' object");
					errorCode = kErrorCodeInternalError;
				}
			}
			if(errorCode == kErrorCodeNoError) {
				localProfileStr = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/profile.json");
				
				if(localProfileStr != null) {
					localProfileDictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(localProfileStr);
					if(localProfileDictionary == null) {
						MIGSUtils.errorLog("_parseGetProfileResponse error: couldn't parse local profile");
						errorCode = kErrorCodeInvalidJSON;
					}
				} else {
					MIGSUtils.errorLog("_parseGetProfileResponse error: couldn't load profile.json");
					errorCode = kErrorCodeNoCachedData;
				}
			}
			if(errorCode == kErrorCodeNoError) {
				try {
					// The cast throws for a missing key or a non-dictionary value, and both leave
					// gameObject null.
					gameObject = (Dictionary<string, object>)accountObject[gameKey];
				}
				catch(Exception) {
				}
				
				if(gameObject != null) {			
					if(compareObjects.Compare(localProfileDictionary, gameObject)) {			
						MIGSUtils.debugLog("The local profile and the server profile are synchronized");
						finalProfileString = localProfileStr;
					} else {
						MIGSUtils.debugLog("The local profile and the server profile have diverged");
						string serverJSON = MIGSMiniJsonExtensions.toMIGSJson(gameObject);
						finalProfileString = this._selectProfile(localProfileStr, serverJSON);
					}
				} else {
					MIGSUtils.debugLog("No game-specific server data, so use local data");
					finalProfileString = localProfileStr;
				}
				
				// Update the server and the local profile if necessary
				if(finalProfileString != null) {
					// Re-parsing confirms the chosen string is valid JSON before anything is
					// written.
					Dictionary<string, object> updatedProfileDictionary = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(finalProfileString);
					if(updatedProfileDictionary != null) {
						// Write the (updated) Full profile to the profile.json
						if(!MIGSFileIO.WriteStringToFile(mMIGSDirectory + "/profile.json", finalProfileString)) {
							MIGSUtils.errorLog("_parseGetProfileResponse error: couldn't write profile.json");
						} else {
							this._loadAndMergeFactoryProfileFieldsIntoProfile();
						}
						
						// update-profile sends profile.json, so it goes after the write
						if(!compareObjects.Compare(updatedProfileDictionary, gameObject)) {
							MIGSServerConnection newConnection = this._createMIGSServerConnection();
							this._sendUpdateProfileRequest(newConnection);
						} else {
							MIGSUtils.debugLog("Using server data, so we don't need to call update-profile");
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles the answer to setFacebookId. A 200 means the external ID already has an account:
		/// if it is the current account the profiles are reconciled, otherwise the client switches
		/// to that account and takes its server profile. A 404 means no account has it: the current
		/// account claims it, or, when another Facebook ID was already set, a new random account is
		/// fabricated. onSetFacebookId is called in every case.
		/// </summary>
		private void _parseGetProfileWithExternalIdResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetProfileWithExternalIdResponse");
			
			int errorCode = kErrorCodeNoError;
			string jsonString = null;
			bool backoff = false;
			
			Dictionary<string, object> connectionData = connection.getAttachedData();
			string externalId = MIGSUtils.getStringFromDictionary(connectionData, "externalId");
			string authToken = MIGSUtils.getStringFromDictionary(connectionData, "extraData");
			
			if(responseJSONObject == null) {
				MIGSUtils.errorLog("_parseGetProfileWithExternalIdResponse error: didn't get MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			
			// Stays 0 when the response is missing, which falls to the final else and reports
			// kErrorCodeConnectionError.
			int responseCode = 0;
			if(errorCode == kErrorCodeNoError) {
				responseCode = _getResponseCode(responseJSONObject);
			}
			
			if(responseCode == kResponseCodeOK) {
				// A user profile exists for that Facebook ID
				string gameJSON = "{}";
				Dictionary<string, object> gameObject = this._getGameObjectFromJSON(responseJSONObject);
				if(gameObject != null) {
					gameJSON = MIGSMiniJsonExtensions.toMIGSJson(gameObject);
				}
				
				string mergedProfile = null;
				
				Dictionary<string, object> accountObject = MIGSUtils.getDictionaryFromDictionary(responseJSONObject, "account");
				if(accountObject != null) {
					string accountId = MIGSUtils.getStringFromDictionary(accountObject, "_id");
					if(accountId != null) {				
						// string.CompareTo(null) is positive, so a null mRensaVelId takes the
						// switch-account branch.
						if(accountId.CompareTo(mRensaVelId) == 0) {
							// Stick with the Cytera Mobile Id we currently have
							jsonString = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/profile.json");
							if(jsonString != null) {
								mergedProfile = this._selectProfile(jsonString, gameJSON);
							} else {
								MIGSUtils.errorLog("_parseGetProfileWithExternalIdResponse error: couldn't read from local cache");
							}
						} else {
							// Use the Cytera Mobile Id for the Facebook Account
							mergedProfile = gameJSON;
							
							// Saves Cytera Mobile Id to DataStorage dictionary
							bool writeToLocalCache= true;
							// The new ID is persisted to data.json before profile.json is
							// overwritten with that account's server profile.
							this._setRensaVelId(accountId, writeToLocalCache); 
						}
						
						// Both branches write the chosen profile here, then merge factory fields
						// into it.
						if(!MIGSFileIO.WriteStringToFile(mMIGSDirectory + "/profile.json", mergedProfile)) {
							MIGSUtils.errorLog("_parseGetProfileWithExternalIdResponse error: couldn't write to local cache");
						} else {
							this._loadAndMergeFactoryProfileFieldsIntoProfile();
						}
					}
				}
				
			} else if(responseCode == kResponseCodeNotFound) {
				MIGSUtils.debugLog("Did not get a profile for the external ID");
				// A user profile doesn't exist for that external ID
				
				jsonString = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/profile.json");
				Dictionary<string, object> localObject = null;
				if(jsonString != null) {
					localObject = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString);
				}
				if(localObject != null) {
					// A non-null mFacebookId means a different ID was linked before, because
					// setFacebookId sends no request for an unchanged ID.
					if(mFacebookId != null) {
						// A different Facebook ID was already in use, so start a new profile
						this.fabricateELVOFENId("random");
					} else {
						// Assign the external ID to the current account
						this._setFacebookId(externalId, authToken);
						backoff = false;
					}
				}
			} else {
				MIGSUtils.debugLog(MIGSClientVersion.kLogTag + " _parseGetProfileWithExternalIdResponse: Did not get a positive response code (" + responseCode + ")");
				errorCode = kErrorCodeConnectionError;
			}
			
			// Reached from both the 200 and 404 paths, so mFacebookId is set even when a 200
			// response had no account object.
			if(errorCode == kErrorCodeNoError) {
				// Record the Facebook ID as the current external ID, so MIGS can detect if it has changed
				mFacebookId = externalId;
				if(backoff) {
					MIGSServerConnection serverConnection = this._createMIGSServerConnection();
					Dictionary<string, object> serverConnectionData = new Dictionary<string, object>();
					serverConnectionData.Add("fbAuth", authToken);
					
					serverConnection.setAttachedData(serverConnectionData);
					this._sendUpdateFriendsRequest(serverConnection);
				}
			}

			// Forward the result to the delegate
			mDelegate.onSetFacebookId(errorCode);
		}

		/// <summary>
		/// The outcome is only logged.
		/// </summary>
		private void _parseUpdateProfileResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseUpdateProfileResponse");
			
			if(responseJSONObject != null) {
				if(this._requestSucceeded(responseJSONObject)) {
				} else {
					MIGSUtils.errorLog("_parseUpdateProfileResponse error");
				}
			} else {
				MIGSUtils.errorLog("_parseUpdateProfileResponse error: didn't get MIGS-style JSON response");
			}
		}
 
		/// <summary>
		/// Rebuilds the leaderboard from server data and reports it through onGetLeaderboard, with
		/// "{}" as the result when the request fails. All original getLeaderboard arguments are
		/// read back from the attached data.
		/// </summary>
		private void _parseGetFriendsResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetFriendsResponse");
			
			int errorCode = kErrorCodeNoError;
			string resultStr = "{}";

			
			if(responseJSONObject == null) {
				MIGSUtils.errorLog("_parseGetFriendsResponse error: didn't get MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			
			if(errorCode == kErrorCodeNoError && !this._requestSucceeded(responseJSONObject)) {
				MIGSUtils.errorLog("_parseGetFriendsResponse error: didn't get a postive response");
				errorCode = kErrorCodeInternalError;
			}
			
			if(errorCode == kErrorCodeNoError) {
				List<Dictionary<string, object>> friends = null;
				
				// Get all the original getLeaderboard arguments
				Dictionary<string, object> connectionData = connection.getAttachedData();
				
				string fieldNamesStr = MIGSUtils.getStringFromDictionary(connectionData, "leaderboardFieldsToReturn");
				string fieldToSortOn = MIGSUtils.getStringFromDictionary(connectionData, "leaderboardFieldToSortOn");
				SortOrder sortOrder = _getSortOrderFromDictionary(connectionData, "leaderboardSortOrder");	
				int numEntriesToReturn = MIGSUtils.getIntFromDictionary(connectionData, "leaderboardNumEntriesToReturn");
				int numEntriesAfterUser = MIGSUtils.getIntFromDictionary(connectionData, "leaderboardNumEntriesAfterUser");
				string userProfileStr = MIGSUtils.getStringFromDictionary(connectionData, "leaderboardUserProfile");
				
				// The ETag is stored before the response code is checked, under the same hashed
				// key that _sendGetFriendsRequest reads.
				string eTagValue = connection.getETagValue();
				if(eTagValue != null) {
					// Update the Traffic Reducer Codes array
					string hashStr = _getFriendsParametersHash(fieldNamesStr, fieldToSortOn);
					string key = "user/get-friends_" + hashStr;
					mTrafficReducerCodes[key] = eTagValue;
				}

				int responseCode = _getResponseCode(responseJSONObject);
				// On 304 the cached friends file is reused; if it is gone, friends stays null and
				// _getLeaderboard returns null.
				if(responseCode == kResponseCodeNotModified) {
					// No new response data from the server, so use the cached copy
					MIGSUtils.debugLog("No new Friends data on the server, so load from 'friends_*.json'");
					string friendsCacheFilename = this._getFriendsCacheFilename(fieldNamesStr,fieldToSortOn);
					string jsonString = MIGSFileIO.ReadStringFromFile(mMIGSDirectory + "/" + friendsCacheFilename);
					if(jsonString != null) {
						MIGSUtils.debugLog("cached friends JSON=" + jsonString);
						friends = MIGSUtils.getListFromDictionary(MIGSMiniJsonExtensions.dictionaryFromMIGSJson(jsonString), "friends");
					} else {
						MIGSUtils.errorLog("_parseGetFriendsResponse error: couldn't find " + friendsCacheFilename);
					}
				} else {
					// There is new data on the server, so cache it
					MIGSUtils.debugLog("There is new Friends data on the server, so write to the cache");
					friends = MIGSUtils.getListFromDictionary(responseJSONObject, "friends");
					
					// The cache is written before _getLeaderboard adds rank and marker keys to
					// these dictionaries, so the file holds the server's entries unchanged.
					string jsonString = MIGSMiniJsonExtensions.toMIGSJson(new Dictionary<string, object> { {"friends", friends} });
					string friendsCacheFilename = this._getFriendsCacheFilename(fieldNamesStr, fieldToSortOn);
					if(!MIGSFileIO.WriteStringToFile(mMIGSDirectory + "/" + friendsCacheFilename, jsonString)) {
						MIGSUtils.errorLog("_parseGetFriendsResponse error: couldn't write to " + friendsCacheFilename);
					}
					
				}
				
				// A fresh parse of the profile string attached by getLeaderboard, so this
				// userEntry has none of the keys added during the earlier local build.
				Dictionary<string, object> userEntry = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(userProfileStr);
				resultStr = _getLeaderboard(friends, userEntry, fieldToSortOn, sortOrder, numEntriesToReturn, numEntriesAfterUser);
			}
			// Called on failure too, with resultStr "{}" and the error code.
			mDelegate.onGetLeaderboard(resultStr, errorCode);
		}
 
		/// <summary>
		/// Refreshes store.json from a successful response and keeps it on 304. New data is
		/// compared with the whole cached store before writing, and StoreItemsChanged fires only
		/// when they differ. A response without a storeItems list leaves the cache alone, and no
		/// delegate callback is made.
		/// </summary>
		private void _parseGetStoreResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetStoreResponse");
			
			if(responseJSONObject != null) {
				if(this._requestSucceeded(responseJSONObject)) {
					string eTagValue = connection.getETagValue();
					if(eTagValue != null) {
						// Update the Traffic Reducer Codes array
						mTrafficReducerCodes["store"] = eTagValue;
					}
					
					int responseCode = this._getResponseCode(responseJSONObject);
					if(responseCode == kResponseCodeNotModified) {
						// No change in store data, so keep the cached store.json
					} else {
						// There is new data on the server, so cache the store items
						List<Dictionary<string, object>> storeItems = MIGSUtils.getListFromDictionary(responseJSONObject, "storeItems");
						
						if(storeItems != null) {
							Dictionary<string, object> storeJSONToSave = new Dictionary<string, object>();
							storeJSONToSave.Add("storeItems", storeItems);
							
							// Compare against the cached store to see if it has changed
							string cachedStoreJSON = this._getStoreItemsFromCache(null);
							// _getStoreItemsFromCache(null) returns the file unfiltered, so the
							// comparison covers every item.
							Dictionary<string, object> objectToCompare = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(cachedStoreJSON);
							CompareObjects compareLogic = new CompareObjects();
							// If the store has changed, raise the StoreItemsChanged event
							if(!compareLogic.Compare(objectToCompare, storeJSONToSave)) {
								MIGSUtils.debugLog("_parseGetStoreResponse: got some new store data!");
								if(StoreItemsChanged != null) {
									StoreItemsChanged();
								}
							}
							
							string jsonString = MIGSMiniJsonExtensions.toMIGSJson(storeJSONToSave);
							MIGSFileIO.WriteStringToFile(mMIGSDirectory + "/store.json", jsonString);
						}
					}
				} else {
					MIGSUtils.errorLog("_parseGetStoreResponse error: didn't get a positive response");
				}
			} else {
				MIGSUtils.errorLog("_parseGetStoreResponse error: didn't get MIGS-style JSON response");
			}
		}
 
		/// <summary>
		/// Same flow as the store handler but without change detection: news.json is rewritten on
		/// any successful response other than 304.
		/// </summary>
		private void _parseGetNewsResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetNewsResponse");
			
			if(responseJSONObject != null) {
				if(this._requestSucceeded(responseJSONObject)) {
					string eTagValue = connection.getETagValue();
					if(eTagValue != null) {
						// Update the Traffic Reducer Codes array
						mTrafficReducerCodes["game/get-news"] = eTagValue;
					}
					
					int responseCode = this._getResponseCode(responseJSONObject);
					if(responseCode == kResponseCodeNotModified) {
						// No change in news data, so keep the cached news.json
					} else {
						// There is new data on the server, so cache it
						List<Dictionary<string, object>> newsItems = MIGSUtils.getListFromDictionary(responseJSONObject, "news");
						Dictionary<string, object> newsJSONToSave = new Dictionary<string, object>();
						newsJSONToSave.Add("news", newsItems);
						// Write to cache, even if it is nil
						string jsonString = MIGSMiniJsonExtensions.toMIGSJson(newsJSONToSave);
						MIGSFileIO.WriteStringToFile(mMIGSDirectory + "/news.json", jsonString);
					}
				} else {
					MIGSUtils.errorLog("_parseGetNewsResponse error: didn't get a positive response");
				}
			} else {
				MIGSUtils.errorLog("_parseGetNewsResponse error: didn't get MIGS-style JSON response");
			}
		}
 
		/// <summary>
		/// Same flow as the news handler, for gifts.json.
		/// </summary>
		private void _parseGetGiftsResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetGiftsResponse");
			
			if(responseJSONObject != null) {
				if(this._requestSucceeded(responseJSONObject)) {
					string eTagValue = connection.getETagValue();
					if(eTagValue != null) {
						// Update the Traffic Reducer Codes array
						mTrafficReducerCodes["gift/get-gifts"] = eTagValue;
					}
					
					int responseCode = this._getResponseCode(responseJSONObject);
					if(responseCode == kResponseCodeNotModified) {
						// No change in gifts data, so keep the cached gifts.json
					} else {
						// There is new data on the server, so cache it
						List<Dictionary<string, object>> gifts = MIGSUtils.getListFromDictionary(responseJSONObject, "gifts");
						Dictionary<string, object> giftsJSONToSave = new Dictionary<string, object>();
						giftsJSONToSave.Add("gifts", gifts);
						string jsonString = MIGSMiniJsonExtensions.toMIGSJson(giftsJSONToSave);
						MIGSFileIO.WriteStringToFile(mMIGSDirectory + "/gifts.json", jsonString);
					}
				} else {
					MIGSUtils.errorLog("_parseGetGiftsResponse error: didn't get a positive response");
				}
			} else {
				MIGSUtils.errorLog("_parseGetGiftsResponse error: didn't get MIGS-style JSON response");
			}
		}
 
		/// <summary>
		/// Reports the giftId from the attached data, with kErrorCodeInternalError when
		/// querySuccess is false and kErrorCodeConnectionError when there is no response.
		/// </summary>
		private void _parseConsumeGiftResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseConsumeGiftResponse");
			
			Dictionary<string, object> connectionData = connection.getAttachedData();
			int giftId = MIGSUtils.getIntFromDictionary(connectionData, "giftId");
			
			int errorCode = kErrorCodeNoError;
			if(responseJSONObject != null) {
				if(this._requestSucceeded(responseJSONObject)) {
				} else {
					MIGSUtils.errorLog("_parseConsumeGiftsResponse error: didn't get a positive response");
					errorCode = kErrorCodeInternalError;
				}
			} else {
				MIGSUtils.errorLog("_parseConsumeGiftsResponse error: didn't get MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			mDelegate.onConsumeGift(giftId, errorCode);
		}
 
		private void _parseUpdateFriendsResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseUpdateFriendsResponse");
		}
 
		/// <summary>
		/// currency comes back as a string and is converted with Convert.ToInt32; a successful
		/// response without it reports a balance of 0.
		/// </summary>
		private void _parseGetRewardResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetRewardResponse");
			
			int errorCode = kErrorCodeNoError;
			int balance = 0;
			
			if(responseJSONObject != null) {
				if(this._requestSucceeded(responseJSONObject)) {
					string currency = MIGSUtils.getStringFromDictionary(responseJSONObject, "currency");
					if(currency != null) {
						balance = Convert.ToInt32(currency);
					}
				} else {
					MIGSUtils.errorLog("_parseGetRewardResponse error: didn't get a positive response");
					errorCode = kErrorCodeInternalError;
				}
			} else {
				MIGSUtils.errorLog("_parseGetRewardResponse error: didn't get MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			
			mDelegate.onGetRewardsBalance(balance, errorCode);
		}
 
		/// <summary>
		/// Same parsing as _parseGetRewardResponse, reading the currency field of the
		/// consume-reward response.
		/// </summary>
		private void _parseConsumeRewardResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseConsumeRewardResponse");
			
			int errorCode = kErrorCodeNoError;
			int balance = 0;
			
			if(responseJSONObject != null) {
				if(this._requestSucceeded(responseJSONObject)) {
					string currency = MIGSUtils.getStringFromDictionary(responseJSONObject, "currency");
					if(currency != null) {
						balance = Convert.ToInt32(currency);
					}
				} else {
					MIGSUtils.errorLog("_parseConsumeRewardResponse error: didn't get a positive response");
					errorCode = kErrorCodeInternalError;
				}
			} else {
				MIGSUtils.errorLog("_parseConsumeRewardResponse error: didn't get MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			
			mDelegate.onConsumeRewards(balance, errorCode);
		}
 
		private void _parseRecordPurchaseResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseRecordPurchaseResponse");
		}
 
		/// <summary>
		/// newPurchases starts as a single space, which is what the delegate receives when the
		/// request fails.
		/// </summary>
		private void _parseGetNewFacebookPurchasesResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetNewFacbookPurchasesResponse");
			
			int errorCode = kErrorCodeNoError;
			string newPurchases = " ";
			if(responseJSONObject != null) {
				if(this._requestSucceeded(responseJSONObject)) {
					newPurchases = MIGSUtils.getStringFromDictionary(responseJSONObject, "newPurchases");	
				} else {
					MIGSUtils.errorLog("_parseGetNewFacebookPurchasesResponse error: didn't get a positive response");
					errorCode = kErrorCodeInternalError;
				}
			} else {
				MIGSUtils.errorLog("_parseGetNewFacebookPurchasesResponse error: didn't get a MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			mDelegate.onGetNewFacebookPurchases(newPurchases, errorCode);
		}
 
		/// <summary>
		/// A false querySuccess maps to kErrorCodeAppStoreAcknowledgePurchaseFailed.
		/// </summary>
		private void _parseAcknowledgePurchaseResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseAcknowledgePurchaseResponse");
			
			int errorCode = kErrorCodeNoError;
			Dictionary<string, object> connectionData = connection.getAttachedData();
			string transactionId = MIGSUtils.getStringFromDictionary(connectionData, "transactionId");
			
			if(responseJSONObject != null) {
				if(!this._requestSucceeded(responseJSONObject)) {
					MIGSUtils.errorLog("_parseAcknowledgePurchaseResponse error: didn't get a positive response");
					errorCode = kErrorCodeAppStoreAcknowledgePurchaseFailed;
				}
			} else {
				MIGSUtils.errorLog("_parseAcknowledgePurchaseResponse error: didn't get a MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			mDelegate.onAcknowledgePurchase(transactionId, errorCode);
		}
 
		/// <summary>
		/// The delegate gets the fallback timestamp literal with an error code when the request
		/// fails, and with no error when a successful response lacks timestamp.
		/// </summary>
		private void _parseGetServerTimeResponse(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject) {
			MIGSUtils.debugLog("_parseGetServerTimeResponse");
			
			int errorCode = kErrorCodeNoError;
			string timestamp = "0001-01-01T01:01:01Z";
			if(responseJSONObject != null) {
				if(this._requestSucceeded(responseJSONObject)) {
					string result = MIGSUtils.getStringFromDictionary(responseJSONObject, "timestamp");	
					if(result != null) {
						timestamp = result;
					}
				} else {
					MIGSUtils.errorLog("_parseGetServerTimeResponse error: didn't get a positive response");
					errorCode = kErrorCodeInternalError;
				}
			} else {
				MIGSUtils.errorLog("_parseGetServerTimeResponse error: didn't get a MIGS-style JSON response");
				errorCode = kErrorCodeConnectionError;
			}
			mDelegate.onGetServerTime(timestamp, errorCode);
		}

		#endregion
	}
}
