using UnityEngine;

/// <summary>
/// One product slot of a catalog page: its ProductView shows the product, with the burst behind
/// it.
/// </summary>
public class CatalogItemUI : MonoBehaviour
{
	public ProductView ProductViewRef;
	public Transform BurstRef;
	
	public void Show( string productName )
	{
		ProductViewRef.Show( productName );
		BurstRef.gameObject.SetActive( true );
	}
	
	public void Hide()
	{
		ProductViewRef.Hide();
		BurstRef.gameObject.SetActive( false );
	}
}
