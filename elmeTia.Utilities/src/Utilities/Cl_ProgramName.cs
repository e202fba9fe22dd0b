using System.Reflection;

namespace elmeTia.Utilities.Utilities
{
    /// <summary>
    /// The name of the running program (its entry assembly), for code that has no common object.
    /// </summary>
    public class Cl_ProgramName
    {
        public string ProgramName
        {
            get
            {
                Assembly vrlAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return vrlAssembly.GetName().Name;
            }
        }
    }
}
