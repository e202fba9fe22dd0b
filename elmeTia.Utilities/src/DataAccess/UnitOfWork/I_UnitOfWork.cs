namespace elmeTia.Utilities.DataAccess.UnitOfWork
{
    /// <summary>
    /// The data context that tracks objects; handed in by the caller of
    /// Cl_UnitOfWorkReflectionObjectStateManager.
    /// </summary>
    public interface I_UnitOfWork
    {
        void Detach(object vrpObject);
    }
}
