/*
 * Chooses per-system implementations for the system type fixed at construction.
 */
using elmeTia.Utilities.MultiSystem.Interface;
using elmeTia.Utilities.User.Utilities;
using System;

namespace elmeTia.Utilities.MultiSystem.Utilities
{
    public class Cl_MultiSystemFactory
    {
        private readonly E_SystemType vrcSystem;

        public Cl_MultiSystemFactory(E_SystemType vrpSystem)
        {
            vrcSystem = vrpSystem;
        }

        /// <summary>
        /// Subiekt and Navireo get the same synchronizer class, told which of the two it serves;
        /// Nexo gets its own class, and any other value throws InvalidOperationException.
        /// </summary>
        public I_UserSynchronizer GetUserSynchronizer()
        {
            switch (vrcSystem)
            {
                case E_SystemType.Subiekt:
                    return new Cl_SubiektNaviSynchronizer(vrcSystem);
                case E_SystemType.Navireo:
                    return new Cl_SubiektNaviSynchronizer(vrcSystem);
                case E_SystemType.Nexo:
                    return new Cl_NexoSynchronizer();
                default:
                    throw new InvalidOperationException(string.Format("System {0} nie jest zainicjalizowany.", vrcSystem));
            }
        }

        /// <summary>
        /// Returns the enum member name, so Nexo gives "Nexo"; a value with no named member gives
        /// null.
        /// </summary>
        public string GetSystemName()
        {
            return Enum.GetName(typeof(E_SystemType), vrcSystem);
        }
    }
}
