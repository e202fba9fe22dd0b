/*
 * Lists the named database scripts for the Subiekt and Navireo systems, returned lazily and in a
 * fixed order. Each entry pairs a Polish display name with a script from InsERTScripts. The
 * department, supergroup and subgroup scripts are the exception: they come from elmeTiaScripts,
 * which the Nexo list also uses, and each is followed by its NavGT variant.
 */
using elmeTia.SystemInterfaces;
using elmeTia.Utilities.MultiSystem.Utilities;
using System.Collections.Generic;

namespace elmeTia.Utilities.Scripts
{
    public class Cl_InsERTScriptList : I_ScriptList
    {
        /// <summary>
        /// Each enumeration yields new script objects in the same order, nineteen in all.
        /// </summary>
        public IEnumerable<Cl_AppFrameScript> CommandList()
        {
            yield return new Cl_AppFrameScript("Szkielet Aplikacji", InsERTScripts.elmeTia_ApplicationFrame);
            yield return new Cl_AppFrameScript("Narzędzia", InsERTScripts.elmeTia_Utilities);
            yield return new Cl_AppFrameScript("Kontrolki", InsERTScripts.elmeTia_Controls);
            yield return new Cl_AppFrameScript("Atrubyty", InsERTScripts.elmeTia_Attributes);
            yield return new Cl_AppFrameScript("Waluty", InsERTScripts.elmeTia_Currency);
            yield return new Cl_AppFrameScript("Kontrahenci", InsERTScripts.elmeTia_Customer);
            // The base department script is shared with the Nexo list; the NavGT script on the
            // next line supplies the system-specific part.
            yield return new Cl_AppFrameScript("Oddziały", elmeTiaScripts.elmeTia_Department);
            yield return new Cl_AppFrameScript("OddziałyNavGT", InsERTScripts.elmeTia_DepartmentNavGT);
            yield return new Cl_AppFrameScript("Słowniki", InsERTScripts.elmeTia_Dictionary);
            yield return new Cl_AppFrameScript("Dokumenty", InsERTScripts.elmeTia_Document);
            yield return new Cl_AppFrameScript("Biblioteka dokumentów", InsERTScripts.elmeTia_FilesLibrary);
            yield return new Cl_AppFrameScript("Katalog obiektów", InsERTScripts.elmeTia_ObjectCatalog);
            yield return new Cl_AppFrameScript("Produkt", InsERTScripts.elmeTia_Product);
            yield return new Cl_AppFrameScript("Nadgrupy", elmeTiaScripts.elmeTia_Supergroup);
            yield return new Cl_AppFrameScript("NadgrupyNavGT", InsERTScripts.elmeTia_SupergroupNavGT);
            yield return new Cl_AppFrameScript("Podgrupy", elmeTiaScripts.elmeTia_Subgroup);
            yield return new Cl_AppFrameScript("PodgrupyNavGT", InsERTScripts.elmeTia_SubgroupNavGT);
            yield return new Cl_AppFrameScript("Tłumaczenia", InsERTScripts.elmeTia_Translation);
            yield return new Cl_AppFrameScript("Magazyny", InsERTScripts.elmeTia_Warehouse);
        }

        /// <summary>
        /// The systems this list applies to: Subiekt and Navireo.
        /// </summary>
        public IEnumerable<E_SystemType> SystemTypes
        {
            get
            {
                yield return E_SystemType.Subiekt;
                yield return E_SystemType.Navireo;
            }
        }
    }
}
