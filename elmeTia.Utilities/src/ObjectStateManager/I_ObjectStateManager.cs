using elmeTia.Utilities.EntityStateManager.CloneProvider;

namespace elmeTia.Utilities.ObjectStateManager
{
    /// <summary>
    /// Saves an object's state and restores it later (undo).
    /// </summary>
    public interface I_ObjectStateManager
    {
        void SaveState(object vrpObject);
        void RestoreState(object vrpObject);
        void InjectObjectStateManager(I_ObjectSystemStateManager vrpStateManager);
    }
}
