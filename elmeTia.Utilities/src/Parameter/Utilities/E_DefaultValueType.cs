namespace elmeTia.Utilities.Parameter.Utilities
{
    /// <summary>
    /// Default a parameter takes while nothing is stored for it; Void: none, it reads as null.
    /// </summary>
    public enum E_DefaultValueType
    {
        Void
    }
}
