/*
 * Sets one side of a size from the other and a width-over-height aspect: width 200 with aspect 2
 * gives height 100.
 */
using UnityEngine;

namespace UICommon {
public static class Utils
	{
		public static Vector2 forceAspect( Vector2 size, float aspect, DimensionBasis basis )
		{
			switch( basis )
			{
			case DimensionBasis.Width: size.y = size.x / aspect; break;
			case DimensionBasis.Height: size.x = size.y * aspect; break;
			}
			return size;
		}
	}
}
