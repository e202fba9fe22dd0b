namespace elmeTia.Utilities.MultiSystem.Utilities
{
    /// <summary>
    /// The ERP the program works with. The number is sent to sp_usr_SyncSubiektNavireo.
    /// </summary>
    public enum E_SystemType
    {
        Subiekt,
        Navireo,
        Nexo,
        del_SYS
    }
}
