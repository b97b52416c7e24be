/*
 * Creates the ComScore manager for the running platform, using the base class on iOS and the
 * subclass on Android. It calls Initialize when an instance exists and reports completion either
 * way.
 */
using System.Collections;
using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	public class InitActionComScore : CrossPlatformInitAction 
	{
		public InitActionComScore() 
		: base( typeof(ComScoreManager), false, false ) 
		{ 
			AddType( RuntimePlatform.IPhonePlayer, typeof(ComScoreManager) );
			AddType( RuntimePlatform.Android, typeof(ComScoreAndroidManager) );
		}
		
		public override IEnumerator Perform()
		{
			CreateInstance();
			if ( Instance != null )
			{
				ComScoreManager instance = Instance as ComScoreManager;
				instance.Initialize();			
			}			
			OnComplete();			
			yield return null;
		}		
	}
}
