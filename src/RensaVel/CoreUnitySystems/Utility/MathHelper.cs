using System;

namespace RensaVel.CoreUnitySystems.Utility
{
    public static class MathHelper
    {
        /// <summary>
        /// Extension method that limits a comparable value to min..max. For example, `12.Clamp(0,
        /// 10)` returns 10.
        /// </summary>
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }
    }
}
