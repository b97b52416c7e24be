/*
 * Callbacks for one client. Each on* method receives a single result, and all but the first also
 * get an int error code. Two methods take a pair of profile JSON strings and return one string.
 */
namespace Cytera.MIGS
{
	public interface IMIGSClient
	{
		/// <summary>
		/// This is the only callback here with no error code.
		/// </summary>
		void onSetRensaVelId(string rensaVelId);		
		void onSetFacebookId (int errorCode);		
		void onGetLeaderboard(string leaderboardJSON, int errorCode);
		void onConsumeGift(int giftId, int errorCode);
		void onGetRewardsBalance(int amount, int errorCode);
		void onConsumeRewards(int amount, int errorCode);
		void onVerifyAppStoreReceipt(string internalId, int errorCode);
		void onGetServerTime(string serverTime, int errorCode);
		void onGetNewFacebookPurchases(string purchasesJSON, int errorCode);
		void onAcknowledgePurchase(string transactionId, int errorCode);
		
		/// <summary>
		/// Receives the local and server profile JSON and returns one JSON string. How the two are
		/// compared is left to the implementing class.
		/// </summary>
		string selectProfile( string localProfileJSON, string serverProfileJSON );
		string ensureProfileContainsFactorySettings( string localProfileJSON, string factoryProfileJSON );
		
	}
}
