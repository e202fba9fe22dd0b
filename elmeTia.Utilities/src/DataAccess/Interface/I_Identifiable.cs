namespace elmeTia.Utilities.DataAccess.Interface
{
    /// <summary>
    /// An object known by its identifier.
    /// </summary>
    public interface I_Identifiable<T>
    {
        T Id { get; set; }
    }
}
