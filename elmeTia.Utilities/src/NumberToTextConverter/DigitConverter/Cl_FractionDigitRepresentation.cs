/*
 * Renders a decimal's fractional part as a numerator over ten to the power of its scale: 1.125m
 * has scale 3 and gives "125/1000". A scale of 0 gives an empty string.
 */
using System;
using System.Text;
using elmeTia.Utilities.NumberToTextConverter.TextRepresentation;

namespace elmeTia.Utilities.NumberToTextConverter.DigitConverter
{
    public class Cl_FractionDigitRepresentation : I_DigitConverter
    {
        public string ConvertDigit(decimal vrpNumber, I_TextRepresentationOfNumbers vrpRepresentationOfNumbers)
        {
            var bits = decimal.GetBits(vrpNumber);
            var countDigit = BitConverter.GetBytes(bits[3])[2];

            var powerOfTen = decimal.Truncate((decimal)Math.Pow(10, countDigit));
            if (countDigit > 0)
            {
                    // The % operator keeps the dividend's sign, so a negative value yields a
                    // negative numerator.
                    var decimalValue = decimal.Truncate(vrpNumber % 1 * powerOfTen);
                    return String.Format("{0}/{1}", decimalValue, powerOfTen);
            }

            return string.Empty;
        }
    }
}
