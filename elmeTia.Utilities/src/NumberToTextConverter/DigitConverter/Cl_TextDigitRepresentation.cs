/*
 * Spells a decimal's fractional digits in words by scaling them to a whole number and passing that
 * number to a new default Cl_NumberToTextConverter.
 */
using System;
using System.Text;
using elmeTia.Utilities.NumberToTextConverter.TextRepresentation;

namespace elmeTia.Utilities.NumberToTextConverter.DigitConverter
{
    public class Cl_TextDigitRepresentation : I_DigitConverter
    {
        public string ConvertDigit(decimal vrpNumber, I_TextRepresentationOfNumbers vrpRepresentationOfNumbers)
        {
            var bits = decimal.GetBits(vrpNumber);
            var countDigit = BitConverter.GetBytes(bits[3])[2];

            var powerOfTen = (decimal)Math.Pow(10, countDigit);
            // 3.45m has scale 2, so 0.45 × 100 gives 45; with scale 0 the value is 0 and the Zero
            // word results.
            var decimalValue = (int)((vrpNumber - decimal.Truncate(vrpNumber)) * powerOfTen);
            var converter = new Cl_NumberToTextConverter();

            return converter.Convert(decimalValue, vrpRepresentationOfNumbers);
        }
    }
}
