// Stand-in for the cross-promotion (referral) store, an outside service: Show opens nothing, it logs the
// request and counts it.
using UnityEngine;

/// <summary>The cross-promotion store the main menu's More Games button opens.</summary>
public class ReferralStoreManager : MonoBehaviour
{
	private static ReferralStoreManager m_Instance = null;
	public static ReferralStoreManager Instance { get { return m_Instance; } }
	
	private int m_ShowCount = 0;
	
	void Awake()
	{
		m_Instance = this;
	}
	
	public void Show()
	{
		m_ShowCount++;
		Debug.Log( "ReferralStoreManager: Show (" + m_ShowCount + ")" );
	}
}
