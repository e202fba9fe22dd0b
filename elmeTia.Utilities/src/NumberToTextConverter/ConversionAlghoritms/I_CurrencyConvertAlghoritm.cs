namespace elmeTia.Utilities.NumberToTextConverter.ConversionAlghoritms
{
    public interface I_CurrencyConvertAlghoritm
    {
        /// <summary>
        /// Index of the grammatical form of the currency name for the given amount.
        /// </summary>
        int CurrencyDeclination(int vrpNumber);
    }
}
