using elmeTia.Utilities.MultiSystem.Utilities;
using elmeTia.Utilities.User.Interface;
using InsERT;

namespace elmeTia.Utilities
{
    /// <summary>
    /// The ERP operator the program logs in as.
    /// </summary>
    public class Cl_SystemUser
    {
        public int Id { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public string EncryptedPassword { get; set; }
    }

    /// <summary>
    /// Process-wide properties of the running program, set by the host program at start.
    /// </summary>
    public static class Cl_ProgramProperties
    {
        /// <summary>
        /// Navireo instance handed in by the host when the program runs inside Navireo.
        /// </summary>
        public static Navireo vrsNavireo;

        static Cl_ProgramProperties()
        {
            SystemUser = new Cl_SystemUser();
        }

        public static I_User User { get; set; }

        public static Cl_SystemUser SystemUser { get; set; }

        public static bool IsDesktopApplication { get; set; }

        public static E_SystemType SystemType { get; set; }

        public static bool IsUserInitialized()
        {
            return User != null;
        }
    }
}
