/*
 * Callbacks that deliver friends and leaderboard data as JSON strings with error codes.
 */
using UnityEngine;
using RensaVel.CoreUnitySystems;

namespace RensaVel.CoreUnitySystems
{
	public interface IPlatformFriendsServiceDelegate
	{
		void OnGetFriends( string friendsJSON, int errorCode );
		void OnGetLeaderboard( string leaderboardJSON, int errorCode );
	}
}
