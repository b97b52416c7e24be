using UnityEngine;

/// <summary>
/// A rectangle on a product's surface where a barcode may be printed: Size across its local x and
/// y, facing along its local forward axis.
/// </summary>
public class BarcodePlacementArea : MonoBehaviour
{
	public Vector2 Size = new Vector2( 0.5f, 0.5f );
	
	/// <summary>
	/// A random point of the rectangle, and the area's own rotation, both in world space.
	/// </summary>
	public void GeneratePlacement( out Vector3 position, out Quaternion rotation )
	{
		Vector3 local = new Vector3( Random.Range( -0.5f, 0.5f ) * Size.x, Random.Range( -0.5f, 0.5f ) * Size.y, 0.0f );
		
		position = transform.TransformPoint( local );
		rotation = transform.rotation;
	}
}
