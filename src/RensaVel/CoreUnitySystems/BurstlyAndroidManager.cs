/*
 * Drives the Burstly Android plugin on top of BurstlyManager's zone bookkeeping. Each override
 * first calls the base method, which checks the zone name and records shown state, and forwards
 * the request to the native BurstlyAds or BurstlyCurrency calls only when that check succeeds.
 * AddZone and SetBannerPosition turn banner positions from screen fractions into pixel origins the
 * same way. Native events come back as "zone|id" strings through BurstlyCallback, which passes the
 * full-screen enter and exit events on to the base class's static events.
 */
using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	public class BurstlyAndroidManager : BurstlyManager
	{
		
		public override void Initialize()
		{
			base.Initialize();
			
			// base.Initialize has already chosen mPubId. The callback target passed below is this
			// GameObject's name, which Awake sets.
			if(mPubId!=string.Empty)
			{
				BurstlyAds.setCallbackGameObjectName(name); 
				BurstlyCurrency.setCallbackGameObjectName(name);
				BurstlyCurrency.initialize(mPubId,string.Empty);
			}
		}
		
		public override bool ShowInterstitial ( string zoneName ,  string customTargeting)
		{
			if(!base.ShowInterstitial(zoneName,customTargeting))
				return false;

			// preferences Java side
			if(customTargeting!=string.Empty)
				BurstlyAds.setTargettingParameters(zoneName, customTargeting);
			
			
			BurstlyAds.addBannerToView(zoneName);
			BurstlyAds.showAd(zoneName);
			return true;
		}
		
		public override bool AddZone(BurstlyZoneInfo bi)
		{
			if(!base.AddZone(bi))
			return false;
			if (bi.mZoneType == BurstlyZoneInfo.BANNER)
			{
				// prepare positions for Android
				float x = (float)bi.mX;
				float y =(float)bi.mY;
				// mX and mY are fractions of the screen, and the banner is centred on that point.
				// For example, mX 0.5 on a 1080-pixel-wide screen gives 540 - 28.5 = 511.5.
				float posx = Screen.width*x - 0.5f*DEFAULT_BANNER_SIZE;
				float posy = Screen.height*y - 0.5f*DEFAULT_BANNER_SIZE;
				BurstlyAds.createBannerPlacement(bi.mZoneName,mPubId,bi.mZoneID, posx, posy, DEFAULT_BANNER_SIZE, DEFAULT_BANNER_SIZE);		
				BurstlyAds.cacheAd(bi.mZoneName);
			}
			else
				if (bi.mZoneType==BurstlyZoneInfo.INTERSTITIAL)
			{
				BurstlyAds.createInterstitialPlacement(bi.mZoneName,mPubId,bi.mZoneID);
			}
			else
			{
				Logger.LogFatal(this,"Unknown zone type = "+bi.mZoneType,Logger.TagFlags.NO_TAG);
				return false;
			}
			return true;
		}
		
		public override bool ShowBannerAd(string zoneName, bool show, string customTargeting)
		{			
			if(!base.ShowBannerAd(zoneName,show,customTargeting))
				return false;
			
			if(show)
			{
				if(customTargeting!=string.Empty)
					BurstlyAds.setTargettingParameters(zoneName, customTargeting);
				
				BurstlyAds.addBannerToView(zoneName);
				BurstlyAds.showAd(zoneName);
			}
			else
			{
				BurstlyAds.removeBannerFromView(zoneName);
			}
			return true;
		}
		
		public override void LoadBannerAd(string zoneName,string customTargeting)
		{
			// Goes through ShowBannerAd, so loading also displays the banner. If the zone is
			// already marked shown, the base check fails and nothing is sent to the plugin.
			ShowBannerAd(zoneName,true,customTargeting);
		}
		
		public override bool BannerAdIsCached(string zoneName)
		{
			return BurstlyAds.isAdCached(zoneName);
		}
		
		public override void LoadInterstitial(string zoneName,  string customTargeting)
		{
			// Uses the show path, so the interstitial is displayed and not only loaded.
			ShowInterstitial(zoneName,customTargeting);
		}
		
		public override void DecreaseCurrencyBalance(string currecny, int amount)
		{
			BurstlyCurrency.decreaseBalance(currecny, amount);
		}	
		
		void BurstlyCallback(string msg)
		{ 
			int eventId = 0;
			string zoneName = string.Empty;
			string eventName = string.Empty;
			// Expects "zoneName|eventId". Any other number of parts is ignored without logging,
			// and a non-numeric id makes int.Parse throw.
			string[] retValues = msg.Split('|');
			if (retValues.Length == 2)
			{
				// zone name and event id
				zoneName = retValues[0];
				eventId = int.Parse(retValues[1]);
			
			// Only ids 4 and 8 reach listeners, through the base full-screen handlers. The other
			// ids only name the event for the log, and an unknown id logs an empty name.
			switch (eventId)
			{
			    case (1):
				    eventName = "BurstlyEventSucceeded";
					break;
                case (2):
                    eventName = "BurstlyEventFailed";
                    break;
                case (4):
                    eventName = "BurstlyEventTakeoverFullscreen";
					OnBurstlyInterstitialEnterFullScreen(zoneName);
					break;
                case (8):
                    eventName = "BurstlyEventDismissFullscreen";
					OnBurstlyInterstitialExitFullScreen(zoneName);
					break;
                case (16):
                    eventName = "BurstlyEventHidden";
					break;
                case (32):
                    eventName = "BurstlyEventShown";
					break;
                case (64):
                    eventName = "BurstlyEventCached";
					break;
                case (128):
                    eventName = "BurstlyEventClicked";
				    break;			
				default:
					break;
			}
			Logger.LogInfo(this, "Burstly Callback - Zone:"+zoneName+", Event:"+ eventName, Logger.TagFlags.NO_TAG);
			}
		}
		
		// additionnal functions Android specific
		public override void SetBannerPosition(string zonename, float xpos, float ypos)
		{
			base.SetBannerPosition(zonename, xpos, ypos);
			float x = Screen.width*xpos - 0.5f*DEFAULT_BANNER_SIZE;
			float y = Screen.height*ypos - 0.5f*DEFAULT_BANNER_SIZE;

			BurstlyAds.setBannerOrigin(zonename, x, y);
		}
	}
}
