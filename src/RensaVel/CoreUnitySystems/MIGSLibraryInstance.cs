/*
 * Connects the game to the MIGS client: it builds the single shared MIGSClient from configured
 * settings and receives the client's callbacks, passing each one to whichever service delegate has
 * registered. GetInstance returns null until Initialize runs, so services that fetch the client in
 * their constructors must be created afterwards. The delegates and the client are static, so every
 * instance shares them, and a new registration replaces the earlier delegate of the same kind.
 * Callbacks with no registered delegate are dropped, and the two profile-merging queries return
 * null in that case.
 */
using System;
using System.IO;
using UnityEngine;

namespace RensaVel.CoreUnitySystems {
		public class MIGSLibraryInstance : AutoConfigurable, Cytera.MIGS.IMIGSClient
		{
			/// <summary>
			/// Sentinel meaning a setting was never filled in; Initialize compares against it.
			/// </summary>
			private const string kUnsetConfigValue = "TODO";
			
			private string mGameId = kUnsetConfigValue;
			private string mServerEnvironment = kUnsetConfigValue;
			private string mPrivateKey = kUnsetConfigValue;
			private string mAppLayer = kUnsetConfigValue;
			
			/// support for delegates ///
			private static IPlatformPlayerProfileServiceDelegate mPlatformPlayerProfileServiceDelegate;
			private static IPlatformFriendsServiceDelegate mPlatformFriendsServiceDelegate;
			private static IDMOIAPDelegate mDMOIAPDelegate;
			
			public MIGSLibraryInstance()
			{
			}
			
			// singleton management for Initialize() and GetInstance 
			private static Cytera.MIGS.MIGSClient mMIGSClient = null;
			
			public void Initialize() {
				// Only the game id, server environment and private key are checked; mAppLayer may
				// still hold the sentinel and is passed through unchanged.
				if( !mGameId.Equals(kUnsetConfigValue) && !mServerEnvironment.Equals(kUnsetConfigValue) && !mPrivateKey.Equals(kUnsetConfigValue) ) {
            			// Runs first so the cached JSON files exist on disk by the time the client
            			// is created.
            			_CopyMIGSFactoryCacheFiles();
					UnityEngine.MonoBehaviour gameController = BaseGameController.Instance;
					 	   
					Cytera.MIGS.MIGSClient.ServerEnvironment serverEnvironment = _GetServerEnvironmentFromString(mServerEnvironment);
					Version appVersion = EnvironmentManager.BundleVersion;
					// Each successful call replaces the static client, so references obtained
					// earlier from GetInstance keep pointing at the old one.
					mMIGSClient = new Cytera.MIGS.MIGSClient(gameController, this, mGameId, serverEnvironment, mPrivateKey, appVersion.ToString(), mAppLayer);
				} else {
					Logger.LogFatal(this, "One or more MIGS configuration settings has not been set", Logger.TagFlags.INIT);
				}
			}
			
			public static Cytera.MIGS.MIGSClient GetInstance()
			{
				// Null until Initialize succeeds.
				return mMIGSClient;
			}
			
    			public static void SetPlatformPlayerProfileServiceDelegate(IPlatformPlayerProfileServiceDelegate theDelegate) 
			{
				mPlatformPlayerProfileServiceDelegate = theDelegate;
			}
			
			public static void SetPlatformFriendsServiceDelegate(IPlatformFriendsServiceDelegate theDelegate) {
				mPlatformFriendsServiceDelegate = theDelegate;
			}
			
    			public static void SetDMOIAPDelegate(IDMOIAPDelegate theDelegate) {
				mDMOIAPDelegate = theDelegate;
			}
			
			// back door for hard-coding "bootstrapped" data that can be updated from non-bootstrapped portions of the game //
			private void _CopyMIGSFactoryCacheFiles() {
				// Each file is rewritten on every Initialize, replacing any copy already on disk;
				// CreateDirectory does nothing if the folder already exists.
				string persistentDataPathMIGSDirectory = Application.persistentDataPath + "/MIGS";
				Directory.CreateDirectory(persistentDataPathMIGSDirectory);
				
				// factory_profile.json
				TextAsset factoryProfileTextAsset = Resources.Load("MIGS/factory_profile") as TextAsset;
				// A missing asset only logs a warning, and the remaining files are still copied.
				if( factoryProfileTextAsset != null ) {
					string filePath = persistentDataPathMIGSDirectory + "/factory_profile.json";
					using( StreamWriter file = File.CreateText( filePath ) ) {
						file.Write(factoryProfileTextAsset.text);
					}
				} else {
                   			 Logger.LogWarning(this, "Couldn't load Resources/MIGS/factory_profile.json (won't be able to use PlatformPlayerProfileService)", Logger.TagFlags.INIT);
				}
				
				// news.json

				TextAsset newsTextAsset = Resources.Load("MIGS/news") as TextAsset;
				if( newsTextAsset != null ) {
					string filePath = persistentDataPathMIGSDirectory + "/news.json";
					using( StreamWriter file = File.CreateText( filePath ) ) {
						file.Write(newsTextAsset.text);
					}
				} else {
					Logger.LogWarning(this, "Couldn't load Resources/MIGS/news.json (won't be able to use PlatformPlayerProfileService)", Logger.TagFlags.INIT);
				}
				
				// store.json
				TextAsset storeTextAsset = Resources.Load("MIGS/store") as TextAsset;
				if( storeTextAsset != null ) {
					string filePath = persistentDataPathMIGSDirectory + "/store.json";
					using( StreamWriter file = File.CreateText( filePath ) ) {
						file.Write( storeTextAsset.text );
					}
				} else {
					Logger.LogWarning(this, "Couldn't load Resources/MIGS/store.json (won't be able to use PlatformStoreService)", Logger.TagFlags.INIT);
				}
			}
			
