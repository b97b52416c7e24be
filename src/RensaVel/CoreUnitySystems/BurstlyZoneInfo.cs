/*
 * Holds one ad zone's settings: a type string, a name, an id and a position given as screen
 * fractions. IsBanner is cached from the type by UpdateZoneType, and IsShown tracks the visibility
 * that BurstlyManager.ShowBannerAd records.
 */
using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	public class BurstlyZoneInfo
	{
		public const string BANNER       = "banner";
		public const string INTERSTITIAL = "interstitial";		
		
		public string mZoneType;
		public string mZoneName;
		public string mZoneID;
		public double mX;
		public double mY;
				
		bool mIsBanner;
		bool mIsShown;
		
		/// <summary>
		/// Leaves mIsBanner false until UpdateZoneType runs.
		/// </summary>
		public BurstlyZoneInfo()
        {
		}
		
		public BurstlyZoneInfo (string zonetype,string zonename ,string zoneid,float x,  float y)
		{
			mZoneType = zonetype;
			mZoneName = zonename;
			mZoneID = zoneid;
			mX = x;
			mY = y;
			
			UpdateZoneType();
		}
		
		public bool IsBanner
		{
			get { return mIsBanner; }
		}
		
		public bool IsShown
		{
			get { return mIsShown; }
			set { mIsShown = value; }
		}
		
		public void UpdateZoneType()
		{
			mIsBanner = mZoneType == BurstlyZoneInfo.BANNER;
		}
	}
}
