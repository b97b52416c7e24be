using UnityEngine;

/// <summary>
/// Plain stand-in for the cross-promotion store, an outside service: Show opens nothing, it logs
/// the request and counts it.
/// </summary>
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
