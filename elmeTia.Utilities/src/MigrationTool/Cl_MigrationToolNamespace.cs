namespace elmeTia.Utilities.MigrationTool
{
    /// <summary>
    /// Holds nothing: the namespace is named by a using of ClM_ProgramRegistration and has no other
    /// content in this part.
    /// </summary>
    internal static class Cl_MigrationToolNamespace
    {
    }
}
