/*
 * Holds user-facing error texts.
 */
namespace elmeTia.Utilities.Utilities
{
    public static class Cl_ErrorMessages
    {
        /// <summary>
        /// Appends the program name to a Polish message saying the licence was issued for a
        /// different version.
        /// </summary>
        public static string GetWrongVersionError(string vrpProgramName)
        {
            return "Licencja została wystawiona dla innej wersji programu " + vrpProgramName;
        }
    }
}
