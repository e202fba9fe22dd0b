using System.Runtime.InteropServices;

namespace elmeTia.Utilities
{
    /// <summary>
    /// Releases the runtime wrapper of a COM object; plain managed objects and null are left as they are.
    /// </summary>
    public static class Cl_ComObjectManager
    {
        public static void ReleaseObject(object vrpObject)
        {
            if (vrpObject != null && Marshal.IsComObject(vrpObject))
            {
                Marshal.ReleaseComObject(vrpObject);
            }
        }
    }
}
