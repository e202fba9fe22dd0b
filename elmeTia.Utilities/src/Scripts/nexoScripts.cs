using System.Resources;

namespace elmeTia.Utilities.Scripts
{
    /// <summary>
    /// Texts of the Nexo scripts, read from the resource nexoScripts.resx (the same way as
    /// InsERTScripts). The SQL is not part of the repository: every text is empty.
    /// </summary>
    public class nexoScripts
    {
        private static readonly ResourceManager vrsResourceManager = new ResourceManager("elmeTia.Utilities.Scripts.nexoScripts", typeof(nexoScripts).Assembly);

        internal nexoScripts()
        {
        }

        public static string elmeTia_CustomerNexo { get { return vrsResourceManager.GetString("elmeTia_CustomerNexo"); } }
        public static string elmeTia_ProductNexo { get { return vrsResourceManager.GetString("elmeTia_ProductNexo"); } }
        public static string elmeTia_DepartmentNexo { get { return vrsResourceManager.GetString("elmeTia_DepartmentNexo"); } }
        public static string elmeTia_SupergroupNexo { get { return vrsResourceManager.GetString("elmeTia_SupergroupNexo"); } }
        public static string elmeTia_SubgroupNexo { get { return vrsResourceManager.GetString("elmeTia_SubgroupNexo"); } }
    }
}
