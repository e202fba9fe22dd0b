using System.Collections.Generic;

namespace elmeTia.Utilities.NumberToTextConverter.TextRepresentation
{
    public interface I_TextRepresentationOfCurrencyCode
    {
        /// <summary>
        /// Currency code to its three grammatical forms.
        /// </summary>
        Dictionary<string, string[]> Currency { get; set; }
    }
}
