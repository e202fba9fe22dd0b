/*
 * Gives the declined currency name for a number: a code-keyed table supplies three word forms and
 * an injected algorithm picks one of them by index. The int overloads return one word. The decimal
 * overloads yield one word for the whole part and one for the fraction digits. Without arguments,
 * the Polish tables and Cl_CurrencyConvertAlghoritm are used.
 */
using System;
using System.Collections.Generic;
using elmeTia.Utilities.NumberToTextConverter.ConversionAlghoritms;
using elmeTia.Utilities.NumberToTextConverter.TextRepresentation;

namespace elmeTia.Utilities.NumberToTextConverter
{
    public class Cl_CurrencyToTextConverter
    {
        private readonly I_CurrencyConvertAlghoritm vrcCurrencyConvertAlghoritm;

        public Cl_CurrencyToTextConverter()
        {
            vrcCurrencyConvertAlghoritm = new Cl_CurrencyConvertAlghoritm();
        }

        public Cl_CurrencyToTextConverter(I_CurrencyConvertAlghoritm vrpCurrencyConverterAlghoritm)
        {
            vrcCurrencyConvertAlghoritm = vrpCurrencyConverterAlghoritm;
        }

        public string ConvertCurrency(string vrpCurrencyCode, int vrpNumber)
        {
            return ConvertCurrency(vrpCurrencyCode, vrpNumber, new Cl_PolishRepresentationOfCurrencyCode());
        }

        public string ConvertCurrency(string vrpCurrencyCode, int vrpNumber, I_TextRepresentationOfCurrencyCode vrpTextRepresentationOfCurrencyCode)
        {
            // A missing code leaves currencyNames null, which becomes ArgumentOutOfRangeException;
            // the index returned below must fall within the array.
            vrpTextRepresentationOfCurrencyCode.Currency.TryGetValue(vrpCurrencyCode, out string[] currencyNames);
            if (currencyNames == null)
                throw new ArgumentOutOfRangeException("vrpCurrencyCode", String.Format("Słownik walut nie zawiera kodu: {0}", vrpCurrencyCode));

            var currencyIndex = vrcCurrencyConvertAlghoritm.CurrencyDeclination(vrpNumber);
            return currencyNames[currencyIndex];
        }

        public IEnumerable<string> ConvertCurrency(string vrpCurrencyCode, decimal vrpNumber)
        {
            return ConvertCurrency(vrpCurrencyCode, vrpNumber, new Cl_PolishRepresentationOfCurrencyCode());
        }

        /// <summary>
        /// Being an iterator, this runs only when enumerated, so an unknown code throws then, not
        /// at call time; both yielded words come from the same code's entry.
        /// </summary>
        public IEnumerable<string> ConvertCurrency(string vrpCurrencyCode, decimal vrpNumber, I_TextRepresentationOfCurrencyCode vrpTextRepresentationOfCurrencyCode)
        {
            var integerNumber = (int)vrpNumber;
            var digitLength = vrpNumber.GetDigitLength();
            var deconvertCoeff = (int)Math.Pow(10, digitLength);
            // Fraction digits as a whole number at the decimal's own scale: 12.50m has scale 2,
            // coefficient 100, 1250 % 100 = 50, while 12.5m has scale 1 and gives 5.
            var decimalNumber = (int)((vrpNumber * deconvertCoeff) % deconvertCoeff);

            yield return ConvertCurrency(vrpCurrencyCode, integerNumber, vrpTextRepresentationOfCurrencyCode);
            yield return ConvertCurrency(vrpCurrencyCode, decimalNumber, vrpTextRepresentationOfCurrencyCode);
        }
    }
}