			/// <summary>
			/// Matching is exact and case-sensitive: "production" selects Production, but
			/// "Production" or any unknown string falls back to Development.
			/// </summary>
			private Cytera.MIGS.MIGSClient.ServerEnvironment _GetServerEnvironmentFromString(string serverEnvironmentStr) {
				Cytera.MIGS.MIGSClient.ServerEnvironment serverEnvironment = Cytera.MIGS.MIGSClient.ServerEnvironment.Development;
				if(serverEnvironmentStr.Equals("development")) {
					serverEnvironment = Cytera.MIGS.MIGSClient.ServerEnvironment.Development;
				} else if(serverEnvironmentStr.Equals("qafunctional")) {
					serverEnvironment = Cytera.MIGS.MIGSClient.ServerEnvironment.QAFunctional;
				} else if(serverEnvironmentStr.Equals("qaload")) {
					serverEnvironment = Cytera.MIGS.MIGSClient.ServerEnvironment.QALoad;
				} else if(serverEnvironmentStr.Equals("staging")) {
					serverEnvironment = Cytera.MIGS.MIGSClient.ServerEnvironment.Staging;
				} else if(serverEnvironmentStr.Equals("production")) {
					serverEnvironment = Cytera.MIGS.MIGSClient.ServerEnvironment.Production;
				} 
				return serverEnvironment;
			}
			
    			public void onSetRensaVelId(string rensaVelId) {
				if(mPlatformPlayerProfileServiceDelegate != null) {
					mPlatformPlayerProfileServiceDelegate.OnSetRensaVelId(rensaVelId);
				}
			}
			
			public void onSetFacebookId(int errorCode) {
				if(mPlatformPlayerProfileServiceDelegate != null) {
					mPlatformPlayerProfileServiceDelegate.OnSetFacebookId(errorCode);
				}
			}

			public void onConsumeGift(int giftId, int errorCode) {
				if(mPlatformPlayerProfileServiceDelegate != null) {
					mPlatformPlayerProfileServiceDelegate.OnConsumeGift(giftId, errorCode);
				}
			}
			
			public void onGetRewardsBalance(int amount, int errorCode) {
				if(mPlatformPlayerProfileServiceDelegate != null) {
					mPlatformPlayerProfileServiceDelegate.OnGetRewardsBalance(amount, errorCode);
				}
			}
			
			public void onConsumeRewards(int amount, int errorCode) {
				if(mPlatformPlayerProfileServiceDelegate != null) {
					mPlatformPlayerProfileServiceDelegate.OnConsumeRewards(amount, errorCode);
				}
			}
			
			/// <summary>
			/// Returns null when no profile delegate is registered;
			/// ensureProfileContainsFactorySettings behaves the same way.
			/// </summary>
			public string selectProfile(string localProfileJSON, string serverProfileJSON) {
				string selectedProfileJSON = null;
				if(mPlatformPlayerProfileServiceDelegate != null) {
					selectedProfileJSON = mPlatformPlayerProfileServiceDelegate.SelectProfile(localProfileJSON, serverProfileJSON);
				}
				return selectedProfileJSON;
			}
			
			public string ensureProfileContainsFactorySettings(string localProfileJSON, string factoryProfileJSON) {
				string updatedProfileJSON = null;
				if(mPlatformPlayerProfileServiceDelegate != null) {
					updatedProfileJSON = mPlatformPlayerProfileServiceDelegate.EnsureProfileContainsFactorySettings(localProfileJSON, factoryProfileJSON);
				}
				return updatedProfileJSON;
			}
			
			public void onGetFriends(string friendsJSON, int errorCode) {
				if(mPlatformFriendsServiceDelegate != null) {
					mPlatformFriendsServiceDelegate.OnGetFriends(friendsJSON, errorCode);
				}
			}
			
			public void onGetLeaderboard(string leaderboardJSON, int errorCode) {
				if(mPlatformFriendsServiceDelegate != null) {
					mPlatformFriendsServiceDelegate.OnGetLeaderboard( leaderboardJSON, errorCode);
				}				
			}
			
			public void onVerifyAppStoreReceipt(string internalId, int errorCode) {
				if(mDMOIAPDelegate != null) {
					// Receipt results go to the IAP delegate's OnVerifyPurchase, not to the
					// profile delegate.
					mDMOIAPDelegate.OnVerifyPurchase(internalId, errorCode);
				}				
			}
			
			public void onGetServerTime(string serverTime, int errorCode) {
				if(mPlatformPlayerProfileServiceDelegate != null) {
					// Server time is routed through the profile delegate.
					mPlatformPlayerProfileServiceDelegate.OnGetServerTime(serverTime, errorCode);
				}
			}
			
			public void onGetNewFacebookPurchases(string purchasesJSON, int errorCode) {
			}
			
			public void onAcknowledgePurchase(string transactionId, int errorCode) {
			}
		}
} //end namespace
