namespace elmeTia.Utilities.User.Interface
{
    /// <summary>
    /// The program's signed-in user, as written into the audit columns of saved rows.
    /// </summary>
    public interface I_User
    {
        int Id { get; }

        string FullName { get; }

        string FirstName { get; }

        string LastName { get; }
    }
}
