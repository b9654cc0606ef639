/*
 * Rounds an Int32 up to the next power of two.
 */
using System;

namespace Zalbevan
{
    public static class NumericExtensions
    {
        public static Int32 NextPowerOf2(this Int32 number)
        {
            // For 5: 4 smears to 7, returns 8.
            number--;
            number |= number >> 1;
            number |= number >> 2;
            number |= number >> 4;
            number |= number >> 8;
            number |= number >> 16;

            return number + 1;
        }
    }
}
