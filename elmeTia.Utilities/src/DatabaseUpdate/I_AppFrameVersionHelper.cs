namespace elmeTia.Utilities.DatabaseUpdate
{
    /// <summary>
    /// Knows which application frame version the database was last brought to. Handed in by the
    /// caller of Cl_AppFrameScriptsExecuter.
    /// </summary>
    public interface I_AppFrameVersionHelper
    {
        bool IsOldAppFrameVersionInDatabase(bool vrpValue);
        void SaveLatestVersionInfo();
    }
}
