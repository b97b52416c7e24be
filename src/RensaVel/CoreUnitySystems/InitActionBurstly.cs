/*
 * Creates the BurstlyManager for the running platform. If creation succeeds, it runs Initialize
 * before SetupZones, because zone setup relies on the publisher id that Initialize selects.
 */
using System.Collections;
using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	
	public class InitActionBurstly : CrossPlatformInitAction 
	{
		public InitActionBurstly() 
		: base( typeof(BurstlyManager), true, false ) 
		{ 
			AddType( RuntimePlatform.IPhonePlayer, typeof(BurstlyIOSManager) );
			AddType( RuntimePlatform.Android, typeof(BurstlyAndroidManager) );
			// Android also has an Amazon variant keyed by the "Amazon" string.
			AddType( RuntimePlatform.Android,  "Amazon", typeof(BurstlyAmazonManager) );		
		}
		
		public override IEnumerator Perform()
		{
			CreateInstance();
			if ( Instance != null )
			{
				BurstlyManager inst = Instance as BurstlyManager;
				inst.Initialize();			
				inst.SetupZones();
			}			
			OnComplete();			
			yield return null;
		}
		
	}
}
