namespace Packages.Entity
{
    /// <summary>
    /// The syncType a row carries to the device: ADD with its own key (in_id, pd_id), DELETE with
    /// the plain "id" key, as the other parts send 1 and 0.
    /// </summary>
    public enum ClE_SyncType
    {
        DELETE = 0,
        ADD = 1
    }
}
