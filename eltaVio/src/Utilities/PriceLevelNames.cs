namespace eltaVio.Utilities
{
    /// <summary>
    /// Names of the online price levels (the number of a spSub_CenyPoziom_ procedure), sent to
    /// the device as pp_name.
    /// </summary>
    internal static class PriceLevelNames
    {
        internal static string GetName(short vrpLevel)
        {
            return "Poziom " + vrpLevel;
        }
    }
}
