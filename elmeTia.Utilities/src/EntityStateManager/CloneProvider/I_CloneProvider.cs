/*
 * Contract for copying an object, restoring one object from another and taking the state manager
 * to report to.
 */
namespace elmeTia.Utilities.EntityStateManager.CloneProvider
{
    public interface I_CloneProvider
    {
        object Clone(object vrpSourceObject);
        object RestoreObject(object vrpDestinationObject, object vrpSourceObject);
        void InjectObjectStateManager(I_ObjectSystemStateManager vrpStateManager);
    }
}
