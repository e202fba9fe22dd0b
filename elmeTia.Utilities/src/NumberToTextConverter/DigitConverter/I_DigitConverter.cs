using elmeTia.Utilities.NumberToTextConverter.TextRepresentation;

namespace elmeTia.Utilities.NumberToTextConverter.DigitConverter
{
    public interface I_DigitConverter
    {
        /// <summary>
        /// Text of the fractional part of the number.
        /// </summary>
        string ConvertDigit(decimal vrpNumber, I_TextRepresentationOfNumbers vrpRepresentationOfNumbers);
    }
}
