/*
 * Store callbacks. The restore callback delivers a list of internal ids along with an error code.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RensaVel.CoreUnitySystems
{
	public interface IPlatformStoreServiceDelegate
	{
		void OnPurchaseAppStoreItem( string internalId, int errorCode );
		void OnRestoreAppStorePurchases( List< string > internalIds, int errorCode );
	}
}
