/*
 * Turns an integer into words from the given tables, so the language follows the representation
 * passed in.
 */
using elmeTia.Utilities.NumberToTextConverter.TextRepresentation;

namespace elmeTia.Utilities.NumberToTextConverter.ConversionAlghoritms
{
    public interface I_NumberConverterAlghoritm
    {
        string TextConvert(int vrpNumber, I_TextRepresentationOfNumbers vrpRepresentationOfNumbers);
    }
}
