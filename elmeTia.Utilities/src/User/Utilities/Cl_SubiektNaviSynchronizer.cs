using elmeTia.Utilities.MultiSystem.Interface;
using elmeTia.Utilities.MultiSystem.Utilities;
using elmeTia.Utilities.User.Business;

namespace elmeTia.Utilities.User.Utilities
{
    /// <summary>
    /// User synchronisation of Subiekt and Navireo (one procedure, told apart by the system type).
    /// </summary>
    public class Cl_SubiektNaviSynchronizer : Cl_UserSynchronizer, I_UserSynchronizer
    {
        private readonly E_SystemType vrcSystemType;

        public Cl_SubiektNaviSynchronizer(E_SystemType vrpSystemType)
        {
            vrcSystemType = vrpSystemType;
        }

        public void SynchronizeUsers()
        {
            SynchronizeUsers(vrcSystemType);
        }
    }

    /// <summary>
    /// User synchronisation of Nexo.
    /// </summary>
    public class Cl_NexoSynchronizer : Cl_UserSynchronizer, I_UserSynchronizer
    {
        public void SynchronizeUsers()
        {
            SynchronizeUsers(E_SystemType.Nexo);
        }
    }
}
