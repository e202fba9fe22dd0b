namespace elmeTia.Utilities.Utilities
{
    public static class Cl_Utilities
    {
        /// <summary>
        /// VAT number of demo licences.
        /// </summary>
        public static string vrsDemoVatNumber = "0000000000";
    }
}
