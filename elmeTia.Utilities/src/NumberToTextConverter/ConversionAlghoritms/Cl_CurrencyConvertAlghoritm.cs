/*
 * Picks which of three declined forms follows a number: 0 only for exactly 1, 2 when the last two
 * digits are 10–19, 1 when the last digit is 2–4, otherwise 2; e.g. 22 gives 1, 12 gives 2, 101
 * gives 2.
 */
namespace elmeTia.Utilities.NumberToTextConverter.ConversionAlghoritms
{
    public class Cl_CurrencyConvertAlghoritm : I_CurrencyConvertAlghoritm
    {
        public virtual int CurrencyDeclination(int vrpNumber)
        {
            if (vrpNumber == 1)
                return 0;

            var coupleLastNumbers = vrpNumber % 100;
            if (coupleLastNumbers >= 10 && coupleLastNumbers < 20)
                return 2;

            var lastNumber = vrpNumber % 10;
            if (lastNumber >= 2 && lastNumber <= 4)
                return 1;

            return 2;
        }
    }
}
