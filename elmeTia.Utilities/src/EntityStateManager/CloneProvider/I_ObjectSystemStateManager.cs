namespace elmeTia.Utilities.EntityStateManager.CloneProvider
{
    /// <summary>
    /// Told when the cloner removes an object, so the surrounding system stops tracking it.
    /// </summary>
    public interface I_ObjectSystemStateManager
    {
        void RemoveObjectFromSystem(object vrpObject);
    }
}
