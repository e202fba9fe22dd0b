using System.Resources;

namespace elmeTia.Utilities.Scripts
{
    /// <summary>
    /// Texts of the scripts shared by every system, read from the resource elmeTiaScripts.resx (the
    /// same way as InsERTScripts). The SQL is not part of the repository: every text is empty.
    /// </summary>
    public class elmeTiaScripts
    {
        private static readonly ResourceManager vrsResourceManager = new ResourceManager("elmeTia.Utilities.Scripts.elmeTiaScripts", typeof(elmeTiaScripts).Assembly);

        internal elmeTiaScripts()
        {
        }

        public static string elmeTia_Department { get { return vrsResourceManager.GetString("elmeTia_Department"); } }
        public static string elmeTia_Supergroup { get { return vrsResourceManager.GetString("elmeTia_Supergroup"); } }
        public static string elmeTia_Subgroup { get { return vrsResourceManager.GetString("elmeTia_Subgroup"); } }
    }
}
