/*
 * Reads a decimal's scale, its count of digits after the point with trailing zeros included, from
 * the flags element of GetBits (12.50m gives 2).
 */
using System;
using System.Text;

namespace elmeTia.Utilities.NumberToTextConverter
{
    internal static class Cl_Extensions
    {
        internal static int GetDigitLength(this decimal vrpDecimal)
        {
            var bits = decimal.GetBits(vrpDecimal);
            return BitConverter.GetBytes(bits[3])[2];
        }
    }
}
