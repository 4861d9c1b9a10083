/*
 * Rounds to the nearest int with midpoints going to the even neighbour, so 2.5 gives 2.
 */
using System;

namespace VWC.Common
{
    public static class Converter
    {
        public static int getInt(double val)
        {
            return (int)Math.Round(val);
        }
    }
}
