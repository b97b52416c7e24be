using UnityEngine;

/// <summary>
/// Cubic Bezier curves.
/// </summary>
public static class Bezier
{
	/// <summary>
	/// The point at t (0..1) on the cubic curve from p0 to p1, where h0 is the handle leaving p0 and
	/// h1 the handle arriving at p1.
	/// </summary>
	public static void bezierInterp( ref Vector3 p0, ref Vector3 h0, ref Vector3 p1, ref Vector3 h1, float t, ref Vector3 result )
	{
		float u = 1.0f - t;
		float a = u * u * u;
		float b = 3.0f * u * u * t;
		float c = 3.0f * u * t * t;
		float d = t * t * t;
		result = p0 * a + h0 * b + h1 * c + p1 * d;
	}
}
