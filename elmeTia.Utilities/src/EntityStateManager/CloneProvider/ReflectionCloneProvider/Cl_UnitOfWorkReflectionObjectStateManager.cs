/*
 * Lets the clone machinery detach objects from an I_UnitOfWork. RemoveObjectFromSystem forwards to
 * Detach, which the collection manager calls for each item it removes during a restore.
 */
using elmeTia.Utilities.DataAccess.UnitOfWork;

namespace elmeTia.Utilities.EntityStateManager.CloneProvider.ReflectionCloneProvider
{
    public class Cl_UnitOfWorkReflectionObjectStateManager : I_ObjectSystemStateManager
    {
        private readonly I_UnitOfWork vrcUnitOfWork;
        public Cl_UnitOfWorkReflectionObjectStateManager(I_UnitOfWork vrpUnitOfWork)
        {
            vrcUnitOfWork = vrpUnitOfWork;
        }

        public void RemoveObjectFromSystem(object vrpObject)
        {
            vrcUnitOfWork.Detach(vrpObject);
        }
    }
}
