using System.Security.Principal;

namespace elmeTia.Utilities.SysAdminChecker
{
    public class Cl_SysAdminChecker : I_SysAdminChecker
    {
        /// <summary>
        /// Sprawdza czy aplikacja jest uruchomiona z uprawnieniami administratora
        /// </summary>
        public bool IsRunningAsAdmin()
        {
            // This checks the current process token. Under UAC, an administrator running without
            // elevation gets false.
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(
                WindowsBuiltInRole.Administrator);
        }
    }
}
