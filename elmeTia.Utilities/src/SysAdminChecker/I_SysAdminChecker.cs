/*
 * Declares a check of whether the process runs with administrator rights.
 */
namespace elmeTia.Utilities.SysAdminChecker
{
    public interface I_SysAdminChecker
    {
        bool IsRunningAsAdmin();
    }
}
