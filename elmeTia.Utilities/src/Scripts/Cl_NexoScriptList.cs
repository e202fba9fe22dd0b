/*
 * Lists the named database scripts for the Nexo system through the same interface as the InsERT
 * list. The first three entries use the same InsERTScripts scripts as that list, and customers and
 * products come from nexoScripts. Departments, supergroups and subgroups each yield the shared
 * elmeTiaScripts script and then its Nexo-specific one.
 */
using elmeTia.SystemInterfaces;
using elmeTia.Utilities.MultiSystem.Utilities;
using System.Collections.Generic;

namespace elmeTia.Utilities.Scripts
{
    public class Cl_NexoScriptList : I_ScriptList
    {
        public IEnumerable<Cl_AppFrameScript> CommandList()
        {
            yield return new Cl_AppFrameScript("Szkielet Aplikacji", InsERTScripts.elmeTia_ApplicationFrame);
            yield return new Cl_AppFrameScript("Narzędzia", InsERTScripts.elmeTia_Utilities);
            yield return new Cl_AppFrameScript("Kontrolki", InsERTScripts.elmeTia_Controls);
            yield return new Cl_AppFrameScript("Kontrahenci", nexoScripts.elmeTia_CustomerNexo);
            yield return new Cl_AppFrameScript("Produkty", nexoScripts.elmeTia_ProductNexo);
            yield return new Cl_AppFrameScript("Oddziały", elmeTiaScripts.elmeTia_Department);
            yield return new Cl_AppFrameScript("OddziałyNexo", nexoScripts.elmeTia_DepartmentNexo);
            yield return new Cl_AppFrameScript("Nadgrupy", elmeTiaScripts.elmeTia_Supergroup);
            yield return new Cl_AppFrameScript("NadgrupyNexo", nexoScripts.elmeTia_SupergroupNexo);
            yield return new Cl_AppFrameScript("Podgrupy", elmeTiaScripts.elmeTia_Subgroup);
            yield return new Cl_AppFrameScript("PodgrupyNexo", nexoScripts.elmeTia_SubgroupNexo);
        }

        /// <summary>
        /// This list applies to the Nexo system alone.
        /// </summary>
        public IEnumerable<E_SystemType> SystemTypes
        {
            get
            {
                yield return E_SystemType.Nexo;
            }
        }
    }
}
