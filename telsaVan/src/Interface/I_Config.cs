using System.Collections.Generic;
using telsaVan.Entity;

namespace telsaVan.Interface
{
    /// <summary>
    /// Interface dla obsługi formularza konfiguracji
    /// </summary>
    interface I_Config
    {
        /// <summary>
        /// Ustawienie danych konfiguracyjnych
        /// </summary>
        ClE_Config ConfigurationData
        {
            // Write-only. Read the data back through the form's own fields.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie listy gałęzi
        /// </summary>
        List<ClE_DictionaryObject> SubUsers
        {
            // The list of branches.
            get;
            // Replaced as a whole list.
            set;
        }
        /// <summary>
        /// Pobranie lub ustawienie listy poziomów cen
        /// </summary>
        List<ClE_DictionaryObject> PriceLevels
        {
            // The price levels available in the configuration.
            get;
            // Replaced as a whole list.
            set;
        }
        /// <summary>
        /// Wypełnienie formularza danymi konfiguracyjnymi
        /// </summary>
        /// <param name="vrpConfig">Dane konfiguracyjne serwisu</param>
        void FillForm(ClE_Config vrpConfig);
    }
}
