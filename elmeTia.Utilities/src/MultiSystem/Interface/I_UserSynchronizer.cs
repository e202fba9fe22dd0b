namespace elmeTia.Utilities.MultiSystem.Interface
{
    /// <summary>
    /// Copies the ERP's users into the program's users.
    /// </summary>
    public interface I_UserSynchronizer
    {
        void SynchronizeUsers();
    }
}
