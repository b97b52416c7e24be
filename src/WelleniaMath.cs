using UnityEngine;

/// <summary>
/// Motion helpers: damped springs and Bezier curves.
/// </summary>
public static class WelleniaMath
{
	const float EPSILON = 0.0001f;

	/// <summary>
	/// Advances a damped spring by deltaTime in closed form: pos and vel move towards equilibriumPos
	/// with the given angular frequency (radians per second) and damping ratio (below 1 oscillates,
	/// 1 is critical, above 1 creeps back without overshoot).
	/// </summary>
	public static void calcDampedSimpleHarmonicMotion( ref float pos, ref float vel, float equilibriumPos, float deltaTime, float angularFrequency, float dampingRatio )
	{
		if( angularFrequency < EPSILON )
		{
			return;
		}
		if( dampingRatio < 0.0f )
		{
			dampingRatio = 0.0f;
		}

		double x0 = pos - equilibriumPos;
		double v0 = vel;
		double w = angularFrequency;
		double z = dampingRatio;
		double t = deltaTime;
		double x;
		double v;

		if( z > 1.0 + EPSILON )
		{
			// over-damped: the sum of two decaying exponentials
			double za = -w * z;
			double zb = w * System.Math.Sqrt( z * z - 1.0 );
			double z1 = za - zb;
			double z2 = za + zb;
			double e1 = System.Math.Exp( z1 * t );
			double e2 = System.Math.Exp( z2 * t );
			double c1 = ( v0 - x0 * z2 ) / ( z1 - z2 );
			double c2 = ( x0 * z1 - v0 ) / ( z1 - z2 );
			x = c1 * e1 + c2 * e2;
			v = c1 * z1 * e1 + c2 * z2 * e2;
		}
		else if( z > 1.0 - EPSILON )
		{
			// critically damped
			double e = System.Math.Exp( -w * t );
			double c = v0 + w * x0;
			x = ( x0 + c * t ) * e;
			v = ( v0 - w * c * t ) * e;
		}
		else
		{
			// under-damped: a decaying oscillation
			double alpha = w * System.Math.Sqrt( 1.0 - z * z );
			double e = System.Math.Exp( -w * z * t );
			double cos = System.Math.Cos( alpha * t );
			double sin = System.Math.Sin( alpha * t );
			double b = ( v0 + w * z * x0 ) / alpha;
			x = e * ( x0 * cos + b * sin );
			v = e * ( -w * z * ( x0 * cos + b * sin ) + alpha * ( b * cos - x0 * sin ) );
		}

		pos = (float)( x + equilibriumPos );
		vel = (float)v;
	}

	/// <summary>
	/// The point at t on the cubic Bezier from p0 (handle h0) to p1 (handle h1).
	/// </summary>
	public static void bezierInterp( ref Vector3 p0, ref Vector3 h0, ref Vector3 p1, ref Vector3 h1, float t, ref Vector3 result )
	{
		Bezier.bezierInterp( ref p0, ref h0, ref p1, ref h1, t, ref result );
	}
}
