/*
 * Supplies currency names keyed by code. Each array lists the forms in declination-index order:
 * after 1, after 2–4, and for other counts. The ".PLN" entry holds the subunit names.
 */
using System.Collections.Generic;

namespace elmeTia.Utilities.NumberToTextConverter.TextRepresentation
{
    public class Cl_PolishRepresentationOfCurrencyCode : I_TextRepresentationOfCurrencyCode
    {
        public Dictionary<string, string[]> Currency { get; set; }
        public Cl_PolishRepresentationOfCurrencyCode()
        {
            // Keys use the default case-sensitive comparer, so "pln" is not found, and Add throws
            // on a repeated key.
            var currencyCodeDictionary = new Dictionary<string, string[]>();

            currencyCodeDictionary.Add("PLN", new[] { "złoty", "złote", "złotych" });
            currencyCodeDictionary.Add("RUB", new[] { "rubel", "ruble", "rubli" });
            currencyCodeDictionary.Add("USD", new[] { "dolar", "dolary", "dolarów" });
            currencyCodeDictionary.Add(".PLN", new[] { "grosz", "grosze", "groszy" });
            Currency = currencyCodeDictionary;
        }
    }
}
