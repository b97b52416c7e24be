/*
 * A challenge met by scanning one product ScanCount times in a round. Products match by
 * ProductName, and OnGameReset restarts the count.
 */
using UnityEngine;
using RensaVel.Localization;

public class Challenge_ProductCount : Challenge
{
	//=========================================================================
	public Product ProductRef;
	public int ScanCount = 3;
	
	private int m_Scanned;
	private float m_ScanTimestamp;
	
	
	//=========================================================================
	public override bool ShouldShowProgress
	{
		get { return false;	}
	}
	
	
	//=========================================================================
	public override string LocalisedDescription
	{
		get
		{	string productName = ProductRef.GetLocalizedName();
			return string.Format(LocUtil.Localize("{CHALLENGE_PRODUCT_SCAN_DESC}"), productName,ScanCount);
		}
	}
	
	
	//=========================================================================
	public override void OnGameReset()
	{
		m_Scanned = 0;				
	}	
	
	
	//=========================================================================
	public override bool OnProductScanned(Product p)
	{
		if (p.ProductName == ProductRef.ProductName)
		{
			m_Scanned++;
			m_ScanTimestamp = Time.timeSinceLevelLoad;
		}
		
		// Stays true on every later scan once reached; the manager acts only on the first.
		return (m_Scanned >= ScanCount);
	}
	
	
	//=========================================================================
	public override bool WantsToShowProgressToast()
	{
		// The toast stays wanted for three seconds after each matching scan.
		return (m_Scanned > 0 && (Time.timeSinceLevelLoad - m_ScanTimestamp) < 3.0f);
	}
	
	
	//=========================================================================
	public override string LocalizedProgressToast
	{
		get 
		{	string productName = ProductRef.GetLocalizedName();
			return string.Format(LocUtil.Localize("{CHALLENGE_TOAST_PRODUCT_SCAN}"),productName, ScanCount, ScanCount - m_Scanned);
		}
	}	
}
