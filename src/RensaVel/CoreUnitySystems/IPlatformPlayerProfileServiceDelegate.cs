/*
 * Profile service callbacks for ids, gifts, rewards and server time. There are also two methods
 * that each take two profile JSON strings and return one.
 */
using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	public interface IPlatformPlayerProfileServiceDelegate
	{
		/// <summary>
		/// This is the only callback in this interface with no error code.
		/// </summary>
		void OnSetRensaVelId( string rensaVelId );
		void OnSetFacebookId ( int errorCode );		
		void OnConsumeGift( int giftId, int errorCode );
		void OnGetRewardsBalance( int amount, int errorCode );
		void OnConsumeRewards( int amount, int errorCode );
		
		
		void OnGetServerTime ( string serverTime, int errorCode );
		
		string SelectProfile( string localProfileJSON, string serverProfileJSON );
		string EnsureProfileContainsFactorySettings( string localProfileJSON, string factoryProfileJSON );
		
	}
}
