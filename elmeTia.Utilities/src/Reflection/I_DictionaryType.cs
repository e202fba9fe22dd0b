using System;

namespace elmeTia.Utilities.Reflection
{
    /// <summary>
    /// A value and its display name, as used by Cl_ReflectionManager.
    /// </summary>
    public interface I_DictionaryType
    {
        Int32 TypeValue { get; }
        String TypeName { get; }
    }
}
