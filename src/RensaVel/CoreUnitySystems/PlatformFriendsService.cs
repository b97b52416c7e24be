/*
 * Reads the shared MIGSClient once at construction, registers its delegate for friends and
 * leaderboard callbacks, and passes leaderboard and configuration calls on to the client. Because
 * the client is captured in the constructor, this service must be created after
 * MIGSLibraryInstance.Initialize. If it is created earlier, it keeps a null client and its methods
 * return defaults.
 */
using System.ComponentModel;
using UnityEngine;

namespace RensaVel.CoreUnitySystems {
	public class PlatformFriendsService
	{
		private Cytera.MIGS.MIGSClient mMIGSClient;
		public PlatformFriendsService(IPlatformFriendsServiceDelegate theDelegate) {
			mMIGSClient = MIGSLibraryInstance.GetInstance();
			// Registration is static, so creating a second service replaces the first one's
			// delegate.
			MIGSLibraryInstance.SetPlatformFriendsServiceDelegate(theDelegate);
		}
	
		public void UpdateFriends() {
		}
		
			public string GetFriends(string[] fieldNames, string fieldToSortOn, System.ComponentModel.ListSortDirection sortOrder) {
				return null;
			}
			
			public string GetLeaderboard(string[] fieldNames, string fieldToSortOn, System.ComponentModel.ListSortDirection sortOrder, int numEntriesToReturn, int numEntriesAfterUser) {
				string leaderboardJSON = null;
				if( this._MIGSIsReady() ) {					
					// Any direction other than Descending maps to Ascending.
					Cytera.MIGS.MIGSClient.SortOrder migsSortOrder = Cytera.MIGS.MIGSClient.SortOrder.Ascending;
					if( sortOrder == ListSortDirection.Descending ) {
						migsSortOrder = Cytera.MIGS.MIGSClient.SortOrder.Descending;
					} 
					// When the client is missing, the method logs a fatal message and returns
					// null.
					leaderboardJSON = mMIGSClient.getLeaderboard(fieldNames, fieldToSortOn, migsSortOrder, numEntriesToReturn, numEntriesAfterUser);
				}
				return leaderboardJSON;				
			}

			private bool _MIGSIsReady() {
				bool isMIGSReady = true;
				if( mMIGSClient == null ) {
					isMIGSReady = false;
					Logger.LogFatal(this, "MIGSLibraryInstance hasn't been instantiated yet", Logger.TagFlags.INIT);
				}
				return isMIGSReady;
			}
			
			// Client Configuration Methods //
			
			public void SetShowDebugLog(bool show) {
				// Each configuration method quietly does nothing, or returns false or 0, when
				// there is no client.
				if( mMIGSClient != null ) {
					Cytera.MIGS.MIGSClient.setShowDebugLog(show);
				}
			}
			
			public bool GetShowDebugLog() {
				bool showDebugLog = false;
				if( mMIGSClient != null ) {
					showDebugLog = Cytera.MIGS.MIGSClient.getShowDebugLog();
				}
				return showDebugLog;
			}
			
			public bool GetCanUseNetwork() {
				bool canUseNetwork = false;
				if( mMIGSClient != null ) {
					canUseNetwork = mMIGSClient.getCanUseNetwork();
				}
				return canUseNetwork;
			}
			
			public void SetCanUseNetwork(bool canUseNetwork) {
				if( mMIGSClient != null ) {
					mMIGSClient.setCanUseNetwork(canUseNetwork);
				}
			}
			
			public int GetLastError() {
				int lastError = 0;
				if( mMIGSClient != null ) {
					lastError = mMIGSClient.getLastError();
				}
				return lastError;
			}
		}
} // end namespace
