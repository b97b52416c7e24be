using UnityEngine;

/// <summary>
/// The colour of one catalog page's tab; the page header takes it when the page is shown.
/// </summary>
public class CatalogTab : MonoBehaviour
{
	public Color TabColor = Color.white;
}
