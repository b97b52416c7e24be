/*
 * Keeps a registry of Burstly ad zones and the shared configuration, and defines the virtual API
 * that platform subclasses override to reach native code. Configure fills the public fields from a
 * dictionary, Initialize picks the publisher id, and SetupZones then parses the configured zone
 * list into BurstlyZoneInfo objects and registers each one through AddZone. Initialize must
 * therefore run before SetupZones. The base Show methods only check the zone name and track shown
 * state; subclasses call them first and act only on success. Update re-applies banner positions at
 * intervals, and the On... handlers turn native notifications into static events.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

namespace RensaVel.CoreUnitySystems
{
	
	public delegate void DelegateBurstlyCurrencyUpdated( string currecny, int amount);

	public class BurstlyManager : MonoBehaviour, IConfigurable
	{
		// Set your AppID here
		public string mProductionAppId = "TODO";
		public string mIntegrationAppId = "TODO";
		/// <summary>
		/// Seconds between automatic banner repositioning. Configure copies this into
		/// mAutoBannerPositionIntervalFloat, and a value of zero or less turns repositioning off.
		/// </summary>
		public double      mAutoBannerPositionInterval;
		public int         mDebugLevel;
		public bool		   mUseIntegration;
		
        private float mAutoBannerPositionIntervalFloat;
		
		/// <summary>
		/// Each entry is either a JSON string or an object that LitJson can serialize. SetupZones
		/// replaces this list with mZoneInfoIntegration when mUseIntegration is set.
		/// </summary>
		public System.Collections.ArrayList  mZoneInfo;
		public System.Collections.ArrayList mZoneInfoIntegration;
		
		public Dictionary<string,BurstlyZoneInfo> ZoneMap = new Dictionary<string,BurstlyZoneInfo>();
		
		// Constants
		public const float DEFAULT_BANNER_SIZE = 57.0f;
		/// <summary>
		/// Initialize sets this from the integration or production app id, and subclasses pass it
		/// to native calls.
		/// </summary>
		protected string mPubId = "TODO";
		
		// events from native code
		public static event System.Action< string > InterstitialFailedEvent;
		public static event System.Action< string > EnterFullScreenInterstitialEvent;		
		public static event System.Action< string > ExitFullScreenInterstitialEvent;
		public static event System.Action< string > BannerFailedEvent;		
		public static event System.Action< string > EnterFullScreenBannerEvent;		
		public static event System.Action< string > ExitFullScreenBannerEvent;		
		/// <summary>
		/// This is a plain delegate field, not an event, so assigning it replaces any earlier
		/// handler.
		/// </summary>
		public static DelegateBurstlyCurrencyUpdated CurrencyUpdatedCallback = null;
				
		/// <summary>
		/// Both Awake and Initialize set this, so whichever ran most recently decides what Instance
		/// returns.
		/// </summary>
		static BurstlyManager m_instance = null;		
		private float mAutoBannerPositionTimer;
		
		// instance
		public static BurstlyManager Instance          
		{
			get { return m_instance; }
		}
		
		// Configurable interface implementation
		public void Configure( IDictionary<string,object> dictionary )
        {
			AutoConfigurable.AutoConfigureObject( this, dictionary );
			// Update reads only this float copy, so a change to mAutoBannerPositionInterval has no
			// effect until Configure runs again.
			mAutoBannerPositionIntervalFloat = (float)mAutoBannerPositionInterval;
		}
		
		public void Reconfigure( IDictionary<string,object> dictionary )  
        {
    	    Configure( dictionary );
		}
		
		public virtual void Awake()
		{
			m_instance = this;
			DontDestroyOnLoad (gameObject);
			// Gives the object a fixed name; the Android subclass registers this name with the
			// native plugin.
			name = "BurstlyManager";
			
		}
		
		public void UpdateAllBannerPositions()
		{
            foreach(KeyValuePair< string,BurstlyZoneInfo > kvp in this.ZoneMap)
            {
				BurstlyZoneInfo z = kvp.Value;
				
				// Only banners marked shown are moved. IsBanner is true only if UpdateZoneType has
				// run for the zone.
				if( z.IsBanner && z.IsShown )
					SetBannerPosition(z.mZoneName,(float)z.mX,(float)z.mY);
			}
		}
		
		// Update is called once per frame
		void Update () 
		{
			if(mAutoBannerPositionIntervalFloat>0.0f)
			{
				// The timer starts at zero, so the first Update with a positive interval
				// repositions at once. With an interval of 2, each later reposition happens after
				// another 2 seconds of deltaTime have been subtracted.
				mAutoBannerPositionTimer-= Time.deltaTime;
				if(mAutoBannerPositionTimer<=0)
				{
					mAutoBannerPositionTimer = mAutoBannerPositionIntervalFloat;
					UpdateAllBannerPositions();
				}
			}
		}
		
		public virtual void Initialize()
		{
			m_instance = this;
			if( mUseIntegration )
            {
				mPubId = mIntegrationAppId;
            }
			else
			{
				mPubId = mProductionAppId;
            }
			
			Logger.LogInfo(this, "Burstly Init called, APP ID = "+mPubId+" mDebugLevel = "+mDebugLevel+"mUseIntegration = "+mUseIntegration, Logger.TagFlags.NO_TAG);
		}
		
		public void SetupZones()
		{		
			// Both lists must be present even though only one is used; otherwise no zone is
			// registered.
			if(mZoneInfo == null ||mZoneInfoIntegration == null)
            {
				Logger.LogFatal(this, "Burstly zone info missing in ApplicationConfig file.", Logger.TagFlags.NO_TAG);
            }
			else
			{
				if( mUseIntegration )
					mZoneInfo = mZoneInfoIntegration;
				
				foreach( object o in mZoneInfo)
				{
					string oStr = string.Empty;
					
					if( o is string )
                    {
						oStr = (string)o;
                    }
					else
					{
						// Non-string entries, such as parsed JSON objects, are turned back into
						// JSON text so that both kinds go through the same ToObject call.
						oStr = LitJson.JsonMapper.ToJson(o);
                    }
			
					// info from config as string!
        			BurstlyZoneInfo z = LitJson.JsonMapper.ToObject<BurstlyZoneInfo>(oStr);
					
					// we cant be sure that Json has parsed the enums succesfully, so we need to update zone type manually
					z.UpdateZoneType();
					
					// AddZone is virtual, so on Android this also creates the native placement,
					// which uses the mPubId chosen by Initialize.
					AddZone(z);
				}
			}
        }
		
		public void AddInterstitialZone(string zoneName, string zoneId)
		{		
			Logger.LogInfo(this, "Adding burstly Interstitial zone = "+zoneName+" ID = "+ zoneId, Logger.TagFlags.NO_TAG);
			BurstlyZoneInfo b = new BurstlyZoneInfo(BurstlyZoneInfo.INTERSTITIAL,zoneName,zoneId,0.0f,0.0f);
			AddZone(b);			
		}
		
		public virtual bool AddZone(BurstlyZoneInfo bi)
		{
			// A duplicate name is logged and refused, and the first zone stays in place.
			if (ZoneMap.ContainsKey(bi.mZoneName))
			{
				Logger.LogFatal(this, "Adding duplicated zone name "+bi.mZoneName, Logger.TagFlags.NO_TAG);
				return false;
			}
			
			ZoneMap.Add(bi.mZoneName, bi);
			return true;
		}
		
			
	    public virtual bool ShowInterstitial(string zoneName, string customTargeting)
		{			
			if (ZoneMap.ContainsKey(zoneName))
			{
				return true;
			}
			Logger.LogFatal(this, "Banner zone not exist "+zoneName, Logger.TagFlags.NO_TAG);
			return false;
		}
		
		public virtual void SetInterstitialTimeoutTime(string zoneName, float t)
		{
		}
		
		public void AddBannerZone(string zoneName, string zoneId, float posx, float posy)
		{
			Logger.LogInfo(this, "Adding burstly Banner zone = "+zoneName+" ID = "+ zoneId+" posx = "+posx+" posy = "+posy, Logger.TagFlags.NO_TAG);
			BurstlyZoneInfo b = new BurstlyZoneInfo(BurstlyZoneInfo.BANNER,zoneName,zoneId,posx,posy);
			AddZone(b);						
		}
		
		public virtual bool ShowBannerAd(string zoneName, bool show, string customTargeting)
		{		
			if (ZoneMap.ContainsKey(zoneName))
			{
				Logger.LogDebug(this, "Showing banner "+zoneName+" = "+show, Logger.TagFlags.NO_TAG);
				BurstlyZoneInfo b = ZoneMap[zoneName];
				// A request for the state a banner already has is refused, so repeated show or
				// hide calls return false and subclasses skip their native calls.
				if ( b.IsShown == show )
				{
					Logger.LogFatal(this, "Banner zone already shown/hidden "+zoneName+" newstate = "+show, Logger.TagFlags.NO_TAG);
					return false;
				}
				
				b.IsShown = show;
				return true;
			}
			Logger.LogFatal(this, "Banner zone not exist "+zoneName, Logger.TagFlags.NO_TAG);
			return false;
		}
		
		public virtual void LoadBannerAd(string zoneName,  string customTargeting)
		{
		}
		
		public virtual bool BannerAdIsCached(string zoneName)
		{
			return false;
		}
		
		public virtual void LoadInterstitial(string zoneName,  string customTargeting)
		{
		}
		
		public virtual void DecreaseCurrencyBalance(string currecny, int amount)
		{
		}	
		
		
		// additionnal functions, platform specific
		public virtual void SetBannerPosition(string zonename, float xpos, float ypos)
		{
		}
		
		
		public void OnBurstlyInterstitialFailed(string message)
		{
			Logger.LogDebug(this, "OnBurstlyInterstitialFailed called", Logger.TagFlags.NO_TAG);
			// Each static event is raised only when at least one handler is subscribed, and the
			// handlers below follow the same pattern.
			if(InterstitialFailedEvent != null)
				InterstitialFailedEvent( message );
		}
		
		public void OnBurstlyBannerFailed(string message)
		{
			Logger.LogDebug(this, "OnBurstlyBannerFailed called", Logger.TagFlags.NO_TAG);
			if(BannerFailedEvent != null)
				BannerFailedEvent( message );
		}
		
        public void OnBurstlyBannerEnterFullScreen(string message )
		{
			Logger.LogDebug(this, "OnBurstlyBannerEnterFullScreen called", Logger.TagFlags.NO_TAG);
			if(EnterFullScreenBannerEvent != null)
				EnterFullScreenBannerEvent( message );
		}
		
        public void OnBurstlyInterstitialEnterFullScreen(string message )
		{
			Logger.LogDebug(this, "OnBurstlyInterstitialShown called", Logger.TagFlags.NO_TAG);
			if(EnterFullScreenInterstitialEvent != null)
				EnterFullScreenInterstitialEvent( message );
		}
		
        public void OnBurstlyCurrencyUpdated(string message )
		{  
			// Expects "currency,amount". Messages with any other number of parts are ignored, and
			// a non-numeric amount makes int.Parse throw, but only when a callback is set.
			string[] retValues = message.Split(',');
			if (retValues.Length == 2)
			{
				Logger.LogDebug(this, "OnBurstlyCurrencyUpdated called", Logger.TagFlags.NO_TAG);
				if(CurrencyUpdatedCallback != null)
				{
					string currency = retValues[0];
					int amount = int.Parse(retValues[1]);
					CurrencyUpdatedCallback( currency, amount );
				}
			}
		}
		
        public void OnBurstlyInterstitialExitFullScreen(string message )
		{
			Logger.LogDebug(this, "OnBurstlyFullScreenInterstitialDismissed called", Logger.TagFlags.NO_TAG);
			if(ExitFullScreenInterstitialEvent != null)
				ExitFullScreenInterstitialEvent( message );
		}
		
		public void OnBurstlyBannerExitFullScreen(string message )
		{
			Logger.LogDebug(this, "BurstlyFullScreenBannerDismissed called", Logger.TagFlags.NO_TAG);
			if(ExitFullScreenBannerEvent != null)
				ExitFullScreenBannerEvent( message );
		}
		
	} // BurstlyManager
	
} // namespace
