using UnityEngine;

/// <summary>
/// this component is used to set the size of the attached camera
/// to fit the UIrect provided, in either Fit or Fill mode.
/// </summary>
[ExecuteInEditMode]
public class UICameraFramer : MonoBehaviour {

	public UIRect UIRootRect;

	public enum FrameBehavior
	{
		Fit,
		Fill
	}
	public FrameBehavior Behavior;

	public UIRect AspectBasis;

	// Use this for initialization
	void Start () 
	{
		Recalculate();
	}

	public void Recalculate()
	{
		if( UIRootRect == null )
		{ return; }

		float aspect = (float)Screen.width / Screen.height;
		if( AspectBasis != null )
		{
			aspect = AspectBasis.Width/AspectBasis.Height;
		}

		// Orthographic size is half the visible height, so the root rect's half height is the size
		// that shows it fully top to bottom.
		float HeightSize = UIRootRect.Height * 0.5f;
		// Half width divided by aspect is the ortho size that shows the full width; e.g. width 20
		// at aspect 2 gives 5.
		float WidthSize = UIRootRect.Width * 0.5f / aspect;

		float targetSize = HeightSize;
		switch( Behavior )
		{
		case FrameBehavior.Fill:
			// Fill takes the smaller size so the rect covers the view and the longer dimension is
			// cropped.
			targetSize = Mathf.Min( WidthSize, HeightSize );
			break;
		case FrameBehavior.Fit:
			// Fit takes the larger size so the whole rect stays visible, leaving bars on the other
			// axis.
			targetSize = Mathf.Max( WidthSize, HeightSize );
			break;
		}
		camera.orthographicSize = targetSize;
	}


}
