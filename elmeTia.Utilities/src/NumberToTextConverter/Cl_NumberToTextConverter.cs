/*
 * Spells out numbers. An int goes straight to the injected number algorithm. A decimal is yielded
 * as two strings: the whole part in words, then the fractional part from a digit converter. The
 * parameterless decimal overload uses the Polish tables and chooses that converter from the
 * value's scale.
 */
using System;
using System.Collections.Generic;
using elmeTia.Utilities.NumberToTextConverter.ConversionAlghoritms;
using elmeTia.Utilities.NumberToTextConverter.DigitConverter;
using elmeTia.Utilities.NumberToTextConverter.TextRepresentation;

namespace elmeTia.Utilities.NumberToTextConverter
{
    public class Cl_NumberToTextConverter
    {
        private readonly I_NumberConverterAlghoritm vrcConversionAlghoritm;

        /// <summary>
        /// Built with its own default algorithm, not the one passed to this class's constructor.
        /// </summary>
        private readonly Cl_CurrencyToTextConverter vrcCurrencyToTextConverter = new Cl_CurrencyToTextConverter();
        
        public Cl_NumberToTextConverter()
        {
            vrcConversionAlghoritm = new ClP_NumberConverterAlghoritm();
        }

        public Cl_NumberToTextConverter(I_NumberConverterAlghoritm vrpConversionAlghoritm)
        {
            vrcConversionAlghoritm = vrpConversionAlghoritm;
        }

        public string Convert(int vrpNumber, I_TextRepresentationOfNumbers vrpRepresentationOfNumbers)
        {
            return vrcConversionAlghoritm.TextConvert(vrpNumber, vrpRepresentationOfNumbers);
        }

        public IEnumerable<string> Convert(decimal vrpNumber)
        {
            // A scale up to 2 gives the fraction in words, e.g. 3.45m yields words for 3 and for
            // 45; a scale of 3 or more gives a fraction such as 125/1000.
            var digitLength = vrpNumber.GetDigitLength();
            var digitConverter = ChooseDigitRepresentation(digitLength);

            return Convert(vrpNumber, new Cl_PolishTextRepresentationOfNumbers(), digitConverter);
        }

        public IEnumerable<string> Convert(decimal vrpNumber, I_TextRepresentationOfNumbers vrpRepresentationOfNumbers, I_DigitConverter vrpDigitConverter)
        {
            // The cast truncates toward zero and throws OverflowException outside the int range.
            var integerNumber = (int)vrpNumber;
            yield return Convert(integerNumber, vrpRepresentationOfNumbers);
            yield return vrpDigitConverter.ConvertDigit(vrpNumber, vrpRepresentationOfNumbers);
        }

        public Cl_CurrencyToTextConverter CurrencyToTextConverter
        {
            get { return vrcCurrencyToTextConverter; }
        }

        protected virtual I_DigitConverter ChooseDigitRepresentation(int vrlDigitLength)
        {
            I_DigitConverter convert;
            if (vrlDigitLength <= 2)
            {
                convert = new Cl_TextDigitRepresentation();
            }
            else
            {
                convert = new Cl_FractionDigitRepresentation();
            }
            return convert;
        }
    }
}
