using System.Collections.Generic;
using elmeTia.Utilities.Privilege.Utilities;

namespace elmeTia.Utilities.Privilege.Interface
{
    /// <summary>
    /// A program's list of privileges and the checks made against it.
    /// </summary>
    public interface I_PrivilegeManager
    {
        void ReloadPrivileges();
        bool HasPrivilege(string vrpPrivilegeSymbol);
        bool HasPrivilege(string vrpPrivilegeSymbol, int vrpUserId);
        void CheckPrivilege(string vrpPrivilegeSymbol);
        bool IsAdvanced();
        IEnumerable<Cl_PrivilegeContainer> GetPrivileges();
    }
}
