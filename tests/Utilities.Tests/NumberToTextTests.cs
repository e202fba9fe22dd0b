/*
 * Checks that Cl_NumberToTextConverter.Convert returns two strings, the whole part in Polish words
 * and then the fraction, and that its CurrencyToTextConverter picks the Polish currency form that
 * matches the amount.
 */
using System;
using System.Linq;
using elmeTia.Utilities.NumberToTextConverter;
using Xunit;

namespace Utilities.Tests
{
    public class NumberToTextTests
    {
        [Fact]
        public void Amounts_are_written_in_polish_words_with_the_matching_currency_form()
        {
            var lcc_Converter = new Cl_NumberToTextConverter();

            // 1234567.25 splits into 1234567, which begins with the bare word "milion", and 25
            // hundredths, which are also written out in words.
            Assert.Equal(new[] { "milion dwieście trzydzieści cztery tysiące pięćset sześćdziesiąt siedem", "dwadzieścia pięć" },
                lcc_Converter.Convert(1234567.25m).ToArray());
            // A whole amount still yields a second element, "zero", for its fraction.
            Assert.Equal(new[] { "tysiąc", "zero" }, lcc_Converter.Convert(1000m).ToArray());
            // With three decimal places the fraction stays in digits over 1000 and is not written
            // in words.
            Assert.Equal(new[] { "dwanaście tysięcy sto jeden", "125/1000" }, lcc_Converter.Convert(12101.125m).ToArray());
            Assert.Equal(new[] { "dwa miliony pięć tysięcy jedenaście", "zero" }, lcc_Converter.Convert(2005011m).ToArray());
            // Above the int range once scaled by the fraction's power of ten.
            Assert.Equal("dwadzieścia pięć", lcc_Converter.Convert(30000000.25m).ElementAt(1));
            // Scaled by 1000 this amount is 30000000123, which is past int.MaxValue (2147483647).
            Assert.Equal("123/1000", lcc_Converter.Convert(30000000.123m).ElementAt(1));

            var lcc_Currency = lcc_Converter.CurrencyToTextConverter;
            Assert.Equal("złoty", lcc_Currency.ConvertCurrency("PLN", 1));
            // 22 takes "złote" but 12 takes "złotych": a last digit from 2 to 4 gives the first
            // form, except in the teens.
            Assert.Equal("złote", lcc_Currency.ConvertCurrency("PLN", 22));
            Assert.Equal("złotych", lcc_Currency.ConvertCurrency("PLN", 12));
            // The leading dot switches both parts to the fractional unit, so the whole part 5
            // gives "groszy" and the 3 hundredths give "grosze".
            Assert.Equal(new[] { "groszy", "grosze" }, lcc_Currency.ConvertCurrency(".PLN", 5.03m).ToArray());
            Assert.Equal("grosze", lcc_Currency.ConvertCurrency(".PLN", 30000000.03m).ElementAt(1));
            // A currency code the converter does not handle is refused with an exception.
            Assert.Throws<ArgumentOutOfRangeException>(() => lcc_Currency.ConvertCurrency("EUR", 1));
        }
    }
}
