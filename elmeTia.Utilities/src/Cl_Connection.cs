using System.Data.SqlClient;

namespace elmeTia.Utilities
{
    /// <summary>
    /// Tells whether the library works on the shared open connection or opens its own connections
    /// from the connection string.
    /// </summary>
    public enum E_ConnectionType
    {
        sqlConnection,
        ConnectionString
    }

    /// <summary>
    /// The database connection the whole library shares; the host program sets it once at start.
    /// </summary>
    public static class Cl_Connection
    {
        public static SqlConnection Connection { get; set; }

        public static string ConnectionString { get; set; }

        public static E_ConnectionType ConnectionType { get; set; }
    }
}
