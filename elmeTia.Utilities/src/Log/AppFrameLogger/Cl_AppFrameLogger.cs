using NLog;

namespace elmeTia.Utilities.Log.AppFrameLogger
{
    /// <summary>
    /// The library's own NLog logger; where it writes is set by the host program's NLog configuration.
    /// </summary>
    public static class Cl_AppFrameLogger
    {
        public static readonly Logger Logger = LogManager.GetLogger("AppFrame");
    }
}
